using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.General.UI.Tooltips;
using System.Collections;
using Slipways.Main.States.Interactions;
using UnityEngine;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Slipways.General.UI.Comboboxes
{
    /// <summary>
    /// Popup list of combobox options, placed on the messages canvas layer so it draws above the
    /// owning control.
    /// </summary>
    [UsesPrefab("UI/HVComboOptions")]
    public class HVComboOptions : HeadlessView, IUIAware, IInteractionLayerMember
    {
        [Serializable]
        public class Settings
        {
            public RectTransform ParentTransform { get; set; }
            public Tooltip.Direction PopDirection { get; set; } = Tooltip.Direction.Down;
            public float ExtendBy { get; set; }
            public Vector2 Offset { get; set; } = Vector2.zero;
            public string OptionPrefab { get; set; } = "BlkHVComboOption";
            /// <summary>
            /// With more visible options than MaxItems the list is wrapped in a scroller of
            /// ScrollerHeight.
            /// </summary>
            public int MaxItems { get; set; } = 5;
            public float ScrollerHeight { get; set; } = 150;
        }
        public RectTransform mainTransform;
        public RectTransform container;

        private IComboboxData _data;
        private HVBlockList _list;
        private Settings _settings;

        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Messages);
        }

        public static HVComboOptions Spawn(ViewSystem views, IComboboxData data, Settings settings)
        {
            var blk = views.SpawnHeadless<HVComboOptions>();
            blk.Setup(data, settings);
            return blk;
        }

        public static HVComboOptions Spawn(BlkHVCombobox owner, Settings settings)
        {
            // An explicit ParentTransform wins; otherwise the popup lines up with the owning
            // combobox.
            settings.ParentTransform = settings.ParentTransform ?? owner.GetComponent<RectTransform>();
            return Spawn(owner.ViewSystem, owner.Data, settings);
        }

        public void Setup(IComboboxData data, Settings settings)
        {
            _settings = settings;
            _data = data;
            // The modal blocker sits under the popup, so a click outside, another click or Escape
            // closes it and hover on the controls behind is blocked.
            var blocker = HVModalBlocker.Spawn(ViewSystem, mainTransform.parent as RectTransform, new HVModalBlocker.Settings
            {
                interactionLayer = InteractionLayer.AlwaysAvailable,
                moveUnder = mainTransform,
                whenDismissed = Dismiss,
                blockHover = true,
                dismissalEvents = HVModalBlocker.EventTypes.LeftClick
                                  | HVModalBlocker.EventTypes.OtherClicks
                                  | HVModalBlocker.EventTypes.Escape,
                owner = this
            });

            var mainCanvas = Services.Get<CanvasService>().MainCanvas.GetComponent<RectTransform>();
            var parentRt = settings.ParentTransform;
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in that order.
            Vector3[] corners = new Vector3[4];
            parentRt.GetWorldCorners(corners);
            if (_settings.PopDirection == Tooltip.Direction.Down)
            {
                // Down: the popup is anchored at the owner's bottom edge with a top-left pivot and
                // takes the owner's width; the height is the negative vertical difference, so in
                // practice the layout sizes it.
                Vector2 tl = mainCanvas.InverseTransformPoint(corners[0]);
                Vector2 br = mainCanvas.InverseTransformPoint(corners[3]);
                mainTransform.anchoredPosition = tl;
                mainTransform.pivot = Vector2.up;
                mainTransform.sizeDelta = br - tl;
            }
            else if (_settings.PopDirection == Tooltip.Direction.Right)
            {
                // Right: anchored at the owner's top-left, sized by the difference to the
                // top-right corner, with a bottom-left pivot.
                Vector2 tr = mainCanvas.InverseTransformPoint(corners[1]);
                Vector2 bl = mainCanvas.InverseTransformPoint(corners[2]);
                mainTransform.anchoredPosition = tr;
                mainTransform.pivot = Vector2.zero;
                mainTransform.sizeDelta = bl - tr;
            }
            // ExtendBy widens both sides equally; for example an owner 200 wide with ExtendBy 15
            // is shifted 15 left and made 230 wide, and then Offset is added.
            mainTransform.anchoredPosition += Vector2.left * _settings.ExtendBy + _settings.Offset;
            mainTransform.sizeDelta += Vector2.right * _settings.ExtendBy * 2;

            _list = HVBlockList.Spawn(this, container, GenerateBlocks());
            _list.ListenToActivations(React, this);
            // Hover is refreshed one frame later, once the new options have been laid out under
            // the pointer.
            StartCoroutine(CoUpdateHover());
            SetupGamepad();
        }

        private IEnumerator CoUpdateHover()
        {
            yield return null;
            World.Only<UISystem>().ForceHoverRefresh();
        }

        private IEnumerable<IUIBlock> GenerateBlocks()
        {
            // Only visible options are listed and counted against MaxItems; for example 6 visible
            // options with MaxItems 5 get a scroller.
            var visibleOptions = _data.Options.Where(_data.IsOptionVisible).ToList();
            bool scrollerNeeded = visibleOptions.Count > _settings.MaxItems;
            if (scrollerNeeded)
            {
                yield return new BScroller(_settings.ScrollerHeight, "reference", "optionScroller");
            }
            foreach (object option in visibleOptions)
            {
                yield return new BComboOption(_data, option,
                    "prefab", _settings.OptionPrefab);
            }
            if (scrollerNeeded)
            {
                // Closes the scroller block so the options are nested inside it.
                yield return Block.End();
            }
        }


        private void SetupGamepad()
        {
            PadNavGroup.Setup(this, (png) =>
            {
                // The scroller is optional here, so gamepad navigation scans either the scroller's
                // content or the plain list.
                var scroller = _list.FindBlock<BlkScroller>("optionScroller", true);
                if (scroller != null)
                {
                    png.MoveInsideScroller(scroller, "main");
                    png.ScanItemsFrom(scroller.content, "main", false);
                }
                else
                {
                    png.ScanItemsFrom(_list.Contents, "main", false);
                }
                png.Button(PadBtn.Cancel).Hint("close", HintPriority.Cancel).Do(() =>
                {
                    Dismiss();
                });
            });
        }

        /// <summary>
        /// The popup itself consumes nothing; dismissal and blocking are handled by the modal
        /// blocker.
        /// </summary>
        public UIResult Handle(UIEvent evt)
        {
            return UIResult.Ignored;
        }

        public InteractionLayer InteractionLayer => InteractionLayer.AlwaysAvailable;


        /// <summary>
        /// Option buttons fire their option as the action, so the activation is the value to
        /// select.
        /// </summary>
        private void React(object action)
        {
            _data.Select(action);
            Dismiss();
        }

        /// <summary>
        /// Matches the blocker's callback signature; returning true tells the blocker the dismissal
        /// was accepted.
        /// </summary>
        private bool Dismiss(HVModalBlocker.EventTypes arg = HVModalBlocker.EventTypes.None)
        {
            Discard();
            return true;
        }
    }
}
