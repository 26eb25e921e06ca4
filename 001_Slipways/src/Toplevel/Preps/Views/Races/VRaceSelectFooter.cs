/*
 * Shows a footer on the dialog layer for the race-selection screen, anchored at the target's
 * FooterPosition, with a single randomize button. Its "randomize" action picks a new set of races,
 * or keeps the current races when LockRaces is set. It then clears perks and picks random perks
 * from each race's potential_perks list in the game governor's custom data until PerkCount is
 * reached. Every change goes through UIMRaceSelection's methods, so its race limit and per-race
 * and total perk limits still apply.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve.Async;
using Meve.Extensions;
using Meve.Randomizing;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Main.Empires.Races;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Views;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.Paged;
using Slipways.General.UI.Views;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Toplevel.Governing;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views.Races
{
    [UsesPrefab("Preparation/VRaceSelectFooter")]
    public class VRaceSelectFooter : View<UIMRaceSelection>, ISupportsPadNavigation
    {
        #region Prefab configuration

        public RectTransform mainTransform;
        public RectTransform blockContainer;

        private HVBlockList BlockList { get; set; }

        #endregion

        #region Life cycle

        public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);

        protected override void OnMount()
        {
            mainTransform.anchorMin = mainTransform.anchorMax = Target.FooterPosition;
            
            // The blocks are built once, and activations in the list are routed to React.
            BlockList = HVBlockList.Spawn(this, blockContainer, GenerateBlocks());
            BlockList.ListenToActivations(React, this);

            Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
            UpdateView();
        }
        
        #endregion

        #region Behavior

        private IEnumerable<IUIBlock> GenerateBlocks()
        {
            yield return new BGenericContainer("spacing", 0);
            // The Action string "randomize" is what React receives when this button is activated.
            yield return new BGenericButton
            {
                Prefab = "BlkHVRoundSmallButton",
                Icon = "icon_randomize",
                IconSize = new Vector2(43, 48),
                Size = new Vector2(62, 65),
                Action = "randomize",
                Tooltip = () =>
                {
                    // The tooltip text is resolved each time it is shown, with an English
                    // fallback.
                    var txt = (string)Localization.LS("menus.randomize_races.tooltip", "Choose random races and perks.");
                    return Tooltip.With(txt, -1f, Tooltip.Direction.Up, null, TextStyle.TooltipLight, 0f);
                }
            };
            yield return Block.Space(-4);
            yield return Block.End();
        }

        private void UpdateView()
        {

        }

        public void SetupGamepadControls(PadNavGroup png, IManagesPadNavigation mpn)
        {
            // Registers the footer's blocks for gamepad navigation under the name race_footer.
            png.ScanItemsFrom(BlockList, "race_footer");
        }

        #endregion

        #region Block reaction

        private void React(object action)
        {
            if (action is string s && s == "randomize")
            {
                var current = Target.Council.Members.Select(m => m.Race).ToSet();
                var raceChoices = Race.AllPlayable.ToList();
                HashSet<Race> options;
                if (Target.LockRaces)
                {
                    options = current.ToSet();
                }
                else
                {
                    // Draws again while the result equals the current races, so randomizing
                    // changes the set, unless there are no more playable races than RaceCount, in
                    // which case the same set is accepted.
                    do
                    {
                        options = raceChoices.PickMany(Target.RaceCount).ToSet();
                    } while (options.SetEquals(current) && raceChoices.Count > Target.RaceCount);
                }
                
                // ClearRaces also empties the click history; SelectRace then applies the RaceCount
                // limit to the drawn races.
                Target.ClearRaces();
                options.ForEach(r => Target.SelectRace(r));
                
                Target.ClearPerks();
                // The pool is built once from the new members. Draws may repeat, but SelectPerk
                // ignores an already selected perk and drops extras under the per-race and total
                // limits, so the loop continues until enough perks stay selected.
                var allPossiblePerks = Target.Council.Members.SelectMany(m => PossiblePerks(m.Race)).ToList();
                while (Target.Council.Members.SelectMany(m => m.SelectedPerks).Count() < Target.PerkCount)
                {
                    Target.SelectPerk(allPossiblePerks.Pick());
                }
            }
        }

        /// <summary>
        /// Reads the list stored under "potential_perks_" followed by the race ID and keeps only
        /// its PerkKind entries.
        /// </summary>
        private IEnumerable<PerkKind> PossiblePerks(Race race)
        {
            var game = (IModel)World.Only<IGameGovernor>();
            return game.CustomData.GetAs<IList>("potential_perks_" + race.ID).OfType<PerkKind>();
        }
        
        #endregion
    }
}
