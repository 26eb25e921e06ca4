/*
 * Headless popup that shows a row of icon buttons next to a source rectangle on the HUD canvas
 * layer. Spawn creates the view, and Setup then positions it and builds the buttons as block-list
 * entries. Setup also puts a modal blocker under the popup that discards it on a click elsewhere,
 * and wires up gamepad navigation. Pressing a button discards the popup before running that
 * button's callback, and the gamepad Cancel button discards it too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Canvases;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.General.UI.Tooltips;
using Slipways.Main.States.Interactions;
using UnityEngine;
using UnityEngine.UI;

using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Inputs;


namespace Slipways.Main.Shelves.Views {
    [Meve.Worlds.Attributes.UsesPrefab("UI/HVShelfPopup")]
    public class HVShelfPopup : Meve.Worlds.Views.HeadlessView {
        public class Settings {
            public RectTransform Source { get; set; }
            public UIPositioning Positioning { get; set; }
            /// <summary>
            /// The fraction of the source rectangle to attach to; the default (0.5, 0.5) is its
            /// center.
            /// </summary>
            public Vector2 SourceAnchor { get; set; } = Vector2.one * 0.5f;
            public List<PopupButton> Buttons { get; set; } = new List<PopupButton>();
        }

        public class PopupButton {
            public string Icon { get; set; }
            public string Tooltip { get; set; }
            public Action Callback { get; set; }
            /// <summary>
            /// Used as both width and height of the icon.
            /// </summary>
            public float IconSize { get; set; } = 50;
        }

        public CanvasGroup canvasGroup;
        public RectTransform mainTransform;
        public RectTransform movableTransform;
        public RectTransform contentHost;

        HVBlockList _list;

        Settings _settings;

        
        
        public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.HUD);
        
        

        public static HVShelfPopup Spawn(ViewSystem views, Settings settings) {
            // The view system is given no settings, so Setup must run right after spawning and
            // before the popup is used.
            var popup = views.SpawnHeadless<HVShelfPopup>(null);
            popup.Setup(settings);
            return popup;
        }

        
        void Setup(Settings settings) {
            this._settings = settings;
            
            // A null or destroyed Source skips the anchoring, and when Source is set, Positioning
            // must be set too.
            if (_settings.Source) {
                // if the source is provided -> use its bounds

                var corners = new Vector3[4];
                var canvasTransform = Services.Get<CanvasService>().CanvasFor(_settings.Source).GetComponent<RectTransform>();
                
                // Unity returns world corners as bottom-left, top-left, top-right, bottom-right,
                // so corners[0] and corners[2] span the rectangle.
                _settings.Source.GetWorldCorners(corners);
                corners = corners.Select(c => canvasTransform.InverseTransformPoint(c)).ToArray();

                // Interpolates across the rectangle in canvas space: with corners (0,0) and
                // (100,40) and an anchor of (0.5,0.5), the point is (50,20), which is added to the
                // offset.
                var posInCanvas = (Vector2)(corners[0] + Vector3.Scale(corners[2] - corners[0], _settings.SourceAnchor));
                settings.Positioning.Offset += posInCanvas;

                // The computed offset is applied against a centered anchor, whatever anchor the
                // caller had set.
                settings.Positioning.Anchor = new Vector2(0.5f, 0.5f);
            }
            
            // position wherever you want it
            settings.Positioning?.ApplyTo(mainTransform);
            
            // build the UI
            _list = HVBlockList.Spawn(this, contentHost, GenerateBlocks());
            // UI modals block input from other parts of the UI, this is a headless view
            // so we have to tell it where to block input
            HVModalBlocker.Spawn(ViewSystem, (mainTransform.parent as RectTransform),
                                 new HVModalBlocker.Settings { 
                                     moveUnder = mainTransform, 
                                     blockHover = true,
                                     // this set so a click-away-to-dismiss works since we are a headless view
                                     owner = this,
                                     whenDismissed = _ => { Discard(); return true; }
                                 });
            
            // we might've spawned under the mouse
            World.Only<UISystem>().ForceHoverRefresh();

            SetupGamepad();
        }


        /// <summary>
        /// Each closure captures its own button b; Discard runs before the callback, so the
        /// callback sees the popup already dismissed.
        /// </summary>
        IEnumerable<IUIBlock> GenerateBlocks() {
            foreach (var b in _settings.Buttons) {
                yield return new BGenericAnimButton {
                    Prefab = "BlkHVShelfPopupButton",
                    Callback = _ => {
                        Discard();
                        b.Callback();
                    },
                    Size = new Vector2(52, 45),
                    Icon = b.Icon,
                    IconSize = new Vector2(b.IconSize, b.IconSize),
                    Tooltip = () => b.Tooltip == null ? Tooltip.Empty : Tooltip.With(b.Tooltip, -1f, Tooltip.Direction.LeftWithTopsAligned, null, TextStyle.TooltipLight, 0f),
                };
            }
        }

        
        void SetupGamepad() {
            PadNavGroup.Setup(this, pa => {
                pa.ScanItemsFrom(_list);
                // Default focus goes to the last button, so Buttons must not be empty or Last
                // throws.
                pa.SetDefault(pa.Children.Last());

                pa.Button(PadBtn.Cancel).Do(() => Discard());
            });
        }
    }
}
