/*
 * Pops the anomaly lab structure into view when it mounts. While the structure's Level is at least
 * 1, it spins a set of rotator transforms, easing the spin speed up and down.
 */
using DG.Tweening;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Timing;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual;

public class VStructureAnomalyLab : View<Structure>
{
    public Transform[] rotators;
    public float rotationSpeed = 10;

    float _currentRotation;

    protected override void OnMount()
    {
        AnimateIn();
    }

    void AnimateIn()
    {
        // The view starts at zero scale and is set to a tenth of its size after .01 seconds. After
        // a .4 second delay it grows to full size over .4 seconds.
        this.transform.localScale = Vector3.zero;
        Delayed.After(.01f, () =>
        {
            // The delayed callback can fire after the view is gone, so it returns early rather
            // than touching the transform.
            if (WasDiscarded || WasDestroyed)
                return;
            this.transform.localScale = Vector3.one * .1f;
        });
        this.transform.DoScale(1, .4f).SetEase(Ease.OutCirc).SetDelay(.4f);
    }

    void Update()
    {
        // Each frame closes 30% of the gap to the target speed. Starting from 0 with a
        // rotationSpeed of 10, the speed reads 3, then 5.1, then 6.57.
        _currentRotation = Mathf.Lerp(_currentRotation, Target.Level >= 1 ? rotationSpeed : 0, .3f);
        var realRotation = _currentRotation * Time.deltaTime;

        foreach (var rotator in rotators)
            rotator.Rotate(Vector3.forward, realRotation, Space.Self);
    }
}
