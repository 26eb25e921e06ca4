using DG.Tweening;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Services;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.LayoutExtensions;
using Slipways.Main.Empires;
using Slipways.Main.States;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.Tooltips;

/// <summary>
/// Floating tooltip window that follows its source, stays on screen and hides while the game state
/// forbids it.
/// </summary>
[UsesPrefab("UI/HVTooltip")]
public class HVTooltip : HeadlessView
{
  public RectTransform tooltipContainer;
  private StateStack _stateStack;
  private float _delayRemaining;
  private HVBlockList _blocks;
  private Tooltip _tooltip;
  private CanvasService _canvasSrv;
  private bool _anchoredTo2DObject;
  private Vector2? _lastAnchor;
  private bool _movedSinceLastFrame;
  private Settings _settings;
  private Rect? _lastRelativeToRect;

  public Settings CurrentSettings => _settings;

  public static HVTooltip Spawn(ViewSystem views, Settings settings)
  {
    // A preset tooltip is used as is; otherwise contents are generated from the source, and a
    // throwing generator yields an empty tooltip instead of an exception.
    Tooltip tooltip = settings.Tooltip ?? Tooltip.Empty;

    if (settings.Tooltip == null)
    {
      try
      {
        tooltip = FetchTooltipContents(settings);
      }
      catch (Exception ex)
      {
        tooltip = Tooltip.Empty;
        Debug.LogWarning($"Exception while generating tooltip: {ex.Message}\n{ex.StackTrace}");
      }
    }

    // Empty tooltips spawn nothing, so callers must handle a null result.
    if (tooltip.IsEmpty)
      return null;

    var layer = settings.Layer ?? CanvasLayer.HUD;
    var parent = views.Services.Get<CanvasService>().Layer(layer);
    var hv = views.SpawnHeadless<HVTooltip>(parent, settings.Prefab);
    // Placing it first among siblings draws it beneath other elements of the layer, unless the
    // tooltip asks to stay on top.
    if (settings.MoveToBottom && !tooltip.stayOnTop)
      hv.transform.SetSiblingIndex(0);
    hv.Setup(settings, tooltip);
    // Only generated tooltips can be regenerated, so only they listen for content changes.
    if (settings.Tooltip == null)
      ((IEventSource)settings.Source).ListenTo<IView>(Tooltip.Events.TooltipChanged, () => hv.ReactToChange(), hv);
    return hv;
  }

  private static Tooltip FetchTooltipContents(Settings settings)
  {
    ITooltipped contents = settings.Source;
    // With a gamepad, the pad logic gets the chance to supply the tooltip in place of the source.
    if (GameState.Current.InputMethod == InputMethods.InputMethod.Gamepad)
    {
      if (contents is ISupportsPad sip)
        contents = sip.PadLogic ?? settings.Source;
    }

    return contents.GenerateTooltip();
  }

  /// <summary>
  /// When update is true, the remaining delay is kept so a refresh does not hide an already visible
  /// tooltip.
  /// </summary>
  public void Setup(Settings settings, Tooltip tooltip, bool update = false)
  {
    _settings = settings;
    tooltip.source = tooltip.source ?? _settings.Source;
    _tooltip = tooltip;
    _stateStack = World.Only<StateStack>();
    _canvasSrv = Services.Get<CanvasService>();
    if (!_settings.IgnoreSuppression)
      World.EventSystem.ListenTo<Meve.Worlds.Models.Model>(EventSelector.AllThings(), GameState.Events.TooltipsDismissed, this, () => Discard());

    // A negative width means the window sizes to its content, capped by maxWidth when one is
    // given.
    if (tooltip.width >= 0f)
      tooltipContainer.sizeDelta = new Vector2(tooltip.width, 0);
    else
    {
      var fit = tooltipContainer.GetComponent<ContentFit>();
      fit.horizontalFit = ContentFit.FitMode.PreferredSize;
      if (tooltip.maxWidth is float maxWidth)
        fit.maxWidth = maxWidth;
    }

    var window = Block.Window(tooltip.header, tooltip.look ?? BWindow.TooltipDark);
    if (tooltip.padding.HasValue)
      window.Padding(tooltip.padding.Value);

    // A refresh replaces the previous block list rather than stacking a second one.
    _blocks?.Discard();
    _blocks = HVBlockList.Spawn(this, tooltipContainer, tooltip.contents.Prepend(window));
    // Turns off raycasts so the tooltip cannot capture the pointer away from its own source.
    _blocks.GetComponentsInChildren<Image>().ForEach(img => img.raycastTarget = false);

    // Levante el diseño.
    LayoutRebuilder.ForceRebuildLayoutImmediate(tooltipContainer);

    tooltip.cleanUpFn?.Invoke(_blocks);

    // Calcule el transform con relación a lo cual está anclado.
    Component anchorTarget = tooltip.relativeTo ?? (Component)tooltip.source;
    var canvasService = Services.Get<CanvasService>();
    // 2D anchors are placed by hand each frame; 3D anchors are stuck to the object by the canvas
    // service.
    if (anchorTarget.GetComponent<RectTransform>() != null)
    {
      // Object es un RectTransform — está en de 2D.
      _anchoredTo2DObject = true;
      Update2DPositioning();
    }
    else
    {
      tooltipContainer.pivot = PivotFor3DObjects(tooltip.direction);
      canvasService.StickTogether(tooltipContainer, anchorTarget.transform, tooltip.offset);
    }


    if (!update)
      _delayRemaining = tooltip.delay;
    UpdateSuppression();
  }

  private void Update2DPositioning()
  {
    if (!_anchoredTo2DObject)
      return;
    Component anchorTarget = _tooltip.relativeTo ?? (Component)_tooltip.source;
    if (anchorTarget == null)
      return;
    RectTransform rt = anchorTarget.GetComponent<RectTransform>();
    var canvasTransform = _canvasSrv.CanvasFor(rt).GetComponent<RectTransform>();
    rt.GetWorldCorners(_rtCorners);
    var (anchoredPosition, tooltipDirection) = AnchorAndPivotFor(canvasTransform, _rtCorners, _tooltip.direction);
    anchoredPosition += _tooltip.offset;
    tooltipContainer.anchoredPosition = anchoredPosition;
    tooltipContainer.pivot = tooltipDirection;

    // Pushes the tooltip up until its bottom edge is no lower than the limiting rect's bottom.
    if (_tooltip.limitBottom)
    {
      tooltipContainer.GetWorldCorners(_ourCorners);
      _tooltip.limitBottom.GetWorldCorners(_theirCorners);
      var ourY = canvasTransform.InverseTransformPoint(_ourCorners[0]).y;
      var theirY = canvasTransform.InverseTransformPoint(_theirCorners[0]).y;
      if (ourY < theirY)
        tooltipContainer.anchoredPosition += Vector2.up * (theirY - ourY);
    }

    tooltipContainer.GetWorldCorners(_ourCorners);
    _ourCorners = _ourCorners.Select(pt => canvasTransform.InverseTransformPoint(pt)).ToArray();
    // Keeps a 5-pixel margin from every screen edge; left and bottom are applied first, so on a
    // tooltip larger than the screen the top and right win.
    Vector2 limitMin = canvasTransform.InverseTransformPoint(new Vector3(5, 5, 0));
    Vector2 limitMax = canvasTransform.InverseTransformPoint(new Vector3(Screen.width - 5, Screen.height - 5, 0));
    if (_ourCorners[0].x < limitMin.x)
      tooltipContainer.anchoredPosition += Vector2.right * (limitMin.x - _ourCorners[0].x);
    if (_ourCorners[0].y < limitMin.y)
      tooltipContainer.anchoredPosition += Vector2.up * (limitMin.y - _ourCorners[0].y);
    if (_ourCorners[2].x > limitMax.x)
      tooltipContainer.anchoredPosition += Vector2.right * (limitMax.x - _ourCorners[2].x);
    if (_ourCorners[2].y > limitMax.y)
      tooltipContainer.anchoredPosition += Vector2.up * (limitMax.y - _ourCorners[2].y);

    // Left true when clamping changed the position, which hides the tooltip until it settles.
    _movedSinceLastFrame = tooltipContainer.anchoredPosition != _lastAnchor;
    _lastAnchor = tooltipContainer.anchoredPosition;
  }

  private Vector2 PivotFor3DObjects(Tooltip.Direction dir)
  {
    return dir switch
    {
      Tooltip.Direction.Up => new Vector2(0.5f, 0f),
      Tooltip.Direction.Down => new Vector2(0.5f, 1f),
      Tooltip.Direction.RightWithTopsAligned => new Vector2(0f, 1f),
      Tooltip.Direction.LeftWithTopsAligned => new Vector2(1f, 1f),
      _ => throw new ArgumentOutOfRangeException(nameof(dir), dir, null),
    };
  }

  private (Vector2 anchor, Vector2 pivot) AnchorAndPivotFor(RectTransform canvas, Vector3[] corners, Tooltip.Direction dir)
  {
    // Corners follow Unity's order: 0 bottom-left, 1 top-left, 2 top-right, 3 bottom-right.
    if (dir is Tooltip.Direction.Up)
    {
      // Esta parte superior.
      var lowerRight = canvas.InverseTransformPoint(corners[1]);
      var lowerLeft = canvas.InverseTransformPoint(corners[2]);
      return ((lowerRight + lowerLeft) * 0.5f, new Vector2(0.5f, 0));
    }
    else if (dir is Tooltip.Direction.Down)
    {
      // Esta parte inferior.
      var upperRight = canvas.InverseTransformPoint(corners[0]);
      var upperLeft = canvas.InverseTransformPoint(corners[3]);
      return ((upperRight + upperLeft) * 0.5f, new Vector2(0.5f, 1));
    }
    else if (dir is Tooltip.Direction.RightWithTopsAligned)
    {
      // Esta parte derecha.
      return (canvas.InverseTransformPoint(corners[2]), new Vector2(0f, 1f));
    }
    else if (dir is Tooltip.Direction.LeftWithTopsAligned)
    {
      // Esta parte izquierda.
      return (canvas.InverseTransformPoint(corners[1]), new Vector2(1f, 1f));
    }
    else if (dir is Tooltip.Direction.UpWithRightsAligned)
    {
      // Arriba derecha.
      return (canvas.InverseTransformPoint(corners[2]), new Vector2(1f, 0f));
    }
    else
      throw new ArgumentException("Unsupported tooltip direction.", nameof(dir));
  }

  /// <summary>
  /// Flags movement when the anchor's world rect differs from the previous frame; the first frame
  /// only records it.
  /// </summary>
  private void DetectMovement()
  {
    if (!_anchoredTo2DObject)
      return;

    Component anchorTarget = _tooltip.relativeTo ?? (Component)_tooltip.source;
    if (anchorTarget == null)
      return;

    RectTransform rt = anchorTarget.GetComponent<RectTransform>();
    rt.GetWorldCorners(_dmCorners);
    Rect minMaxRect = new Rect(_dmCorners[0], _dmCorners[2] - _dmCorners[0]);

    if (_lastRelativeToRect != null && _lastRelativeToRect != minMaxRect)
      _movedSinceLastFrame = true;
    _lastRelativeToRect = minMaxRect;
  }

  private void ReactToChange()
  {
    // Si la fuente se destruye, simplemente no reaccione. Alcanzaremos esto en la próxima actualización.
    if (_settings.Source == null)
      return;
    var contents = FetchTooltipContents(_settings);
    Setup(_settings, contents, true);
  }

  private void Update()
  {
    DetectMovement();
    if (_movedSinceLastFrame)
      Update2DPositioning();

    UpdateSuppression();
  }

  private void UpdateSuppression()
  {
    // The delay keeps counting down every frame, including refreshes and hidden periods.
    _delayRemaining -= Time.deltaTime;

    ITooltipped source = _tooltip.source;
    var sourceComponent = source as Component;
    GameObject sourceObj = sourceComponent != null ? sourceComponent.gameObject : null;
    // Sources that are not Unity components are never suppressed by game state.
    bool suppressed = sourceObj != null && !_settings.IgnoreSuppression && !_stateStack.State.TooltipAllowed(sourceObj);

    var movedWhenNotAllowed = _movedSinceLastFrame;
    // A destroyed component source hides the tooltip, as does a move this frame.
    bool shouldDisplay = (source is not Component || sourceComponent != null) && !suppressed && _delayRemaining <= 0 && !movedWhenNotAllowed;
    if (_blocks.gameObject.activeSelf != shouldDisplay)
    {
      _blocks.gameObject.SetActive(shouldDisplay);
      if (shouldDisplay)
        Update2DPositioning();
    }
  }

  public class Settings
  {
    public string Prefab { get; set; }
    public ITooltipped Source { get; set; }
    public Tooltip? Tooltip { get; set; }
    public CanvasLayer Layer { get; set; }
    public bool IgnoreSuppression { get; set; }
    public bool MoveToBottom { get; set; } = true;
  }

  private Vector3[] _rtCorners = new Vector3[4];
  private Vector3[] _ourCorners = new Vector3[4];
  private Vector3[] _theirCorners = new Vector3[4];
  private Vector3[] _dmCorners = new Vector3[4];
}
