/*
 * Builds small clickable badges for UI block lists that show a tech kind, a known tech, a perk, a
 * council member's race or a picked race. The generic base spawns a badge button and asks the
 * subclass for an icon ID. If the icon resolver finds a sprite for that ID, the badge shows the
 * sprite; otherwise the badge shows the subject's name as text instead. AddTo also reads the
 * options passed in the constructor by key to scale the icon, resize the badge, choose a cursor,
 * attach a secondary-click action and add tooltip lines. Each subclass only supplies the icon ID,
 * name and tooltip for its subject type.
 */
using System;
using System.Collections.Generic;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Technologies;
using Slipways.Main.Technologies.Views;
using Slipways.Main.Things;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Endgame
{
	public abstract class BInformationalBadge<T> : IUIBlock
	{
		protected T _subject;
		protected BlockOptions _options;
		
		protected BInformationalBadge(T subject, object[] options)
		{
			_subject = subject;
			_options = new BlockOptions(options);
		}

		public void AddTo(HVBlockList list)
		{
			var button = list.ViewSystem.SpawnHeadless<BlkHVNTechButton>(null, "BlkHVTechPerkBadge");
			string iconID = ResolveIcon(_subject);
			Sprite techSprite = list.Services.Get<IconResolver>().Resolve(iconID);
			if (techSprite != null)
			{
				// The iconScale option rescales whatever size this call leaves on the image's
				// RectTransform, so it must run first; if that size is 56 by 56, a scale of 1.5
				// gives 84 by 84.
				button.SetImage("MainImage", techSprite, null, true, 56, 56);
				_options.IfSet<float>("iconScale", iconScale =>
				{
					Vector2 sizeDelta = button.ElementImage("MainImage").GetComponent<RectTransform>().sizeDelta;
					button.SetImage("MainImage", techSprite, sizeDelta * iconScale, false);
				});
				
				// Text is cleared so a badge with a sprite shows only the icon.
				button.SetText("MainText", (string)null);
			}
			else
			{
				button.HideImage("MainImage");
				// Without a sprite the name stands in for the icon, which is the only place
				// ResolveName is used.
				button.SetText("MainText", ResolveName(_subject));
			}
			button.ShowState("available");
			
			// The click action carries the subject itself, so whoever handles the list's actions
			// receives the TechKind, PerkKind or other subject directly.
			button.SetAction(list, _subject);
			
			// The tooltip is built through a closure, so ResolveTooltip runs each time it is shown
			// and reads the subject's state then. Among the shown subclasses only BKnownTechBadge
			// uses the tooltip_additions lines; the others ignore them.
			button.SetTooltip(() => ResolveTooltip(_subject, _options.GetOr<IEnumerable<string>>("tooltip_additions", null)));

			if (_options.GetOr<bool>("plainCursor", false))
			{
				button.SetCursor(Slipways.General.Cursors.MouseCursor.DefaultArrow);
			}
			
			button.RejectHoverWhenDisabled = true;
			
			_options.IfSet<float>("size", scale =>
			{
				var layout = button.GetComponent<LayoutElement>();
				// The size option scales both the layout size and the transform, so space in the
				// list matches the drawn badge; a scale of 0.5 gives a 43.5 by 46 slot and
				// half-size visuals.
				layout.preferredWidth = 87 * scale;
				layout.preferredHeight = 92 * scale;
				button.GetComponent<RectTransform>().localScale = Vector3.one * scale;
			});
			_options.IfSet<Action>("on_secondary_click", action =>
			{
				button.OnSecondaryClick(action);
			});
			
			list.Add(this, button);
		}

		protected virtual string ResolveIcon(T subject) => null;

		protected abstract string ResolveName(T subject);

		/// <param name="additionalText">Appears at the bottom of the tooltip.</param>
		protected virtual Tooltip ResolveTooltip(T subject, IEnumerable<string> additionalText)
		{
			return Tooltip.Empty;
		}
	}

	public class BTechKindBadge : BInformationalBadge<TechKind>
	{
		public BTechKindBadge(TechKind subject, params object[] options) : base(subject, options)
		{
		}

		/// <summary>
		/// The icon key is "tech_" plus the kind ID, the same key BKnownTechBadge builds from its
		/// Kind, so a known tech and its kind share one icon.
		/// </summary>
		protected override string ResolveIcon(TechKind subject) => "tech_"+subject.ID;

		protected override string ResolveName(TechKind subject) => subject.LName;

		protected override Tooltip ResolveTooltip(TechKind subject, IEnumerable<string> additionalText)
		{
			return Tooltip.With(TechTooltips.Offered(subject),
				400, Tooltip.Direction.Up, Vector3.up * 5);
		}
	}

	public class BKnownTechBadge : BInformationalBadge<KnownTech>
	{
		public BKnownTechBadge(KnownTech subject, params object[] options) : base(subject, options)
		{
		}

		protected override string ResolveIcon(KnownTech subject) => "tech_"+subject.Kind.ID;

		protected override string ResolveName(KnownTech subject) => subject.LName;

		protected override Tooltip ResolveTooltip(KnownTech subject, IEnumerable<string> additionalText)
		{
			// The Known tooltip comes first and any additions follow it, which places them at the
			// bottom; a null additions list is skipped.
			var tooltips = new List<string>() { TechTooltips.Known(subject) };
			if (additionalText != null)
				tooltips.AddRange(additionalText);
			return Tooltip.With(tooltips, 400, Tooltip.Direction.Up, Vector3.up * 5);
		}
	}

	public class BPerkBadge : BInformationalBadge<PerkKind>
	{
		public BPerkBadge(PerkKind subject, params object[] options) : base(subject, options)
		{
		}
		
		protected override string ResolveIcon(PerkKind subject) => "perk_"+subject.ID;

		protected override string ResolveName(PerkKind subject) => subject.LName;

		protected override Tooltip ResolveTooltip(PerkKind subject, IEnumerable<string> additionalText)
		{
			return Tooltip.With(TooltipResolving.PerkTooltip(subject),
				400, Tooltip.Direction.Up, Vector3.up * 5);
		}
	}

	public class BRaceBadge : BInformationalBadge<CouncilMember>
	{
		public BRaceBadge(CouncilMember subject, params object[] options) : base(subject, options)
		{
		}
		
		/// <summary>
		/// Race icons use the bare race ID with no prefix, as BRacePickedBadge does too.
		/// </summary>
		protected override string ResolveIcon(CouncilMember subject) => subject.Race.ID;

		protected override string ResolveName(CouncilMember subject) => subject.Race.LName;

		protected override Tooltip ResolveTooltip(CouncilMember subject, IEnumerable<string> additionalText)
		{
			// The localization key has an English fallback that shows the race reference on the
			// first line and its satisfaction level on the second.
			LocalizedString loc = Localization.LS("race.endgame_tooltip", "{1}\nLevel: {2}",
				subject.Race.LReference, subject.SatisfactionLevel);
			return Tooltip.With((string)loc, -1, Tooltip.Direction.Up);
		}
	}
	
	public class BRacePickedBadge : BInformationalBadge<Race>
	{
		public BRacePickedBadge(Race subject, params object[] options) : base(subject, options)
		{
		}
		
		protected override string ResolveIcon(Race subject) => subject.ID;

		protected override string ResolveName(Race subject) => subject.LName;
		
		protected override Tooltip ResolveTooltip(Race subject, IEnumerable<string> additionalText)
		{
			string loc = Localization.L("log_event.race_selected", null, subject.LName);
			return Tooltip.With(loc, 
				-1, Tooltip.Direction.Up, Vector3.up * 5, TextStyle.TooltipHeader);
		}
	}
}
