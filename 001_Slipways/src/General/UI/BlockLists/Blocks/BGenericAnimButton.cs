/*
 * Builds an animated button from its properties. AddTo spawns a BlkHVAnimButton from Prefab
 * through the view system. It applies image, text, size, enabled state, action, click callback,
 * tooltip and cursor, then adds the button to the list.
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
    public class BGenericAnimButton : IUIBlock
    {
        public Sprite Image { get; set; }
        public string Text { get; set; }
        public string Prefab { get; set; } = "BlkHVAccordionMainButton";
        public Vector2? Size { get; set; }
        public bool Enabled { get; set; } = true;

        public object Action { get; set; }
        public string Icon { get; set; }
        public Func<Tooltip> Tooltip { get; set; }
        public Vector2? IconSize { get; set; }

        public Action<HVBlockList> Callback { get; set; }

        public void AddTo(HVBlockList list)
        {
            var button = list.ViewSystem.SpawnHeadless<BlkHVAnimButton>(null, Prefab);
            if (Icon != null)
            {
                // A non-null Icon is resolved through the list's IconResolver service and replaces
                // Image.
                Image = list.Services.Get<IconResolver>().Resolve(Icon);
            }
            // SetImage is called only when there is a sprite. IconSize, when set, goes in as the
            // two trailing size arguments.
            if (Image != null)
            {
                if (IconSize != null)
                {
                    var iconSize = IconSize.GetValueOrDefault();
                    button.SetImage("MainImage", Image, null, true, iconSize.x, iconSize.y);
                }
                else
                {
                    button.SetImage("MainImage", Image, null, true, null, null);
                }
            }
            // Text is set even when null.
            button.SetText("MainText", Text);
            button.SetSize(Size?.x, Size?.y);
            button.SetEnabled(Enabled);
            // Action and Callback are independent: both may be set and both are registered.
            if (Action != null)
            {
                button.SetAction(list, Action);
            }

            if (Callback != null)
            {
                // The callback receives the list the button was added to.
                button.OnClick(() => { Callback(list); });
            }

            if (Tooltip != null)
            {
                button.SetTooltip(Tooltip);
            }

            button.SetCursor(MouseCursor.PointyHand);
            list.Add(this, button);
        }
    }
}
