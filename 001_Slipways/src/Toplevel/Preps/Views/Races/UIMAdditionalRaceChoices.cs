/*
 * Transient model holding layout settings for a screen of extra race choices, filled from a script
 * dictionary; every change is forwarded to the world's PagedUI.
 */
using Meve.Worlds;
using Meve.Worlds.Models;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.Paged;
using Slipways.Main.Empires.Races;
using Slipways.Main.Scripts;
using Slipways.Toplevel.Preps.Views.Segments;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views.Races
{
	[Meve.Worlds.Persistence.Attributes.Transient]
	public class UIMAdditionalRaceChoices : Model
	{
		public Vector2 MainPosition { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 FooterPosition { get; set; } = new Vector2(0.5f, 0.04f);
		public List<SegmentSpec> RaceSegments { get; set; } = new List<SegmentSpec>();
		public List<Race> ShownRaces { get; set; }
		public float? PortraitScale { get; set; } = 1.0f;
		public float? BlockWidth { get; set; } = 360.0f;

		public Action<object> ActionHandler { get; set; }

		/// <summary>
		/// Copies dictionary fields except RaceSegments, which is rebuilt from the
		/// non-dictionary-filtered "race_segments" entries. PortraitScale and BlockWidth set to
		/// null fall back to 1.0 and 360.
		/// </summary>
		public static UIMAdditionalRaceChoices From(IDictionary<object,object> dict)
		{
			var choices = ScriptHelpers.FillFieldsFromPythonDict(new UIMAdditionalRaceChoices(), dict, true, new[]{
				"RaceSegments",
			}, null, null);
			var pySegments = (IList)dict["race_segments"];
			if (pySegments != null)
			{
				choices.RaceSegments = pySegments.OfType<IDictionary<object,object>>().Select(SegmentSpec.From).ToList();
			}
			choices.PortraitScale = choices.PortraitScale ?? 1.0f;
			choices.BlockWidth = choices.BlockWidth ?? 360.0f;
			return choices;
		}

		protected override void OnInitialize()
		{
			// Each change to this model also raises a change on the single PagedUI in the world.
			ListenTo(Model.Events.AfterChanged, () =>
			{
				World.Only<PagedUI>().TriggerChange();
			});
		}
	}
}
