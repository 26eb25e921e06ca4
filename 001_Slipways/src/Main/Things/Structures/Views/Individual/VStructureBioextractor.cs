/*
 * Starts the bioextractor's particles on mount. From then on, it spins the outer ring about the
 * back axis at spinSpeed degrees per second.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Main.Things.Nodes.Progresses;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual;

public class VStructureBioextractor : View<Structure>
{
    public float spinSpeed = 30;
    public ParticleSystem particles;

    public Transform outerRing;
    bool _active;

    protected override void OnMount()
    {
        particles.Play();
        // Update does nothing until this flag is set, so the ring stays still before mount.
        _active = true;
    }

    void Update()
    {
        if (_active)
            outerRing.Rotate(Vector3.back, Time.deltaTime * spinSpeed);
    }
}
