/*
 * Holds no state of its own; its attribute makes a VCloseupPlanet view spawn for it.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Models;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Closeups.Scenes.PlanetCloseup.Models;

[SpawnsView(typeof(VCloseupPlanet))]
public class CloseupPlanet : ViewBackingModel<VCloseupPlanet>
{
    public CloseupPlanet() : base()
    {
    }
}
