/*
 * Declares a view that exposes a 3D center point and an object radius.
 */
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Views
{
    public interface IViewWithRadius : IView
    {
        Vector3 Center { get; }

        float ObjectRadius { get; }
    }
}
