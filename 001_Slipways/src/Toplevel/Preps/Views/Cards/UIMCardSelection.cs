/*
 * Defines the script-facing models behind the card picker and the mod-options combobox. Each model
 * is filled from a Python dictionary through ScriptHelpers, with explicit conversions for nested
 * values. UIMModeSelection receives game modes, disables some of them while mods are active, and
 * turns every mode into a Card in OnInitialize. It keeps Cards index-aligned with Modes, so that
 * FindCard can map a mode back to its spawned view block. Mode and ModOption both implement
 * ILoadStartGameMode, and choosing either hands it to UIMLoadOrStartPopup.StartOrAsk together with
 * the world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Slipways.General;
using Slipways.General.UI;
using Meve.Extensions;
using Slipways.General.Cursors;
using Slipways.Main.Scripts;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections;
using Slipways.General.Animations;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Views;
using Slipways.General.Permissions;
using Meve.Utilities;
using System.Text.RegularExpressions;
using Meve.Worlds;

using static Slipways.General.Localizations.Localization;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI.BlockLists;
using Slipways.General.Canvases;
using Slipways.Toplevel.Preps.Views.Saves;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Comboboxes;
using TMPro;
using Slipways.General.Modding.Mods;
using Slipways.General.UserConfiguration;

namespace Slipways.Toplevel.Preps.Views.Cards
{
    [Transient]
    [SpawnsView(typeof(VCardSelection))]
    public class UIMCardSelection : Model
    {
        public UIPositioning Positioning { get; set; }
        public List<Card> Cards { get; set; } = new();

        /// <summary>
        /// Scripted "positioning" and "cards" values need conversions, since they arrive as nested
        /// Python dictionaries and lists rather than typed objects.
        /// </summary>
        public static UIMCardSelection From(IDictionary<object, object> dict)
        {
            return ScriptHelpers.FillFieldsFromPythonDict<UIMCardSelection>(
                new UIMCardSelection(), dict,
                conversions: new()
                {
                    { "positioning", o => UIPositioning.From((IDictionary<object, object>) o) },
                    { "cards", pyList => ((IList) pyList).Cast<IDictionary<object, object>>().Select(Card.From).ToList() },
                });
        }
        
        public void Select(Card card)
        {
            // The card's scripted callback runs through RunGuarded instead of being invoked
            // directly.
            G.Scripting.RunGuarded(card.Callback);
        }
        
        public class Card
        {
            public string Title { get; set; }
            public string Description { get; set; }
            public string Art { get; set; }
            public Action Callback { get; set; }
            public bool Enabled { get; set; }
            public bool SemiLocked { get; set; }
            public string Tooltip { get; set; }
            public Vector2 Offset { get; set; }
            public float Size { get; set; } = 1;

            public static Card From(IDictionary<object, object> dict)
            {
                return ScriptHelpers.FillFieldsFromPythonDict<Card>(new Card(), dict);
            }
        }
    }
    
    [Transient]
    [SpawnsView(typeof(VCardSelection))]
    public class UIMModeSelection : UIMCardSelection
    {
        public List<Mode> Modes { get; set; }
        
        /// <summary>
        /// The pattern is unanchored, so any mode id that contains "ranked" or "campaign" as a
        /// substring matches, for example "campaign_2".
        /// </summary>
        private static readonly Regex LockedModes = new("ranked|campaign");
        
        public static UIMModeSelection From(IDictionary<object, object> dict)
        {
            // "Modes" is skipped by the automatic fill and parsed by hand from dict["modes"]
            // below. Non-dictionary entries in that list are dropped by OfType. dict["modes"] must
            // be present.
            var model = ScriptHelpers.FillFieldsFromPythonDict<UIMModeSelection>(
                new UIMModeSelection(),
                dict, skippedFields: new[] { "Modes" },
                conversions: new()
                {
                    {"positioning", o => UIPositioning.From((IDictionary<object, object>) o)},
                });
            var list = ((IList) dict["modes"]).OfType<IDictionary<object, object>>().Select(Mode.From).ToList();
            model.Modes = list;
            return model;
        }

        /// <summary>
        /// Lockouts must be applied before the cards are built, because ModeToCard copies each
        /// mode's Enabled permission into the card.
        /// </summary>
        protected override void OnInitialize()
        {
            ImplementLockouts(Modes);
            
            Cards = Modes.Select(ModeToCard).ToList();
        }

        private void ImplementLockouts(List<Mode> modes)
        {
            if (World.Only<ModList>().AreAnyModsActive)
            {
                foreach (var mode in modes)
                {
                    if (LockedModes.IsMatch(mode.Id))
                    {
                        // Replaces the mode's permission with a refusal carrying a localized
                        // reason, which later becomes the card's tooltip.
                        mode.Enabled = Permission.No(LS("mods.general_lockout"));
                    }
                }
            }
        }

        /// <summary>
        /// Derives card content from the mode id. For id "ranked" the art becomes
        /// "Sprite_CardRanked" and the title key "mode.ranked". A disabled mode is drawn
        /// semi-locked unless it is "ranked", and only a disabled mode gets a tooltip, made of its
        /// refusal reasons joined by newlines.
        /// </summary>
        private Card ModeToCard(Mode mode)
        {
            return new Card
            {
                Title = LS("mode." + mode.Id),
                Description = LS("mode." + mode.Id + ".desc"),
                Art = "Sprite_Card" + mode.Id.CapitalizeFirst(),
                Callback = () => UIMLoadOrStartPopup.StartOrAsk(World, mode),
                Enabled = mode.Enabled,
                SemiLocked = !mode.Enabled && mode.Id != "ranked",
                Offset = mode.Offset,
                Size = mode.Size,
                Tooltip = mode.Enabled ? null : mode.Enabled.Reasons.JoinToString("\n"),
            };
        }

        public BlkHVMenuCard FindCard(Mode mode)
        {
            // This relies on Cards and Modes sharing order, as built in OnInitialize. A mode not
            // in Modes gives IndexOf -1, and the indexer then throws.
            var card = Cards[Modes.IndexOf(mode)];
            return View<VCardSelection>().BlockList.FindBlock<BlkHVMenuCard>(card);
        }
        
        public static class Events
        {
            public static readonly Event<Mode> SavePopupShouldBeShown = new Event<Mode>("SavePopupShouldBeShown");
        }

        public class Mode : ILoadStartGameMode
        {
            public string Id { get; set; }
            public Action StartGameCallback { get; set; }
            public Permission Enabled { get; set; }
            public float Size { get; set; } = 1;
            public Vector2 Offset { get; set; }

            public static Mode From(IDictionary<object, object> dict)
            {
                return ScriptHelpers.FillFieldsFromPythonDict<Mode>(new Mode(), dict);
            }
            
            /// <summary>
            /// Saves for a mode are grouped in a folder named after its id.
            /// </summary>
            public string SaveFolder => Id;
            public RectTransform FindAnchorView(World world)
            {
                // Anchors the load/start popup to this mode's card. It requires exactly one
                // UIMModeSelection in the world, with its view mounted.
                return world.Only<UIMModeSelection>().FindCard(this).cardTransform;
            }
            /// <summary>
            /// Mode cards pop in direction 1, while mod options use -1.
            /// </summary>
            public float PopDirection => 1;
        }
    }
    
    [Transient]
    [SpawnsView(typeof(VModOptions))]
    public class UIMModOptions : Model
    {
        public string Title { get; set; }
        /// <summary>
        /// Positioning defaults to a fresh instance, so VModOptions can apply it without a null
        /// check unless the script sets it to null.
        /// </summary>
        public UIPositioning Positioning { get; set; } = new();
        public List<ModOption> Options { get; set; } = new();

        public static UIMModOptions From(IDictionary<object, object> dict)
        {
            return ScriptHelpers.FillFieldsFromPythonDict<UIMModOptions>(
                new UIMModOptions(), dict,
                conversions: new()
                {
                    {"options", ScriptHelpers.NestedListConversion<ModOption>(ModOption.From)},
                    {"positioning", UIPositioning.NestedConversion},
                });
        }

        public ComboData CreateComboboxModel()
        {
            return new ComboData(Options, WhenSelected);
        }

        /// <summary>
        /// Picking a combobox option starts or asks about that option, as the mode cards do.
        /// </summary>
        private void WhenSelected(ModOption op)
        {
            UIMLoadOrStartPopup.StartOrAsk(World, op);
        }

        public class ModOption : ILoadStartGameMode
        {
            public string Label { get; set; }
            public Action StartGameCallback { get; set; }
            public string CustomMode { get; set; }
            public Tooltip Tooltip { get; set; } = Tooltip.Empty;
            public bool Enabled { get; set; } = true;
            
            /// <summary>
            /// Saves for a mod option are grouped in a folder named after its custom mode.
            /// </summary>
            public string SaveFolder => CustomMode;
            public RectTransform FindAnchorView(World world)
            {
                // Anchors the popup to the options view's block host instead of a specific entry.
                return world.Only<UIMModOptions>().View<VModOptions>().blockHost;
            }
            public float PopDirection => -1;

            public static ModOption From(IDictionary<object, object> dict)
            {
                return ScriptHelpers.FillFieldsFromPythonDict<ModOption>(new ModOption(), dict);
            }
        }

        public class ComboData : IComboboxData
        {
            private List<ModOption> _options;
            private Action<ModOption> _whenSelected;

            public ComboData(IEnumerable<ModOption> options, Action<ModOption> whenSelected)
            {
                // The options are copied into a list, and Options exposes the same items boxed as
                // objects for the generic combobox interface.
                _options = options.ToList();
                _whenSelected = whenSelected;

                Options = new List<object>(_options);
            }

            public IList<object> Options { get; }
            /// <summary>
            /// Always reports the first option as selected, so an empty option list makes this
            /// throw.
            /// </summary>
            public object SelectedOption => _options.First();

            public void Select(object option)
            {
                // Options handed back by the combobox must be ModOption instances, or the cast
                // throws.
                _whenSelected((ModOption)option);
            }

            public string OptionToString(object option)
            {
                return ((ModOption) option).Label;
            }

            public Tooltip OptionToTooltip(object option) => ((ModOption) option).Tooltip;
            public bool IsOptionEnabled(object option) => ((ModOption) option).Enabled;
            /// <summary>
            /// Registers nothing, so the combobox is never told of changes.
            /// </summary>
            public void ListenToChanges(Action callback) {}
            public bool IsOptionVisible(object option) => true;
        }
    }
}
