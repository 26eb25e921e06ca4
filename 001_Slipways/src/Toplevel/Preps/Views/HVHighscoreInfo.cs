/*
 * Shows a fading box on the dialog layer with a label, a score and a star rating, built from a
 * script dictionary. Settings.From copies the dictionary into properties, turning the "position"
 * entry into a UIPositioning. Setup lays out and fills the text, starts hidden, and listens for
 * Council changes that go through UpdateVisibility. Show and Hide cancel any running fade of this
 * view before starting a new 0.1-second one.
 */
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.UI;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Scores;
using Slipways.Main.Scripts;
using TMPro;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views
{

	[UsesPrefab("Preparation/HVHighscoreInfo")]
	public class HVHighscoreInfo : HeadlessView
	{
		public RectTransform mainTransform;
		public TMP_Text textBox;
		public CanvasGroup canvasGroup;
		private Settings _settings;
		/// <summary>
		/// The {1} and {2} placeholders receive the score and the stars text from CreateText.
		/// </summary>
		private const string TextTemplate = "<size=50%>\n\n<size=125%>*{1}*\n{2}";

		public class Settings
		{
			public UIPositioning Position { get; set; }
			public string Label { get; set; }
			public int Score { get; set; }
			public int Stars { get; set; }

			/// <summary>
			/// Only "position" needs converting; other keys are copied into the matching properties
			/// as they are.
			/// </summary>
			private static readonly Dictionary<string, System.Func<object, object>> Conversions = new Dictionary<string, System.Func<object, object>>
			{
				["position"] = (obj) => UIPositioning.From((IDictionary<object, object>)obj),
			};

			public static Settings From(IDictionary<object, object> dict)
			{
				return ScriptHelpers.FillFieldsFromPythonDict(new Settings(), dict, conversions: Conversions);
			}
		}

		public override Transform DetermineHost()
		{
			return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
		}

		public static HVHighscoreInfo Spawn(ViewSystem views, Settings settings)
		{
			var view = views.SpawnHeadless<HVHighscoreInfo>();
			view.Setup(settings);
			return view;
		}	

		private void Setup(Settings settings)
		{
			_settings = settings;
			
			// Position is optional; when absent the prefab's own layout stays.
			_settings.Position?.ApplyTo(mainTransform);
			textBox.text = CreateText(_settings);
			
			canvasGroup.alpha = 0;
			Hide();

			// The listener is tied to this view, so every Council change after Setup runs
			// UpdateVisibility.
			World.Only<Council>().ListenTo(Model.Events.AfterChanged, UpdateVisibility, this);
		}

		private string CreateText(Settings s)
		{
			var label = RichText.WithColor(G.Templating.ProcessString(s.Label), UIColors.Text);
			// Invariant culture keeps the digits independent of the player's locale.
			var score = s.Score.ToString(CultureInfo.InvariantCulture);
			var stars = ScoringViews.StarsText(s.Stars, 5);
			var text = G.Templating.FillTemplate(TextTemplate, score, stars);

			// The label is processed and coloured on its own, then the whole text gets the
			// Highscore style.
			return TextStyle.Highscore.Apply(label + text);
		}

		private void UpdateVisibility()
		{
			// visible is always false here, so this method can only ever call Hide.
			bool visible = false;

			if (_visible.WasNot(visible))
			{
				if (visible) Show(); else Hide();
			}
		}

		public Tween Show()
		{
			// Every fade is tagged with this view as its id, so Kill stops a running Show or Hide
			// before the opposite fade starts.
			DOTween.Kill(this);
			return canvasGroup.DoAlpha(1, 0.1f).SetId(this);
		}

		public Tween Hide()
		{
			DOTween.Kill(this);
			return canvasGroup.DoAlpha(0, 0.1f).SetId(this);
		}

		/// <summary>
		/// The latch starts at true, while Setup hides the view at once.
		/// </summary>
		private Latch<bool> _visible = true;
	}
}
