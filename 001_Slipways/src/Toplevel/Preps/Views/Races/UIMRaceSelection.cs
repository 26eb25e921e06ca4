/*
 * Holds the state of a race-and-perk picking screen and edits the World's single Council as the
 * player picks. That state covers how many races and perks may be chosen, layout positions, detail
 * segments and an optional preselection. It is built from a Python-style dictionary by From, and
 * OnInitialize then adds any preselected races and forwards every later change to the PagedUI.
 * Each selection method mutates the Council and calls TriggerChange, which the selector and footer
 * views listen to in order to redraw. _perksClicked records the order perks were picked, so that
 * when the total perk limit is exceeded an older, still-selected perk of another choice is
 * dropped.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.UI.Paged;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Slipways.Main.Empires.Races;
using Slipways.Toplevel.Preps.Views.Segments;
using UnityEngine;
using Slipways.General.GameData;
using Slipways.Main.Scripts;
using Meve.Extensions;
using Meve.Worlds.Events;
using Slipways.Main.Empires.Races.Perks;

namespace Slipways.Toplevel.Preps.Views.Races
{
    [Transient]
    public class UIMRaceSelection : Model
    {
        #region Serializables

        /// <summary>
        /// Race limit: SelectRace refuses adds once the Council has this many members, and
        /// VRaceSelector sizes its row for this many slots.
        /// </summary>
        public int RaceCount { get; set; }
        /// <summary>
        /// Limit on perks selected across all members combined; SelectPerk drops an older perk when
        /// it is exceeded, and the footer's randomizer fills up to it.
        /// </summary>
        public int PerkCount { get; set; }
        /// <summary>
        /// Normalized point (0 to 1 of the parent) used as both anchorMin and anchorMax of the main
        /// view; the default centers it.
        /// </summary>
        public Vector2 MainPosition { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 FooterPosition { get; set; } = new Vector2(0.5f, 0.04f);
        public Action<List<Race>> Callback { get; set; }
        /// <summary>
        /// Race IDs looked up in Race.All and added during OnInitialize; null means no
        /// preselection.
        /// </summary>
        public List<string> Preselect { get; set; }
        
        /// <summary>
        /// Maximum number of perks that each race can have selected at once.
        /// </summary>
        public int MaxPerksPerRace { get; set; } = 1;
        
        /// <summary>
        /// Segments to show on each race selected.
        /// </summary>
        public List<SegmentSpec> RaceSegments { get; set; } = new List<SegmentSpec>();

        /// <summary>
        /// Determines the scaling of the race's portraits.
        /// </summary>
        public float? PortraitScale { get; set; } = 1f;
        
        /// <summary>
        /// Determines the width of each of the detail sections (aka - blocks).
        /// </summary>
        public float? BlockWidth { get; set; } = 360f;

        /// <summary>
        /// When toggled, players will not be allowed to remove races.
        /// Also the randomizer will only randomize perks.
        /// </summary>
        public bool LockRaces { get; set; }

        #endregion

        #region Derived properties

        /// <summary>
        /// Looked up from the World on every access; all selection edits go through it.
        /// </summary>
        public Council Council => World.Only<Council>();

        #endregion

        #region Setup

        /// <summary>
        /// Fills simple fields from the dictionary but excludes RaceSegments, which needs per-entry
        /// conversion through SegmentSpec.From; race_segments and preselect are then read by key
        /// directly, and entries of race_segments that are not dictionaries are dropped by OfType.
        /// </summary>
        public static UIMRaceSelection From(IDictionary<object, object> dict)
        {
            var selection = ScriptHelpers.FillFieldsFromPythonDict(new UIMRaceSelection(), dict, true, new[] { nameof(RaceSegments) });
            var segmentsData = dict["race_segments"];
            if (segmentsData != null)
            {
                selection.RaceSegments = ((IList)segmentsData).OfType<IDictionary<object, object>>().Select(SegmentSpec.From).ToList();
            }
            
            var preselectData = dict["preselect"];
            if (preselectData != null)
            {
                selection.Preselect = ((IList)preselectData).Cast<string>().ToList();
            }

            // Keeps the nullable layout values non-null if filling left them null, e.g. a null
            // block width becomes 360.
            selection.PortraitScale = selection.PortraitScale ?? 1f;
            selection.BlockWidth = selection.BlockWidth ?? 360f;
            return selection;
        }
        
        protected override void OnInitialize()
        {
            // Make sure the entire UI gets updated when this model gets updated.
            ListenTo(Events.AfterChanged, () => World.Only<PagedUI>().TriggerChange(), this);
            
            if (Preselect != null)
            {
                // Preselected races bypass the RaceCount check in SelectRace; a single
                // TriggerChange after the loop refreshes the views once.
                foreach (var raceId in Preselect)
                {
                    Council.Add(Race.All[raceId]);
                }
                TriggerChange();
            }
        }

        #endregion

        #region Interaction

        public void SelectRace(Race race)
        {
            // With RaceCount 3 and three members, a fourth pick does nothing.
            if (Council.Members.Count() >= RaceCount) return;

            Council.Add(race);
            TriggerChange();
        }

        public void DeselectRace(Race race)
        {
            Council.Remove(race);
            TriggerChange();
        }

        public void ClearRaces()
        {
            Council.Clear();
            // The click history refers to perks of members that are now gone, so it is emptied
            // too.
            _perksClicked.Clear();
            TriggerChange();
        }

        /// <summary>
        /// Applies two limits in turn: per race (MaxPerksPerRace), then in total (PerkCount).
        /// Example: PerkCount 2, perks A and B of different races clicked, then C of a third race:
        /// the total becomes 3, so A, first in _perksClicked, is deselected.
        /// </summary>
        public void SelectPerk(PerkKind perk)
        {
            var race = perk.Race;
            var member = Council.Member(race);
            // Re-selecting an already selected perk changes nothing, including its place in the
            // click history.
            if (member.SelectedPerks.Contains(perk)) return;
            
            member.SelectPerk(perk, false);
            
            // Removes from the front of the race's SelectedPerks until it is back within the
            // limit; with the default of 1, the race keeps only one perk.
            while (member.SelectedPerks.Count > MaxPerksPerRace)
            {
                DeselectPerk(member.SelectedPerks[0]);
            }

            if (!_perksClicked.Contains(perk)) _perksClicked.Add(perk);

            var allSelected = Council.Members.SelectMany(m => m.SelectedPerks).ToList();
            
            if (allSelected.Count > PerkCount)
            {
                // The perk just chosen is excluded so it survives; a candidate must still belong
                // to an active member and still be selected.
                var perk2 = _perksClicked.First(p => 
                    p != perk && Council.HasActiveMember(p.Race) && Council.Member(p.Race).SelectedPerks.Contains(p));
                
                DeselectPerk(perk2);
            }
            
            TriggerChange();
        }

        public void ClearPerks()
        {
            // ToList snapshots the perks first because DeselectPerk changes the lists being
            // enumerated; each DeselectPerk triggers its own change.
            Council.Members.SelectMany(m => m.SelectedPerks).ToList().ForEach(p => DeselectPerk(p));
            _perksClicked.Clear();
        }

        public void DeselectPerk(PerkKind perk)
        {
            var race = perk.Race;
            var member = Council.Member(race);
            member.DeselectPerk(perk);
            _perksClicked.Remove(perk);
            TriggerChange();
        }

        public void TogglePerk(PerkKind perk)
        {
            // Checks the selections of every member, not just the perk's own race.
            if (Council.Members.SelectMany(m => m.SelectedPerks).Any(p => p == perk))
            {
                DeselectPerk(perk);
            }
            else
            {
                SelectPerk(perk);
            }
        }

        #endregion

        #region Utilities

        public void RefreshSegmentForAllRaces(string segmentName)
        {
            // Depends on a VRaceSelector view being mounted for this model, since its detail views
            // are the ones refreshed.
            foreach (var view in View<VRaceSelector>().DetailViews)
            {
                view.RefreshSegment(segmentName);
            }
        }

        #endregion

        #region View model constructed structures

        /// <summary>
        /// Perks in the order they were selected: SelectPerk appends, DeselectPerk removes, so the
        /// front holds the oldest tracked choice.
        /// </summary>
        public List<PerkKind> _perksClicked = new();

        #endregion
    }
}
