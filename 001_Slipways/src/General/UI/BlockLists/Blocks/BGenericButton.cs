/*
 * Builds a configurable button from its properties. AddTo spawns a BlkHVBaseButton from Prefab
 * through the view system. It applies image with optional sizing and offset, text, fixed and
 * flexible size, enabled state, action, click callback, tooltip and cursor, skips animations and
 * adds the button to the list.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Meve.Extensions;
using Slipways.General.Cursors;
using Slipways.General.UI;
using Slipways.General.UI.Tooltips;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BGenericButton : IUIBlock
    {
        public Sprite Image { get; set; }
        public string Text { get; set; }
        public string Prefab { get; set; } = "BlkHVRoundSmallButton";
        public Vector2? Size { get; set; }
        public float? FlexibleHeight { get; set; }
        public float? FlexibleWidth { get; set; }
        public bool Enabled { get; set; } = true;

        public object Action { get; set; }
        public string Icon { get; set; }
        public Func<Tooltip> Tooltip { get; set; }
        public Vector2? MaxIconSize { get; set; }
        public Vector2? IconSize { get; set; }
        public Vector2? IconOffset { get; set; }

        public Action<HVBlockList> Callback { get; set; }

        public object Reference { get; set; }

        public void AddTo(HVBlockList list)
        {
            var button = list.ViewSystem.SpawnHeadless<BlkHVBaseButton>(null, Prefab);
            // A non-null Icon is resolved through the list's IconResolver service and replaces
            // Image.
            if (Icon != null)
            {
                Image = list.Services.Get<IconResolver>().Resolve(Icon);
            }
            // Sizing precedence: IconSize gives an exact size, otherwise MaxIconSize goes in as
            // the trailing arguments, otherwise neither. SetImage is called even when Image is
            // null.
            if (IconSize != null)
            {
                var iconSize = IconSize.GetValueOrDefault();
                button.SetImage("MainImage", Image, iconSize, false, null, null);
            }
            else if (MaxIconSize != null)
            {
                var iconSize = MaxIconSize.GetValueOrDefault();
                button.SetImage("MainImage", Image, null, true, iconSize.x, iconSize.y);
            }
            else
            {
                button.SetImage("MainImage", Image, null, true, null, null);
            }
            if (IconOffset != null)
            {
                Vector2 iconOffset = IconOffset.GetValueOrDefault();
                // The offset is added to the prefab's anchored position. Example: (0, 5) raises
                // the image 5 units from where the prefab places it.
                button.SetImageProps(
                    "MainImage", img => img.GetComponent<RectTransform>().anchoredPosition += iconOffset
                );
            }
            if (Text != null)
            {
                button.SetText("MainText", Text);
            }
            // Missing Size components are passed as null.
            button.SetSize(Size?.x, Size?.y);
            button.SetFlexibleSize(FlexibleWidth, FlexibleHeight);
            button.SetEnabled(Enabled);
            // Action and Callback are independent: both may be set and both are registered.
            if (Action != null)
            {
                button.SetAction(list, Action);
            }

            if (Callback != null)
            {
                button.OnClick(() => { Callback(list); });
            }

            if (Tooltip != null)
            {
                button.SetTooltip(Tooltip);
            }

            button.SetCursor(MouseCursor.PointyHand);
            button.SkipAnimations();
            list.Add(this, button);
        }
    }
}
