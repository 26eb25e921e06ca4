/*
 * Spins the antenna's parts about their local Y axis once the structure reaches activationLevel.
 * Each model change recomputes the active flag and turns Update on or off.
 */
using DG.Tweening;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual;

public class VStructureAntenna : View<Structure>
{
    public int activationLevel = 1;
    public float turningSpeed = 20;
    public Transform[] turningParts;

    bool _active;
    float _angle;

    protected override void OnMount()
    {
        Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
        UpdateView();
    }

    void UpdateView()
    {
        _active = Target.Level >= activationLevel;
        // Disabling the component stops Unity from calling Update at all while the antenna is
        // inactive.
        enabled = _active;
    }

    void Update()
    {
        if (!_active)
            return;

        // The angle accumulates in degrees at turningSpeed per second. Every turning part gets the
        // same absolute rotation, not an added increment.
        _angle += Time.deltaTime * turningSpeed;

        var targetAngle = Quaternion.Euler(0f, _angle, 0f);

        foreach (var part in turningParts)
            part.localRotation = targetAngle;
    }
}
