/*
 * Builds a row of panel buttons from a fluent list of entries, and defines the panel component
 * that can animate its own height. Button and FullWidthSpacer only queue entries; nothing is
 * spawned until AddTo. AddTo spawns the panel, applies the block options to its layout, drills
 * into it, spawns one button per entry and then escapes back up. BlkButtonPanel.AnimateHeight
 * tweens preferred height and vertical padding together, and SetHeightToZero gives the collapsed
 * state to start from. WrapForWindowBottom and WrapForWindowEdge yield the panel between an
 * opening container and an end block.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Meve.Extensions;
using Slipways.General.Cursors;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.UI;
using Slipways.General.UI.LayoutExtensions;
using Slipways.General.UI.Tooltips;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkButtonPanel : MonoBehaviour, IFindableComponent
    {
        public RectTransform contents;
        public LayoutElement layoutElement;
        public ExtendedHOrVLayoutGroup layoutGroup;

        /// <summary>
        /// AddTo overwrites this with the builder's reference, whose default is the same string.
        /// </summary>
        public object ReferenceId { get; set; } = "buttonPanel";

        public void SetHeightToZero()
        {
            layoutElement.preferredHeight = 0;
            layoutGroup.padding.top = 0;
            layoutGroup.padding.bottom = 0;
        }

        /// <summary>
        /// Tweens a 0..1 progress value instead of the properties themselves, so height and both
        /// paddings move together from their values at call time to the targets. Padding is rounded
        /// because RectOffset holds ints. Example: height 0 to 120 at t = 0.25 gives 30.
        /// </summary>
        public Tween AnimateHeight(float height, int paddingTop, int paddingBottom, float duration)
        {
            var t = 0f;
            var heightNow = layoutElement.preferredHeight;
            var ptNow = layoutGroup.padding.top;
            var pbNow = layoutGroup.padding.bottom;
            // Kills any tween tagged with this panel (see SetId below), so a new call replaces an
            // animation still running rather than competing with it.
            DOTween.Kill(this);
            return DOTween.To(
                () => t,
                v => {
                    t = v;
                    layoutElement.preferredHeight = Mathf.Lerp(heightNow, height, t);
                    layoutGroup.padding.top =
                        Mathf.RoundToInt(Mathf.Lerp(ptNow, paddingTop, t));
                    layoutGroup.padding.bottom =
                        Mathf.RoundToInt(Mathf.Lerp(pbNow, paddingBottom, t));
                },
                1f,
                duration
            ).SetId(this);
        }

        /// <summary>
        /// Collapses the panel to zero height and zero top and bottom padding.
        /// </summary>
        public Tween AnimateOut(float duration)
        {
            return AnimateHeight(0, 0, 0, duration);
        }
    }

    public class BButtonPanel : IUIBlock
    {
        /// <summary>
        /// One queued entry. Its width selects the mode in AddTo: 0 is a spacer, a negative value
        /// gives auto width with padding, and a positive value is a fixed width.
        /// </summary>
        private class ButtonInfo
        {
            public int width;
            public string label;
            public Sprite icon;
            public string iconSpec;
            public string action;
            public string tooltip;
            public bool enabled;
            public PadButton gamepadShortcut;
        }

        private BlockOptions _options;
        private List<ButtonInfo> _buttons = new List<ButtonInfo>();
        /// <summary>
        /// Multiplied by 50 in AddTo, so the default 0.9 gives 45-unit-high buttons.
        /// </summary>
        private float _buttonHeight = 0.9f;
        private float _textSize = 1f;
        private TextAnchor _alignment = TextAnchor.MiddleCenter;
        private string _reference = "buttonPanel";

        /// <summary>
        /// A null argument falls back to the default BlockOptions value.
        /// </summary>
        public BButtonPanel(BlockOptions? options = null)
        {
            this._options = options.GetValueOrDefault();
        }

        public static BButtonPanel Make(params object[] options)
        {
            return new BButtonPanel(new BlockOptions(options));
        }

        public BButtonPanel Button(
            string action,
            int width,
            string label = null,
            Sprite icon = null,
            string iconSpec = null,
            string tooltip = null,
            bool enabled = true,
            PadButton gamepadShortcut = null)
        {
            // Entries with a null action are dropped silently. Callers can pass a conditional
            // action inline and get no button when it is null.
            if (action == null)
            {
                return this;
            }
            _buttons.Add(new ButtonInfo {
                width = width,
                label = label,
                icon = icon,
                iconSpec = iconSpec,
                tooltip = tooltip,
                action = action,
                enabled = enabled,
                gamepadShortcut = gamepadShortcut
            });
            return this;
        }

        /// <summary>
        /// Width 0 is what AddTo checks to emit a full-width spacer instead of a button; no action
        /// is stored.
        /// </summary>
        public BButtonPanel FullWidthSpacer()
        {
            _buttons.Add(new ButtonInfo {
                label = "",
                width = 0
            });
            return this;
        }

        public BButtonPanel Reference(string r)
        {
            _reference = r;
            return this;
        }

        public BButtonPanel ButtonHeight(float h)
        {
            _buttonHeight = h;
            return this;
        }

        public BButtonPanel TextSize(float ts)
        {
            _textSize = ts;
            return this;
        }

        public BButtonPanel Align(TextAnchor alignment)
        {
            _alignment = alignment;
            return this;
        }

        /// <summary>
        /// The yield order matters. The bottom-panel container opens first, this panel is added
        /// inside it, and the end block closes that container.
        /// </summary>
        public IEnumerable<IUIBlock> WrapForWindowBottom()
        {
            yield return new BGenericContainer("prefab", "BlkWindowBottomPanel");
            yield return this;
            yield return Block.End();
        }

        public IEnumerable<IUIBlock> WrapForWindowEdge()
        {
            // Same nesting as above, but inside a window-edge container built with the given three
            // values.
            yield return new BWindowEdgeContainer(25f, 0f, 5f);
            yield return this;
            yield return Block.End();
        }

        public void AddTo(HVBlockList list)
        {
            var panel = Block.SpawnUI<BlkButtonPanel>();
            panel.ReferenceId = _reference;
            panel.layoutGroup.childAlignment = _alignment;
            // Padding, sizes and spacing from the options are applied before the panel joins the
            // list.
            this._options.ApplyPadding(panel.layoutGroup);
            this._options.ApplySizes(panel.layoutElement);
            this._options.ApplySpacing(panel.layoutGroup);
            list.Add(this, panel);
            // Drilling in makes the buttons added below children of the panel; EscapeUp at the end
            // undoes it.
            list.DrillDown(panel);
            // Button height in layout units, derived from _buttonHeight.
            var n = _buttonHeight * 50;
            foreach (var btn in _buttons)
            {
                var button = list.ViewSystem.SpawnHeadless<BlkHVBaseButton>(null, "BlkHVPanelButton");
                // For a spacer entry, a full-width horizontal spacer is added at this position and
                // the loop moves on to the next entry.
                if (btn.width == 0)
                {
                    BHorizontalSpacer.FullWidth().AddTo(list);
                    continue;
                }
                else if (btn.width < 0)
                {
                    // Negative width passes -1 as width and the negated value as padding. Example:
                    // width -20 gives SetSize(-1, n) and padding 20.
                    button.SetSize(-1, n);
                    button.SetPadding(-btn.width, null);
                }
                else
                {
                    button.SetSize(btn.width, n);
                }
                if (btn.label != null)
                {
                    // Labels go through templating and are then wrapped in size markup scaled by
                    // _textSize.
                    string label = G.Templating.ProcessString(btn.label, null);
                    label = Meve.Utilities.RichText.WithSize(label, _textSize);
                    button.SetText("MainText", label);
                }
                if (btn.iconSpec != null)
                {
                    // The resolved sprite is written back into the entry, replacing any sprite
                    // passed directly.
                    btn.icon = G.IconResolver.Resolve(btn.iconSpec);
                }
                if (btn.icon != null)
                {
                    // The icon is 70% of the button height and keeps the sprite's aspect ratio.
                    // Example: n = 45 gives height 31.5, and a 64×32 sprite gets width 63.
                    var iconHeight = n * 0.7f;
                    var iconWidth = iconHeight * btn.icon.rect.width / btn.icon.rect.height;
                    button.SetImage("MainImage", btn.icon, new Vector2(iconWidth, iconHeight), false, null, null);
                }
                if (btn.tooltip != null)
                {
                    // The tooltip is built lazily through a delegate. The foreach variable is
                    // captured per iteration, so each button shows its own text.
                    button.SetTooltip(() => Tooltip.With(
                        btn.tooltip,
                        -1,
                        Tooltip.Direction.Up,
                        null,
                        TextStyle.TooltipLight,
                        0f
                    ));
                }
                if (btn.gamepadShortcut != null)
                {
                    button.SetPadShortcut(btn.gamepadShortcut);
                }
                // Disabled buttons still receive their action and cursor.
                button.SetEnabled(btn.enabled);
                button.SetAction(list, btn.action);
                button.SetCursor(MouseCursor.PointyHand);
                button.SkipAnimations();
                list.Add(this, button);
            }
            // Returns the list to the level it had before DrillDown, so later blocks become
            // siblings of the panel.
            list.EscapeUp();
        }
    }
}
