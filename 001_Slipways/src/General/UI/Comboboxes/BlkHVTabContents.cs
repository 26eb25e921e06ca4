/*
 * Panel that rebuilds an inner block list whenever the tab data's selected option changes, fading
 * it in each time. Refresh listeners receive the new inner list. While BubbleUpActions is true,
 * actions from the inner list are triggered again on the outer list.
 */
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Meve.Worlds.Views;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Meve.Utilities;
using System;
using Slipways.General.Animations;

namespace Slipways.General.UI.Comboboxes
{
    public class BlkHVTabContents : HeadlessView, IFindableComponent
    {
        public RectTransform contentsHost;
        public CanvasGroup canvasGroup;
        public LayoutElement layout;
        public object ReferenceId { get; set; } = "tabContents";
        public bool BubbleUpActions { get; set; } = true;

        private ITabData _state;
        private Latch<object> _visibleTab;
        private HVBlockList _outerBlockList;
        private HVBlockList _innerBlockList;
        public HVBlockList InnerList { get => _innerBlockList; }

        private event Action<HVBlockList> _whenRefreshed;

        public void Setup(ITabData state, HVBlockList outerList)
        {
            _outerBlockList = outerList;
            _state = state;
            _state.ListenToChanges(() =>
            {
                RefreshTabContents();
            });
            RefreshTabContents();
        }

        public void OnRefresh(Action<HVBlockList> listener)
        {
            _whenRefreshed += listener;
        }

        public void RefreshTabContents(bool force = false)
        {
            object tab = _state.SelectedOption;
            // The rebuild is skipped when the selected tab is unchanged. Passing force rebuilds
            // anyway.
            if (_visibleTab.WasAlready(tab) && !force)
            {
                return;
            }

            // This is null on the first refresh, when no inner list exists yet.
            _innerBlockList?.Discard();
            _innerBlockList = HVBlockList.Spawn(this, contentsHost, _state.TabContentsFor(tab));
            // Listeners run before activations are wired and before the fade starts.
            _whenRefreshed?.Invoke(_innerBlockList);
            if (BubbleUpActions)
            {
                _innerBlockList.ListenToActivations((action) => _outerBlockList.TriggerAction(action), this);
            }
            AnimateIn();
        }

        private void AnimateIn()
        {
            canvasGroup.alpha = 0;
            // Alpha is reset to 0 first, so every rebuild fades in from invisible.
            canvasGroup.DoAlpha(1, 0.3f).SetEase(Ease.OutSine);
        }
    }
}
