using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Attributes;
using Slipways.General.Timing;
using UnityEngine;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Empires.Indexing;
using Slipways.Main.Things.Potentials;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Things.Maps.Views;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Commands;
using Slipways.Main.Things.Probes.Views;
using System.Collections.Generic;
using System.Linq;
using Slipways.Main.States;
using Meve.Worlds;
using Meve.Worlds.Models;
using Slipways.Main.Endgame;

namespace Slipways.Main.Things.Probes;

/// <summary>
/// Expanding scan wave that discovers potentials as its radius grows and blocks saving and the
/// endgame while alive.
/// </summary>
[Transient]
[SpawnsView(typeof(VProbePulse))]
public class ProbePulse : Positioned, IRealtimeDependent, IStateSource, IBlocksEndgame
{
    public const float PulseTime = 0.5f;
    public float MaxRadius { get; }
    public float Time { get; private set; }
    public float CurrentRadius => this.RadiusAt(this.Time);
    public Potential[] RevealedPotentials { get; }
    public ICommand CausedBy { get; }

    public ProbePulse(Vector2 position, float maxRadius, ICommand sourceCommand)
        : this(position, maxRadius, sourceCommand, Enumerable.Empty<Potential>()) { }

    public ProbePulse(Vector2 position, float maxRadius, ICommand sourceCommand, IEnumerable<Potential> revealedPotentials) : base(position)
    {
        MaxRadius = maxRadius;
        RevealedPotentials = revealedPotentials.ToArray();
        CausedBy = sourceCommand;
    }

    protected override void OnCreate()
    {
        World.Only<Triggering>().Activate(global::Slipways.Main.Empires.Triggers.Trigger.ProbeStarted);
    }

    public void RealtimePassed(float dt)
    {
        this.Time += dt;
        this.RevealPotentials(this.CurrentRadius);
        this.TriggerChange();

        // The radius reaches its maximum at PulseTime 0.5, then the pulse lingers until 1 second
        // for the visuals.
        if (this.Time > 1)
            Discard();
    }

    public float TransitionAt(float t)
    {
        // Cube-root ease: at t = 0.0625 the radius is already half the maximum, so nearby
        // potentials are found first.
        return Mathf.Pow(Mathf.Clamp01(t / PulseTime), 0.33f);
    }

    public float RadiusAt(float t)
    {
        return this.TransitionAt(t) * this.MaxRadius;
    }

    private void Cancel()
    {
        Discard();

        foreach (var pot in this.World.All<Potential>())
        {
            pot.Mark(false);
        }
    }

    private void RevealPotentials(float range)
    {
        foreach (var spawned in RevealedByPulseWith(this.World, this.Position, range).ToArray())
        {
            // Discovery is repeated on every tick for anything in range.
            World.Only<CommandIssuer>().Issue(new DiscoverNode(World, spawned, CausedBy));
        }
    }

    public static IEnumerable<Potential> RevealedByPulseWith(World world, Vector2 center, float range)
    {
        // The 0.33 margin matches the one in ProbingAllowedHere, so both checks see the same
        // potentials.
        return world.Only<NodeIndexer>().PotentialsWithin(center, range + 0.33f);
    }

    public bool IsBlockingEndgameNow => true; // while it exists at all

    public GameStateOverrides DesiredGameState()
    {
        return GameStateOverrides.Make(GameState.CinemaMode).BlockSaving();
    }
}

/// <summary>
/// In-flight probe; Scan turns it into a pulse at the target carrying the potentials it was
/// launched to reveal.
/// </summary>
[Transient]
[SpawnsView(typeof(VProbe))]
public class Probe : Model, IStateSource, IBlocksEndgame
{
    public Vector3 StartPosition { get; }
    public Vector3 TargetPosition { get; }
    public float ScanRadius { get; }
    public ICommand LaunchCommand { get; }
    public Potential[] RevealedPotentials { get; }

    public Probe(ICommand launchCommand, Vector3 startPosition, Vector3 targetPosition, float scanRadius, IEnumerable<Potential> potentials)
    {
        this.LaunchCommand = launchCommand;
        this.StartPosition = startPosition;
        this.TargetPosition = targetPosition;
        this.ScanRadius = scanRadius;
        this.RevealedPotentials = potentials.ToArray();
    }

    public void Scan()
    {
        World.Add(new ProbePulse(this.TargetPosition, this.ScanRadius, LaunchCommand, RevealedPotentials));
        Discard();
    }

    public bool IsBlockingEndgameNow => true; // while it exists at all

    public GameStateOverrides DesiredGameState()
    {
        return GameStateOverrides.Make(GameState.CinemaMode).BlockSaving();
    }
}
