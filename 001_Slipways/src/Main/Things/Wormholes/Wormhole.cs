/*
 * A node model for a wormhole. On creation it draws a random seed, which is kept in a saved field.
 * On initialize it adds a transient circular obstruction of radius 1.5. It can host probes but
 * supports no actions, removes fog within the world's default fog-of-war range, and spawns a
 * VWormhole view.
 */
using JetBrains.Annotations;
using Meve.Randomizing;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Localizations;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.Things.Wormholes.Views;
using UnityEngine;

namespace Slipways.Main.Things.Wormholes;

[SpawnsView(typeof(VWormhole), true)]
public class Wormhole : Node, IFogRemover
{
    [Saved]
    private int _seed;
    public override int Seed => _seed;

    /// <summary>
    /// Marked UsedImplicitly: it is reached without a direct call in code.
    /// </summary>
    [UsedImplicitly]
    private Wormhole()
    {
    }

    public Wormhole(Vector2 position) : base(position)
    {
    }

    protected override void OnCreate()
    {
        // Drawn from 0 up to int.MaxValue.
        _seed = Randomness.Int(0, int.MaxValue);
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
        // The base initialization runs first, then the obstruction element is added with radius
        // 1.5.
        AddElement<CircularObstruction>(CircularObstruction.Transient(1.5f, true, false));
    }

    public override string LHeaderName => Localization.L("structure.wormhole", "Wormhole");
    public override string LDisplayName => Localization.L("structure.wormhole", "Wormhole");
    public override string NodeIdentifier => "wormhole";
    public override string NodeType => "wormhole";

    public override bool CanHostProbes => true;
    public override bool SupportsActions => false;
    /// <summary>
    /// The discovery radius comes from the world's fog-of-war default.
    /// </summary>
    public override float DiscoveryRadius => FogOfWar.GetDefaultRange(World);
}
