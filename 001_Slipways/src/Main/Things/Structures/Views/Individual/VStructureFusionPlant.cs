/*
 * Animates a fusion plant. Its fans spin and its lights grow in while the structure's Level is at
 * least 1. UpdateView sets a 0 or 1 target on each model change. Update eases the fan speed and
 * light scale toward that target and wobbles each light's child transforms while any light is
 * showing.
 */
using DG.Tweening;
using Meve.Randomizing;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Maths;
using System.Collections.Generic;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual;

public class VStructureFusionPlant : View<Structure>
{
    public FanReference[] fans = new FanReference[0];
    public Transform[] lightTransforms;
    public float lightScale = 1.35f;
    public float lightOscillation = .01f;
    public float oscillationSpeed = 25;
    public float oscillationTurn = 1;

    float _speedMultiplier;
    float _targetSpeed;
    float _lights;
    Billboard[] _billboards;

    protected override void OnMount()
    {
        Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);

        // Every child of each light group becomes a billboard with a random phase between 0 and
        // about 2π.
        var billboards = new List<Billboard>();
        foreach (var lightGroup in lightTransforms)
            foreach (Transform light in lightGroup)
                billboards.Add(new Billboard { transform = light, angle = Random.Range(0, 6.283f) });
        _billboards = billboards.ToArray();

        // Lights start hidden. They stay hidden until a model change sets the target to 1.
        foreach (var light in lightTransforms)
            light.localScale = Vector3.zero;
    }

    void UpdateView()
    {
        _targetSpeed = Target.Level < 1 ? 0 : 1;
    }

    void Update()
    {
        // The ease factor is .993 when speeding up and .85 when slowing down.
        _speedMultiplier = Lerps.DtLerp(_speedMultiplier, _targetSpeed, _targetSpeed > _speedMultiplier ? .993f : .85f);

        foreach (var fan in fans)
            fan.transform.Rotate(Vector3.back, Time.deltaTime * fan.turnSpeed * _speedMultiplier);

        // Light scaling only runs while the value is still moving. The snap threshold of .01 lets
        // it settle exactly on the target.
        if (_targetSpeed != _lights)
        {
            _lights = Lerps.DtLerpAndSnap(_lights, _targetSpeed, _targetSpeed > _lights ? .985f : .8f, .01f);
            foreach (var light in lightTransforms)
                light.localScale = Vector3.one * _lights * lightScale;
        }

        if (_lights > 0)
        {
            foreach (var b in _billboards)
            {
                b.angle += Time.deltaTime * oscillationTurn;
                // Each billboard moves along a slowly turning XZ direction by a sine-varying
                // distance. With lightOscillation .01, it never strays more than .01 units from
                // its parent's origin.
                var target = Mathf.Sin((Time.time * oscillationSpeed) + (b.angle)) * lightOscillation;
                var targetPos = new Vector3(Mathf.Cos(b.angle), 0, Mathf.Sin(b.angle)) * target;
                b.transform.localPosition = targetPos;
            }
        }
    }

    [System.Serializable]
    public class FanReference
    {
        public Transform transform;
        /// <summary>
        /// turnSpeed is in degrees per second at full speed. It is scaled by _speedMultiplier.
        /// </summary>
        public float turnSpeed;
    }

    class Billboard
    {
        public Transform transform;
        public float angle;
    }
}
