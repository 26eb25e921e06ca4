/*
 * Shows a large arrow button that moves the ranked selector one week back or forward. The
 * direction comes from Settings.Delta. The button is enabled only while the selector allows that
 * move, and it updates on every selector change. The view fades in on setup and fades out when its
 * page closes.
 */
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Paged;
using Slipways.Main.Scripts;
using UnityEngine;

namespace Slipways.Toplevel.Ranked.Views
{
    [UsesPrefab("Ranked/HVRankedLeftRightButton")]
    public class HVRankedLeftRightButton : HeadlessView, IPageView
    {
        public class Settings
        {
            public UIPositioning Positioning { get; set; }
            public int Delta { get; set; }
            public string Icon { get; set; }
            
            /// <summary>
            /// Settings are filled from a script dictionary, and keys without a matching field are
            /// ignored. The "positioning" entry must itself be a dictionary, which is converted to
            /// UIPositioning.
            /// </summary>
            public static Settings From(IDictionary<object, object> dict) => 
                ScriptHelpers.FillFieldsFromPythonDict(new Settings(), dict,
                    ignoreMissingFields: true, conversions: new Dictionary<string, System.Func<object, object>>
                    {
                        {"positioning", o => UIPositioning.From((IDictionary<object, object>) o)}
                    });
        }
        
        public RectTransform mainTransform;
        public RectTransform container;
        public CanvasGroup canvasGroup;
        
        private Settings _settings;
        private HVBlockList _list;

        public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);

        public static HVRankedLeftRightButton Spawn(ViewSystem views, Settings settings)
        {
            var me = views.SpawnHeadless<HVRankedLeftRightButton>();
            me.Setup(settings);
            return me;
        }
        
        /// <summary>
        /// The block list has to exist before UpdateButton runs, because UpdateButton looks up the
        /// "switch" button inside it.
        /// </summary>
        private void Setup(Settings settings)
        {
            _settings = settings;
            _settings.Positioning.ApplyTo(mainTransform);
            _list = HVBlockList.Spawn(this, container, GenerateBlocks());
            _list.ListenToActivations(React, this);
            World.Only<UIMRankedSelector>().ListenTo(Model.Events.AfterChanged, UpdateButton, this);
            UpdateButton();
            AnimateIn();
        }
        
        private IEnumerable<IUIBlock> GenerateBlocks()
        {
            yield return new BGenericButton()
            {
                Prefab = "BlkHVBigArrowButton",
                Icon = _settings.Icon,
                IconSize = new Vector2(49, 80),
                Action = "switch"
            };
        }
        
        private void UpdateButton()
        {
            var selector = World.Only<UIMRankedSelector>();
            // Only a Delta of exactly -1 or 1 can enable the button. Any other value leaves it
            // disabled.
            var enabled = (_settings.Delta == -1 && selector.CanGoToPrevious()) || (_settings.Delta == 1 && selector.CanGoToNext());
            // The lookup passes false as its second argument, and the result is used right away,
            // so the "switch" block from GenerateBlocks has to be present.
            var block = _list.FindBlock<BlkHVBaseButton>("switch", false);
            block.SetEnabled(enabled);
        }
        
        private void React(object action)
        {
            if (action is string act && act == "switch")
            {
                var selector = World.Only<UIMRankedSelector>();
                // A Delta of 1 goes forward, and every other value goes back.
                if (_settings.Delta == 1) selector.GoToNext();
                else selector.GoToPrevious();
            }
        }

        private void AnimateOut()
        {
            canvasGroup.DoAlpha(0, 0.15f);
        }
        
        private void AnimateIn()
        {
            // Alpha is reset to 0 first, so the 0.2 s fade always starts from invisible.
            canvasGroup.alpha = 0;
            canvasGroup.DoAlpha(1, 0.2f);
        }

        public float AnimateClosing(PagingDirection direction)
        {
            // The 0.15 s fade-out starts, but 0 is returned as the closing time.
            AnimateOut();
            return 0;
        }
    }
}
