/*
 * Builds the grid button for one KnownTech inside a tech level. The constructor resolves the props
 * once: a state string from inventability, affordability or invention, a prefab name with an
 * Upgrade suffix for upgrades, and the tooltip text. AddTo spawns that prefab and shows the icon
 * resolved from the tech's ID. When no icon resolves, it shows the name split one word per line
 * instead. It then wires up the state, action, cursor, tooltip and gamepad label.
 */
using System;
using Meve.Extensions;
using Slipways.General.Cursors;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Costs;
using Slipways.Main.Empires;
using UnityEngine;

namespace Slipways.Main.Technologies.Views
{
    public class BTechSelectorButton : IUIBlock
    {
        public KnownTech Tech { get; }
        private TechProps _props;

        public BTechSelectorButton(KnownTech tech)
        {
            Tech = tech;
            _props = PropsFrom(tech);
        }

        private struct TechProps
        {
            public string name;
            public string costs;
            public bool enabled;
            public string buttonState;
            public string prefab;
            public string tooltip;
        }

        private TechProps PropsFrom(KnownTech kt)
        {
            if (!kt.IsInvented)
            {
                return FromUnlocked(kt);
            }
            else
            {
                return FromInvented(kt);
            }
        }

        private TechProps FromUnlocked(KnownTech ut)
        {
            var inventability = ut.Inventability;
            var canBeInvented = ut.CanBeInvented();
            // The state starts as the lowercased Inventability name, so Available becomes
            // "available". Enum.GetName returns null for an undefined value, which leaves the
            // state null.
            var buttonState = Enum.GetName(typeof(Inventability), inventability)?.ToLowerInvariant();
            // An Allowed result from CanBeInvented overrides whatever inventability reported.
            if (canBeInvented.Allowed && buttonState != "available")
            {
                buttonState = "available";
            }

            // Only a state of "available" is checked against the single Empire's funds. If that
            // tech is unaffordable, its state becomes "outpriced".
            if (buttonState == "available" && !ut.CurrentCost.IsAffordable(ut.World.Only<Empire>()))
            {
                buttonState = "outpriced";
            }

            var props = new TechProps
            {
                name = ut.LName,
                costs = ut.CurrentCost.Description(CostDescriptionFlags.None),
                enabled = true,
                buttonState = buttonState,
                prefab = "BlkHVNTechButton" + (ut.IsUpgrade ? "Upgrade" : ""),
                tooltip = TechTooltips.Known(ut),
            };
            return props;
        }

        private TechProps FromInvented(KnownTech it)
        {
            var props = new TechProps
            {
                name = it.LName,
                costs = "v",
                enabled = true,
                buttonState = "invented",
                prefab = "BlkHVNTechButton" + (it.IsUpgrade ? "Upgrade" : ""),
                tooltip = TechTooltips.Known(it),
            };
            return props;
        }

        public void AddTo(HVBlockList list)
        {
            var block = list.ViewSystem.SpawnHeadless<BlkHVNTechButton>(null, _props.prefab);

            block.SetText("CostText", _props.costs);
            // The icon key is "tech_" followed by the kind's ID; for example, ID abc gives
            // "tech_abc".
            var icon = TechIcon(Tech.Kind);
            var sp = list.Services.Get<IconResolver>().Resolve(icon);
            // When a sprite resolves, the name text is cleared. When none resolves, the image is
            // hidden and the shortened name is shown instead.
            if (sp != null)
            {
                block.SetImage("MainImage", sp, null, false);
                block.SetText("MainText", null);
            }
            else
            {
                block.HideImage("MainImage");
                block.SetText("MainText", Shortened(_props.name));
            }

            block.ShowState(_props.buttonState);
            block.SetEnabled(_props.enabled);
    
            block.SetAction(list, Tech);
            block.SetCursor(MouseCursor.PointyHand);
            // The tooltip is built on each request, so limitBottom takes the list's container as
            // it is at that moment.
            block.SetTooltip(() =>
            {
                var tooltip = Tooltip.With(_props.tooltip, 400, Tooltip.Direction.RightWithTopsAligned,
                    offset: Vector3.right * 5);
                tooltip.limitBottom = list.CurrentContainer;
                return tooltip;
            });
            block.SetGamepadLabel("select", "main");
            list.Add(this, block);
        }

        private string TechIcon(TechKind tech)
        {
            return "tech_" + tech.ID;
        }

        /// <summary>
        /// Splits on single spaces only, so "Deep Space Mining" becomes three lines. Consecutive
        /// spaces produce empty lines.
        /// </summary>
        private string Shortened(string techName)
        {
            return techName.Split(' ').JoinToString("\n");
        }
    }
}
