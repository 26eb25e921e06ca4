/*
 * Starts every particle system in the list as soon as the component is attached to its model.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual;

public class HVPlayParticlesOnMount : ViewComponent<IModel>
{
    public ParticleSystem[] particleSystems;

    protected override void OnAttach()
    {
        foreach (var particleSystem in particleSystems)
            particleSystem.Play();
    }
}
