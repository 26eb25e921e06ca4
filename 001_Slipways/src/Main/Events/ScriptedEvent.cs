using System.Collections.Generic;
using System.Linq;
using Meve.Randomizing;
using Meve.Utilities;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Empires;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Events
{
	/// <summary>
	/// An instance of a scripted event. This passes through multiple states
	/// It represents a single event that's live in the game. The spec of the event
	/// tells it what to do.
	/// </summary>
	[Transient]
	public class ScriptedEvent : Element<GameEvents>
	{
		/// <summary>
		/// Signature of an event's script; it fills in title, text and choices on the instance
		/// passed in.
		/// </summary>
		public delegate void EventSpec(ScriptedEvent evt);

		/// <summary>
		/// Raised by Finish just before the event is discarded, so listeners still see a live
		/// element.
		/// </summary>
		public static class Events
		{
			public static readonly Event<ScriptedEvent> Finished =
				new Event<ScriptedEvent>(nameof(Finished));
		}

		public INode Node { get; private set; }
		public string EventID { get; private set; }
		public LocalizedString LTitle { get; private set; }
		public string LText { get; private set; }
		public LocalizedString LSText { get; private set; }
		/// <summary>
		/// Read-only view; choices are added through AddChoice so SetupFromSpec can clear them
		/// between runs.
		/// </summary>
		public IReadOnlyList<ScriptedChoice> Choices => _choices;
		public RunEvent RunCommand { get; private set; }
		public ICommand SourceCommand { get; private set; }
		
		public ICommand Command => RunCommand;

		private List<ScriptedChoice> _choices = new List<ScriptedChoice>();
		private Dictionary<string, object> _data = new Dictionary<string, object>();

		public ScriptedEvent(string eventID, INode node, ICommand sourceCommand)
		{
			EventID = eventID;
			Node = node;
			SourceCommand = sourceCommand;
		}

		protected override void OnInitialize()
		{
			SetupFromSpec();
		}

		public void BindCommand(RunEvent command)
		{
			RunCommand = command;
		}

		/// <summary>
		/// Fully resets the event and calls the spec method.
		/// </summary>
		public void SetupFromSpec()
		{
			LTitle = LocalizedString.Empty;
			LText = "";
			_choices.Clear();
			
			// Reseeded on every setup, so a restart or GoTo replays the same random draws for the
			// same event ID and node.
			MainRNG = RNG(EventID);
			
			EventSpec spec = ParentModel.GetSpec(EventID);
			// Runs the script through the guarded runner, so a failing spec does not escape this
			// call; state is then whatever it set before failing.
			G.Scripting.RunGuarded(() => spec(this));

			// Set after the spec runs, so any result the spec chose while running is overwritten
			// with Prepared.
			CurrentResult = ScriptedEventResult.Prepared;
		}

		/// <summary>
		/// When the event is about to move to the next stage. Fully resets the event
		/// and calls the spec method.
		/// </summary>
		public void TransformInto(string eventID)
		{
			// The ID must change before setup, because both the spec lookup and the RNG seed are
			// keyed on it.
			EventID = eventID;
			SetupFromSpec();
		}

		/// <summary>
		/// Calling this causes the event to be localized based on its natural ID only.
		/// Don't call then when you generate the text... or it won't localize from longer prefixes.
		/// </summary>
		public void Localized()
		{
			SetTitle(null);
			SetText(null);
		}

		public void SetTitle(string englishText, params object[] args)
		{
			LTitle = Localization.LS(EventID+".title", englishText, args);
		}

		/// <summary>
		/// Sets the localization key. The Localization ID is derived from the event ID + ".text".
		/// </summary>
		public void SetText(string englishText, params object[] args)
		{
			// The key is "<EventID>.text"; an event renamed by TransformInto looks up text under
			// its new ID.
			LSText = Localization.LS(EventID+".text", englishText, args);
			LText = LSText.ToString(); // the English version
		}

		public void SetLocalizedTitle(LocalizedString ls)
		{
			LTitle = ls;
		}

		public void SetLocalizedText(LocalizedString ls)
		{
			LSText = ls;
			LText = LSText.ToString(); // the English version
		}

		public void AppendParagraph(string s)
		{
			// Guarantees a line break between paragraphs without doubling one already present.
			if (!LText.EndsWith("\n"))
				LText += "\n";
			LText += s;
			// The appended text no longer matches any single localization key, so LSText is
			// dropped and only LText is kept.
			LSText = null; // once the text has been updated
		}

		public void AppendLocalizedParagraph(LocalizedString ls)
		{
			AppendParagraph((string)ls);
		}

		public ScriptedChoice AddChoice(string choiceExpression, LocalizedString overrideText = null)
		{
			ScriptedChoice choice = ScriptedChoice.Parse(this, choiceExpression);
			if (overrideText != null)
				choice.LText = overrideText;
			_choices.Add(choice);
			return choice;
		}

		public void AddChoices(params string[] choiceExpressions)
		{
			foreach (var choiceExpression in choiceExpressions)
				AddChoice(choiceExpression);
		}

		/// <summary>
		/// The first choice with no effects counts as the leave choice; with none, the popup cannot
		/// be dismissed.
		/// </summary>
		public ScriptedChoice LeaveChoice => Choices.FirstOrDefault(c => c.Effects.Count == 0);
		public bool HasLeaveChoice => LeaveChoice != null;

		public IRNG MainRNG { get; private set; }

		public IRNG RNG(string id)
		{
			// Seeds from the node when there is one, else from the empire's game seed, mixed with
			// the id string.
			return Randomness.SeededRNG((long)(Node?.Seed ?? World.Only<Empire>().GameSeed), id);
		}

		public object Get(string key, object defaultValue)
		{
			// A missing key returns the caller's default; a stored null is returned as null.
			if (!_data.TryGetValue(key, out object value))
				return defaultValue;
			return value;
		}

		public void Set(string key, object value)
		{
			_data[key] = value;
		}

		public bool Has(string key)
		{
			return _data.ContainsKey(key);
		}
		
		public ScriptedEventResult Select(ScriptedChoice choice, ScriptedEventOp op)
		{
			choice.Apply(op);
			// Only a Prepared event becomes Resolved; a restart, GoTo or leave set by the choice's
			// effects is kept.
			if (CurrentResult == ScriptedEventResult.Prepared)
				CurrentResult = ScriptedEventResult.Resolved;
			return CurrentResult;
		}

		public ScriptedEventResult Finish()
		{
			Trigger(Events.Finished, this);

			// Discard comes after Finished is triggered so listeners receive a live event.
			this.Discard();
			
			return CurrentResult;
		}

		public ScriptedEventResult CurrentResult { get; private set; }

		/// <summary>
		/// If the result is Restarted, then the view will regenerate completely.
		/// </summary>
		public void RestartFromBeginning()
		{
			CurrentResult = ScriptedEventResult.ShouldRestart;
		}

		/// <summary>
		/// If the result is GoTo, then the view will also regenerate completely.
		/// </summary>
		public void GoTo(string otherEvent)
		{
			CurrentResult = ScriptedEventResult.GoTo(otherEvent);
		}

		public void LeaveUnresolved()
		{
			CurrentResult = ScriptedEventResult.LeftUnresolved;
		}
	}
}
