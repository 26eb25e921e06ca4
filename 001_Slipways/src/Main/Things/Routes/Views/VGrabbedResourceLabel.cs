/*
 * Shows the grabbed product's resource as a label on the HUD canvas layer that swings like a
 * hanging tag. Each frame it turns its inner container to follow a blend of recent movement and a
 * downward pull, and over a drop target it hangs straight down. When discarded it shrinks, drops
 * and spins half a turn over 0.4 seconds, returning a Pollable so removal waits for it.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using TMPro;
using UnityEngine;
using DG.Tweening;
using Slipways.General.Animations;
using Meve.Async;

namespace Slipways.Main.Things.Routes.Views;

[UsesPrefab("UI/VGrabbedResourceLabel")]
public class VGrabbedResourceLabel : View<GrabbedProduct> {
    public TMP_Text labelText;
    public RectTransform rotatingContainer;
    private RectTransform _rt;

    private static readonly Vector2 GravityDirection = Vector2.down * 12f;
    private Vector2 _hangDirection;
    private Vector2  _prevPos;

    public override Transform DetermineHost() {
        return Services.Get<CanvasService>().Layer(CanvasLayer.HUD);
    }

    protected override void OnMount() {
        _rt = GetComponent<RectTransform>();
        _hangDirection = GravityDirection;
        _prevPos = _rt.anchoredPosition;
        labelText.text = Target.Product.Resource.SpriteText;
    }

    protected override Pollable OnDiscard() {
        return AnimateOut().WaitFor();
    }

    private void Update() {
        if (Target.WasDiscarded) {
            return;
        }
        
        // Previous minus current position points against the motion, so the tag trails behind the
        // movement. Lengths above 30 (squared length 900) are cut to 30.
        Vector2 velocity = _prevPos - _rt.anchoredPosition;
        if (velocity.sqrMagnitude > 900) {
            velocity = velocity.normalized * 30f;
        }

        if (Target.CurrentDropTarget != null) {
            velocity = GravityDirection;
        }

        _prevPos = _rt.anchoredPosition;

        // At 60 frames per second the rate is 0.85, and longer frames lower it but never below
        // 0.6. For example, a 0.1 s frame gives 0.85^6 ≈ 0.38, which is clamped to 0.6.
        float rate = Mathf.Max(Mathf.Pow(.85f, Time.deltaTime * 60f), .6f);
        // Each step keeps a rate-sized share of the old direction, first blending in velocity and
        // then gravity, so the tag settles downward once it stops moving.
        _hangDirection = Vector2.Lerp(velocity, _hangDirection, rate);
        _hangDirection = Vector2.Lerp(GravityDirection, _hangDirection, rate);
        rotatingContainer.transform.localRotation = Quaternion.LookRotation(Vector3.forward, -_hangDirection);
    }


    private Tween AnimateOut() {
        _rt.DoScale(0, .4f);
        rotatingContainer.DoAnchoredMove(Vector2.down * 120f, .4f);
        float rotZ = 0f;
        return DOTween.To(() => rotZ, z => {
            rotZ = z;
            labelText.transform.localRotation = Quaternion.Euler(0, 0, rotZ);
        }, 180, .4f);
    }
}
