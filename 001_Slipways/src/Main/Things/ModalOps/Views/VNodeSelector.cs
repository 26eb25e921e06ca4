/*
 * A world-space ring drawn around a node that the player can hover and click, or trigger with pad
 * button 0, to act on that node. Spawn creates the view and runs Setup once. Setup sizes the ring
 * from the node's radius and wires listeners: hover changes recolour the ring, node changes move
 * it along, and the owner's discard removes it. Clicks are forwarded to the whenClicked callback
 * in the settings. The ring scales in on setup and scales out before it is discarded.
 */
using System;
using System.Linq;
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Inputs;
using Slipways.Main.States.Interactions;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;
using UnityEngine;
using static Slipways.General.Animations.Tweening;
using static Slipways.Main.AssetStorage;

namespace Slipways.Main.Things.ModalOps.Views {
  [UsesPrefab("UI/VNodeSelector")]
  public class VNodeSelector : View<INode>, IUIAware, IInteractionLayerMember, ICursorOnHover, ISupportsPad, IViewWithRadius {
    public Material discMaterial;
    public SphereCollider discCollider;
    /// <summary>
    /// Must include an entry for each state that ColorFor is asked about (Idle and Hovered),
    /// because the lookup throws when none matches.
    /// </summary>
    public ColorAssignment[] colors = new ColorAssignment[0];

    Settings _settings;
    MeshRenderer _discRenderer;
    MaterialPropertyBlock _props;
    float _radius;

    /// <summary>
    /// Remembers the last state so the ring is recoloured only when the latch reports a change.
    /// </summary>
    Latch<State> _lastState = State.Idle;

    public static VNodeSelector Spawn(Meve.Worlds.Views.ViewSystem views, INode node, Settings settings) {
      var view = views.SpawnView<VNodeSelector>(node);
      view.Setup(settings);
      return view;
    }

    static readonly int PropColor = Shader.PropertyToID("_Color");

    void Setup(Settings settings) {
      _settings = settings;

      // Generates the ring mesh as a child object, so scaling it does not scale this view's
      // transform.
      var ring = Slipways.Rendering.Meshes.MeshGeneration.CreateGameObjectForRendering(World.Only<Rendering.Meshes.CommonMeshes>().NormalizedFullRing, discMaterial, transform);
      _discRenderer = ring.GetComponent<MeshRenderer>();

      transform.position = Target.Position;

      // With the default relativeRadius of 2, a node of object radius 1 gets a ring and collider
      // of radius 2.
      _radius = Target.NodeView.ObjectRadius * _settings.relativeRadius;
      ring.transform.localScale = Vector3.one * _radius;
      discCollider.radius = _radius;

      _props = new MaterialPropertyBlock();
      _props.SetColor(PropColor, ColorFor(State.Idle));
      _discRenderer.SetPropertyBlock(_props);

      if (settings.owner != null) {
        // Ties the selector's lifetime to its owner: when the owner view is discarded, this
        // selector discards itself.
        settings.owner.ListenTo<View>(View.Events.AfterViewDiscarded, _ => Discard(), this);
      }

      ListenTo<bool>(Hovering.Events.HoverChanged, UpdateState, this);

      // Keeps the ring centred on the node whenever the node model reports a change.
      Target.ListenTo<Meve.Worlds.Models.Model>(Meve.Worlds.Models.Model.Events.AfterChanged, StickWithNode, this);

      SetupGamepad();

      AnimateIn();
    }

    protected override Meve.Async.Pollable OnDiscard() {
      // Discarding waits for the scale-out tween to finish.
      return AnimateOut().WaitFor();
    }

    public Vector3 Center => Target.Position;
    /// <summary>
    /// Reports three quarters of the ring radius. A ring of radius 2 reports 1.5.
    /// </summary>
    public float ObjectRadius => _radius * 0.75f;

    void StickWithNode() {
      transform.position = Target.Position;
    }

    void UpdateState() {
      var state = CurrentState();
      if (_lastState.WasNot(state)) {
        AnimateToColor(ColorFor(state));
      }
    }

    State CurrentState() {
      if (World.Only<Hovering>().IsHovered(this)) return State.Hovered;
      return State.Idle;
    }

    Color ColorFor(State state) {
      return colors.First(ca => ca.state == state).materialColor;
    }

    Tween AnimateIn() {
      return AnimateScale(1);
    }

    Tween AnimateOut() {
      return AnimateScale(0);
    }

    Tween AnimateScale(float scale) {
      // Starts from the opposite end: scaling in goes from 0 to 1, scaling out from 1 to 0, each
      // over 0.15 s.
      transform.localScale = Vector3.one * (1 - scale);
      return transform.DoScale(scale, 0.15f).SetEase(Ease.OutCubic);
    }

    void AnimateToColor(Color target) {
      _discRenderer.DoPropertyBlock(_props, PropColor, target, 0.15f, 0);
    }

    public InteractionLayer InteractionLayer => _settings.interactionLayer;

    public MouseCursor Cursor => MouseCursor.PointyHand;

    public UIResult Handle(UIEvent evt) {
      switch (evt) {
        case UIEPointTo hover: {
          // Hover hit-testing projects the cursor onto the z = 0 plane and checks its 2D distance
          // to the node against the ring radius.
          if (!_settings.respondsToHover) return UIResult.Ignored;
          var position = Services.Get<Meve.BuiltinServices.CameraService>().WorldPositionFromScreenAtZ(hover.Position, 0);
          var isHit = Vector2.Distance(position, Target.Position) <= _radius;
          // HandledButDontStop claims the hover but still lets other layers see the event.
          return isHit ? UIResult.HandledButDontStop : UIResult.Ignored;
        }
        // A left mouse click and pad button 0 take the same path.
        case UIEMouseDown { IsLeft: true }: case UIEPadButtonDown { Button: 0 }: {
          // With no click callback the event falls through and is reported as ignored.
          if (_settings.whenClicked != null) {
            _settings.whenClicked(Target, this);
            return UIResult.HandledButDontStop;
          }
          break;
        }
      }
      return UIResult.Ignored;
    }

    public PadAware PadLogic { get; private set; }

    void SetupGamepad() {
      PadLogic = PadAware.Setup(this, pa => {
        // Maps pad button 0 to a "select" hint and routes the press through Handle, like a left
        // click.
        pa.Button(0).Hint("select", General.Gamepads.Hints.HintPriority.Action).Handle<UIEPadButtonDown>(Handle);
      });
    }

    public class Settings {
      public InteractionLayer interactionLayer = InteractionLayer.Dialogs;
      public bool respondsToHover = true;
      public IView owner = null;
      public Action<INode, VNodeSelector> whenClicked = null;
      /// <summary>
      /// Ring radius as a multiple of the node's object radius.
      /// </summary>
      public float relativeRadius = 2;
    }

    [Serializable]
    public class ColorAssignment {
      public State state;
      public Color materialColor;
    }

    public enum State {
      Idle,
      Hovered,
      Selected,
    }
  }

}
