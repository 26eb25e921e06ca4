/*
 * Shows the techs and perks a race could offer as two rows of overlapping badges, read from lists
 * stored in the game governor's custom data. Spawn attaches the view to the given parent. Setup
 * then ties the view's lifetime to the owner view before building the block list. Settings can
 * also be filled from a Python dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IronPython.Runtime;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.GameData;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Endgame;
using Slipways.Main.Scripts;
using Slipways.Main.Technologies;
using Slipways.Toplevel.Governing;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views.Races {

    [UsesPrefab("Preparation/HVRaceOffers")]
    public class HVRaceOffers: HeadlessView {
        public RectTransform mainTransform;
        public RectTransform contentHost;

        public class Settings {
            public Race Race { get; set; }
            public View Owner { get; set; }
            public RectTransform Parent { get; set; }

            /// <summary>
            /// Copies matching dictionary entries onto a new Settings; a "positioning" entry is
            /// first converted with UIPositioning.From.
            /// </summary>
            public static Settings From(IDictionary<object, object> settingsDict) {
                return ScriptHelpers.FillFieldsFromPythonDict(new Settings(), settingsDict,
                    conversions: new() {
                        ["positioning"] = dict => UIPositioning.From((IDictionary<object, object>)dict),
                    });
            }
        }
        HVRaceOffers.Settings _settings;

        public override Transform DetermineHost() {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
        }

        public static HVRaceOffers Spawn(ViewSystem views, Settings settings) {
            var view = views.SpawnHeadless<HVRaceOffers>(settings.Parent);
            view.Setup(settings);
            return view;
        }

        void Setup(Settings settings) {
            _settings = settings;
            // Discards this panel when the owner view is discarded, so it does not outlive the
            // view that spawned it.
            _settings.Owner?.ListenTo(View.Events.AfterViewDiscarded, () => Discard(), owner: this);
            HVBlockList.Spawn(this, contentHost, GenerateBlocks());
        }

        /// <summary>
        /// Yields an outer container holding two horizontal rows. Each Block.End closes the most
        /// recently opened container, so the three Ends must stay paired with their openers. The
        /// negative spacing makes neighbouring badges overlap.
        /// </summary>
        IEnumerable<IUIBlock> GenerateBlocks() {
            var race = _settings.Race;
            var game = World.Only<IGameGovernor>();
            var techSystem = World.Only<TechSystem>();

            yield return new BGenericContainer("padding", Vector4.zero, "spacing", -21f);
            {
                yield return new BHorizontal("padding", new Vector4(0, 0, -11, 0), "spacing", -31);
                // The key interpolates the Race object itself, and each entry's string form is
                // looked up as a TechKind ID.
                foreach (var techId in game.CustomData.GetAs<IList>($"potential_techs_{race}")) {
                    var tech = StackedDataDriven<TechKind>.All[techId.ToString()];
                    var knownTech = techSystem.Tech(tech);
                    // A tech listed here must already be spawned in the TechSystem; otherwise
                    // building fails with the race and tech ID in the message.
                    if (knownTech == null) {
                        throw new Exception($"Unspawned tech on the potential tech list: {race}/{techId}.");
                    }
                    yield return new BKnownTechBadge(knownTech, "size", 0.7f, "iconScale", 0.9f);
                }
                yield return Block.End();
            }
            {
                yield return new BHorizontal("padding", new Vector4(0, 0, -11, 0), "spacing", -31);
                foreach (var perkId in game.CustomData.GetAs<IList>($"potential_perks_{race}")) {
                    var perk = StackedDataDriven<PerkKind>.All[perkId.ToString()];
                    yield return new BPerkBadge(perk, "size", 0.8f);
                }
                yield return Block.End();
            }
            yield return Block.End();
        }
    }

}
