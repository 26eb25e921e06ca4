/*
 * Shows a UIMModOptions model on the dialogs canvas layer as a single combobox block. The block is
 * titled with the model's title and driven by the model's ComboData. Mounting applies the model's
 * positioning, spawns the block list and scales the panel in from zero. AnimateClosing fades it
 * out and shrinks it back.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using UnityEngine;
using DG.Tweening;
using Meve.Utilities;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Views;
using Slipways.General.UI;
using Slipways.General.UI.Paged;
using UnityEngine.UI;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.BlockLists;
using System.Collections.Generic;

namespace Slipways.Toplevel.Preps.Views.Cards
{
    [UsesPrefab("Preparation/VModOptions")]
    public class VModOptions : View<UIMModOptions>, IPageView, ISupportsPadNavigation
    {
        public RectTransform mainTransform;
        public RectTransform blockHost;
        public CanvasGroup canvasGroup;
        private HVBlockList _list;

        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
        }

        protected override void OnMount()
        {
            // This runs without a null check, so it depends on Positioning keeping its non-null
            // default.
            Target.Positioning.ApplyTo(mainTransform);
            
            _list = HVBlockList.Spawn(this, blockHost, GenerateBlocks());
            
            AnimateIn();
        }

        private IEnumerable<IUIBlock> GenerateBlocks()
        {
            // The whole view is one combobox. Selecting an entry goes through ComboData to
            // UIMModOptions.WhenSelected.
            yield return new BCombobox(Target.CreateComboboxModel(),
                "prefab", "Preparation/Blocks/BlkHVMenuCardCombobox",
                "title", Target.Title.ToUpperInvariant());
        }

        public void SetupGamepadControls(PadNavGroup png, IManagesPadNavigation mpn)
        {
            png.ScanItemsFrom(_list, "main");
        }
        
        /////////////////////////////////////////////////////////
        ///// VISUAL EFFECTS ////////////////////////////////////
        /////////////////////////////////////////////////////////
        
        private void AnimateIn()
        {
            // The panel grows from zero to full size over 0.3 s. The fade-in starts 0.15 s later,
            // so content appears once the panel is half grown.
            mainTransform.localScale = Vector3.zero;
            mainTransform.DoScale(1, 0.3f);
            canvasGroup.DoAlpha(1, 0.25f, 0).SetDelay(0.15f);
        }

        public float AnimateClosing(PagingDirection direction)
        {
            canvasGroup.DoAlpha(0, 0.3f);
            // The fade runs at once while the shrink waits 0.15 s. The method still returns 0 as
            // the closing time.
            mainTransform.DoScale(0, 0.3f).SetDelay(0.15f);
            return 0;
        }
    }
}
