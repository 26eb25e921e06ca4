using System.Linq;
using DG.Tweening;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.InputMethods;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.States;
using Slipways.Main.Things.GameCameras;
using Slipways.Main.Things.Planets;
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.UI.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Things.Nodes.Views;

/// <summary>
/// Action popup pinned above a node; scales with camera zoom when settings ask for it and rebuilds
/// its list whenever the target model changes.
/// </summary>
[UsesPrefab("UI/VNodeColonizationPopup")]
public class VNodeColonizationPopup : VNodePopup
{
    public float zoomLow = 1f;
    public float zoomHigh = 2f;
    public float scaleLow = 1f;
    /// <summary>
    /// A scale below 1 at high zoom keeps the popup from growing too large on screen.
    /// </summary>
    public float scaleHigh = .6f;

    public RectTransform mainTransform;
    public CanvasGroup canvasGroup;

    private UIMNodePopup.Settings _settings;

    private HVBlockList _blockList;

    private HVPopupNodePointer _pointer;

    private float _targetScale;

    private bool _immediateDiscard;

    private PadNavGroup _padNav;
        
    public override HVBlockList BlockList => _blockList;

    private Vector2 _referencePivot = new(0.5f, 0);

    public override Transform DetermineHost()
    {
        return World.Only<UIMNodePopups>().MainView.transform;
    }

    protected override void OnMount()
    {
        _settings = Target.CurrentSettings;
            
        RefreshList();

        ApplySettings();
            
        // Must run before AnimateIn, which tweens toward _targetScale.
        UpdateZoom();
            
        var nodeView = _settings.node.NodeView;
            
        Target.StickTo(nodeView, GetStickOffset(nodeView));

        if (GameState.Current.InputMethod == InputMethod.Gamepad)
        {
            // Layout is forced so the camera scroll can measure the popup's final size in this
            // frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(mainTransform);
            World.Only<GameCamera>().ScrollToMakeUIVisible(mainTransform, nodeView.transform);
        }
            
        AnimateIn();

        _pointer = HVPopupNodePointer.Spawn(ViewSystem, new HVPopupNodePointer.Settings
        {
            node = Target.CurrentSettings.node,
            mainPopup = this
        });

        if (_settings.adaptToZoom)
        {
            World.Only<GameCamera>()
                .ListenTo<float>(GameCamera.Events.ZoomChanged, UpdateZoom, this);
        }
            
        // can happen after click interactions
        Target.ListenTo<Model>(Model.Events.AfterChanged, RefreshList, this);
        // Interactivity follows whether the map-object input layer is enabled in the global state.
        World.EventSystem.ListenTo<GameState>(EventSelector.AllThings(), GameState.Events.GlobalStateChanged, this, RecheckState);
    }

    private void RecheckState()
    {
        // Global events can still arrive while the popup is being discarded.
        if (ViewState >= ViewState.Discarded)
            return;

        canvasGroup.interactable = GameState.Current.LayerEnabled(States.Interactions.InteractionLayer.MapObjects);
    }

    private void RefreshList()
    {
        // The whole block list is rebuilt, not patched, so gamepad navigation is set up again
        // afterwards.
        _blockList?.Discard();
            
        _blockList = HVBlockList.Spawn(this,
            GetComponent<RectTransform>(),
            Target.Blocks);
            
        _blockList.ListenTo<object>(Block.Events.BlockActivated, 
            action =>
            {
                Target.Perform(action);
            }, this);
            
        LayoutRebuilder.ForceRebuildLayoutImmediate(_blockList.initialContainer);
            
        RecheckState();
        RefreshGamepadSupport();
    }

    private void ApplySettings()
    {
        if (_settings.width.HasValue)
        {
            var width = (float)_settings.width;
                
            GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            GetComponent<RectTransform>().sizeDelta = new Vector2(width, 0);
        }
    }
        
    private Vector2 GetStickOffset(INodeView view)
    {
        // Pinned popups sit closer to the node: 0.75 of its radius instead of 1.25.
        var mult = Target.CurrentSettings.pinned != null ? .75f : 1.25f;
        return Vector3.up * view.ObjectRadius * mult;
    }

    protected override Pollable OnDiscard()
    {
        // Skips the out animation and returns no wait handle.
        if (_immediateDiscard)
            return null;
                
        return Tweening.WaitFor(AnimateOut());
    }

    public override RectTransform FramingTransform
    {
        get
        {
            if (WasDestroyed)
                return null;

            if (ViewState >= ViewState.Discarded)
                return null;
                
            var shelfGroup = _blockList.FindBlock<BlkDumb>("underShelf");

            if (shelfGroup != null)
            {
                // The shelf's first child is used for framing instead of the shelf itself.
                return shelfGroup.transform.GetChild(0).GetComponent<RectTransform>(); // this child uses LayoutGroup so it aligns correctly with shelf
            }
                
            return _blockList.FindBlock<BlkWindow>("mainWindow")?.GetComponent<RectTransform>();
        }
    }

    public override void DiscardImmediately()
    {
        _immediateDiscard = true;
        Discard();
    }

    private void UpdateZoom()
    {
        if (ViewState >= ViewState.Discarded)
            return;
            
        if (!_settings.adaptToZoom)
        {
            _targetScale = 1f;
            return;
        }
            
        var zoom = World.Only<GameCamera>().EffectiveZoom;
        // Example: zoom 1.5 with bounds 1 to 2 gives t = 0.5 and scale 0.8; zooms outside the
        // bounds are clamped to the end scales.
        var t = Mathf.InverseLerp(zoomLow, zoomHigh, zoom);
        t = Mathf.Clamp01(t);
            
        var newScale =  Mathf.Lerp(scaleLow, scaleHigh, t);
        mainTransform.localScale = Vector3.one * newScale;

        _targetScale = newScale;
    }

    public void AnimateIn()
    {
        DOTween.Kill(this);
            
        var rt = (RectTransform) transform;
        transform.localScale = Vector3.zero;

        // Squashes to 0.7 by 0.2, then expands to the zoom scale, while the raised pivot settles
        // back to bottom-center.
        DOTween.Sequence()
            .Append(transform.DOScale(new Vector3(0.7f, 0.2f, 1), 0.1f))
            .Append(transform.DOScale(Vector3.one * _targetScale, 0.1f))
            .SetId(this);

        rt.pivot = _referencePivot + new Vector2(0, 0.2f);
            
        DOTween.To(()=>rt.pivot,
            v=>rt.pivot = v,
            _referencePivot, 0.3f)
            .SetEase(Ease.OutSine)
            .SetId(this);
    }

    public Tween AnimateOut()
    {
        DOTween.Kill(this);
            
        var rt = (RectTransform) transform;

        // The scale tween destroys the object; the returned pivot tween, of equal length, is what
        // discarding waits on.
        transform.DOScale(Vector3.zero, 0.15f)
            .SetEase(Ease.OutSine)
            .OnComplete(()=>Destroy(gameObject));
            
        return DOTween.To(()=>rt.pivot,
            v=>rt.pivot = v,
            new Vector2(0.5f, -1f), 0.15f);
    }

    public override void ReactivateForGamepad()
    {
        RefreshGamepadSupport(true);
    }

    private void RefreshGamepadSupport(bool evenIfPinned = false)
    {
        var pinned = _settings.pinned != null;
            
        _padNav?.Discard();
            
        // Pinned popups get no gamepad navigation unless reactivation asks for it.
        if (pinned && !evenIfPinned)
            return;
            
        _padNav = PadNavGroup.Setup(this, png =>
        {
            png.ScanItemsFrom(_blockList.Contents, "main");

            png.Button(1)
                .Hint(pinned ? "back" : "close", HintPriority.Cancel)
                .Do(() =>
                {
                    // Closing unpinned popups may already discard this navigation group, so it is
                    // checked before discarding again.
                    World.Only<UIMNodePopups>().CloseUnpinnedPopups();
                        
                    if (!_padNav.WasDiscarded)
                    {
                        _padNav?.Discard();
                    }
                }
                );
        });
    }
}
