/*
 * Builds a tech button for a block list from either a TechKind or a KnownTech. The constructor
 * resolves a TechProps snapshot once. It picks one of three builders by runtime type and, for a
 * KnownTech, by invention state. AddTo later reads only that snapshot to choose the prefab, fill
 * texts and toggle overlays. Changes to the tech after construction therefore don't show until a
 * new BTech is made.
 */
using System;
using Slipways.General.Cursors;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Empires;
using UnityEngine;

namespace Slipways.Main.Technologies.Views
{
    public class BTech : IUIBlock
    {
        public TechKind Tech { get; }
        private TechProps _props;

        public BTech(TechKind tech)
        {
            Tech = tech;
            _props = PropsFrom(tech);
        }

        private struct TechProps
        {
            public string name;
            public string costs;
            public bool enabled;
            public string padlock;
            public string prefab;
            public bool upgrade;
            public bool invented;
            public string tooltip;
            public UnlockSource source;
            public string levelInfo;
        }

        /// <summary>
        /// A TechKind goes to FromUnknown, and a KnownTech is split on IsInvented. A null or any
        /// other object matches no case and ends in the ArgumentException.
        /// </summary>
        private TechProps PropsFrom(object obj)
        {
            switch (obj)
            {
                case TechKind twu:
                    return FromUnknown(twu);
                case KnownTech ut:
                    if (!ut.IsInvented)
                    {
                        return FromUnlocked(ut);
                    }
                    else
                    {
                        return FromInvented(ut);
                    }
            }

            throw new ArgumentException($"Cannot make a tech button from {obj}.");
        }

        /// <summary>
        /// Unknown techs get no cost, no padlock and the unavailable prefab. They are the only case
        /// that fills levelInfo, with the base tier as the level number.
        /// </summary>
        private TechProps FromUnknown(TechKind tk)
        {
            var props = new TechProps
            {
                name = tk.LName,
                costs = null,
                enabled = true,
                padlock = null,
                prefab = "BlkHVTechButtonUnavailable",
                upgrade = tk.IsUpgrade,
                invented = false,
                levelInfo = (string) Localization.LS("tech.level", "<size=70%>LV</size> {1}", tk.BaseTier),
                tooltip = TechTooltips.Offered(tk)
            };
            return props;
        }

        /// <summary>
        /// The padlock shows the base tier whenever inventability is anything other than Available.
        /// The cost text is coloured against the single Empire and compared with BaseCost. The
        /// prefab depends on CanBeInvented().
        /// </summary>
        private TechProps FromUnlocked(KnownTech ut)
        {
            var inventability = ut.Inventability;
            var props = new TechProps
            {
                name = ut.LName,
                costs = ut.CurrentCost.ColoredDescription(ut.World.Only<Empire>(), ut.BaseCost),
                enabled = true,
                padlock = inventability != Inventability.Available ? ut.BaseTier.ToString() : null,
                prefab = ut.CanBeInvented() ? "BlkHVTechButtonSmall" : "BlkHVTechButtonUnavailable",
                upgrade = ut.IsUpgrade,
                invented = false,
                tooltip = TechTooltips.Known(ut),
            };
            return props;
        }

        /// <summary>
        /// Invented techs drop cost and padlock. Setting invented to true later makes AddTo show
        /// the green overlay and checkmark and hide the source image.
        /// </summary>
        private TechProps FromInvented(KnownTech it)
        {
            var props = new TechProps
            {
                name = it.LName,
                costs = null,
                enabled = true,
                padlock = null,
                prefab = "BlkHVTechButtonUnavailable",
                upgrade = it.IsUpgrade,
                invented = true,
                tooltip = TechTooltips.Known(it),
                source = null
            };
            return props;
        }

        /// <summary>
        /// The prefab named in the snapshot decides which button variant is spawned. Cost and
        /// LevelInfo are passed through even when the builder left them null.
        /// </summary>
        public void AddTo(HVBlockList list)
        {
            BlkHVBaseButton block = list.ViewSystem.SpawnHeadless<BlkHVTechButton>(null, _props.prefab);

            block.SetText("MainText", _props.name);
            block.SetText("Cost", _props.costs);
            // The source icon is set only for a non-invented tech that has one. Otherwise the
            // image is hidden, but the Source element itself is still shown.
            var source = _props.source?.SourceIcon;
            if (source != null && !_props.invented)
            {
                block.SetImage("Source", source);
            }
            else
            {
                block.HideImage("Source");
                block.Show("Source");
            }

            block.SetText("LevelInfo", _props.levelInfo);
            
            // A non-null padlock both labels the lock and darkens the button, so only KnownTechs
            // that are not Available get darkened.
            if (_props.padlock != null)
            {
                block.SetText("Padlock", _props.padlock);
                block.Show("Darkening");
            }

            if (_props.invented)
            {
                block.Show("Greening");
                block.Show("Checkmark");
            }

            if (_props.upgrade)
            {
                block.Show("Upgrade");
            }

            block.SetEnabled(_props.enabled);
            block.SetAction(list, Tech);
            block.SetCursor(MouseCursor.PointyHand);
            // The tooltip is built on each request, so limitBottom takes list.CurrentContainer as
            // it is at that moment, not as it was during AddTo.
            block.SetTooltip(() =>
            {
                var tooltip = Tooltip.With(_props.tooltip, 400, Tooltip.Direction.RightWithTopsAligned,
                    offset: Vector3.right * 5);
                tooltip.limitBottom = list.CurrentContainer;
                return tooltip;
            });
            list.Add(this, block);
        }
    }
}
