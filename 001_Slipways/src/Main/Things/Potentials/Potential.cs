/*
 * Models an unscanned map signal as a positioned world object that can later become a real node. A
 * Potential is built from a MapSignal and takes its position. On initialization it adds a
 * transient obstruction, and when the signal has a script it spawns that script and runs its
 * initializePotential hook. Reveal builds the replacement planet or structure from the signal's
 * contents, adds it to the world, runs the script's scan hooks, fires Revealed and discards
 * itself, while Dissolve discards it with no replacement. PotentialSize supplies the orb scale and
 * the localized tooltip texts for each signal size.
 */
namespace Slipways.Main.Things.Potentials;

using Empires.Conds;
using Obstructions;
using Slipways.General;
using Slipways.General.Localizations;
using Empires.Triggers;
using Nodes.Markers;
using Maps;
using Nodes;
using Nodes.Views;
using Planets;
using Nodes.Qualities;
using Structures;
using UnityEngine;
using Meve.Async;
using Meve.Enums;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Scripts;
using Views;

using System.Collections.Generic;
using System;

/// <summary>
/// Conceptual types of stuff that can exist beyond initial scanning.
/// </summary>
public class PotentialSize : RichEnum
{
    /// <summary>
    /// OrbSize is the rendered sphere scale, and Potential.ObjectRadius multiplies it by 0.65, so
    /// Big gives 0.429.
    /// </summary>
    public static readonly PotentialSize Big = new("Big", 0.66f);
    public static readonly PotentialSize Medium = new("Medium", 0.5f);
    public static readonly PotentialSize Small = new("Small", 0.33f);
    
    public float OrbSize { get; }
    public string GroupName => EnumName.ToLowerInvariant();
    public string LTooltipHeader => Localization.L($"signal.size.{GroupName}");
    public string LTooltipComment => Localization.L($"signal.size.{GroupName}.desc");

    protected PotentialSize(string enumName, float orbSize) : base(enumName)
    {
        OrbSize = orbSize;
    }

    /// <summary>
    /// Takes the lower-case group name used in localization keys and capitalizes its first letter
    /// to find the value, so "small" resolves to Small.
    /// </summary>
    public static PotentialSize FromID(string groupName) => ValueByName<PotentialSize>(groupName.CapitalizeFirst());
}

/// <summary>
/// Contains the logic for a single potential instance.
/// </summary>
[SpawnsView(typeof(VPotential), indirectOnly: true)]
public class Potential : Positioned, IMarkable
{
    public const float Radius = 0.33f;
    
    public static class Events
    {
        public static readonly Event<bool> HighlightChanged = new("HighlightChanged");
        public static readonly Event<Potential> Revealed = new("Revealed");
    }
    
    /// <summary>
    /// Signal that generanted this potential during a map generation.
    /// </summary>
    [Saved] public MapSignal Signal { get; private set; }

    /// <summary>
    /// A node that will replace this potential when it gets scanned after dissolving.
    /// </summary>
    public INode Replacement { get; private set; }

    public PotentialSize Size => Signal.Size;
    
    public bool WasRevealed { get; private set; }

    public SignalScript ScriptObject => Signal.ScriptObject;
    public bool IsMarked { get; private set; }

    private Potential() {}

    /// <summary>
    /// Create a new potential from map generation.
    /// </summary>
    public Potential(MapSignal signal)
    {
        Position = signal.Position;
        Signal = signal;
    }

    protected override void OnCreate()
    {
        // Waits for the model to report that it is fully initialized, and only then fires the
        // visibility trigger with this potential as "potential".
        ListenTo(Model.Events.AfterFullyInitialized, () =>
        {
            World.Only<Triggering>().Activate(Empires.Triggers.Trigger.AfterPotentialBecameVisible, "potential", this);
        }, this);
    }

    protected override void OnInitialize()
    {
        var obstructionRadius = G.Constants.Distance("planet.obstruction.radius");
        AddElement(CircularObstruction.Transient(obstructionRadius));
        
        // Script work is skipped for signals without a script, and a script object already present
        // on the signal is reused instead of being spawned again.
        if (Signal.Script != null)
        {
            if (Signal.ScriptObject == null)
            {
                Signal.SpawnScript(Services.Get<ScriptingService>());
            }
            
            ScriptObject?.initializePotential?.Invoke(this);
            
            AddElement(new PotentialChromeWatchdog());
        }
    }

    public float ObjectRadius => Size.OrbSize * 0.65f;

    public void Move(Vector3 pos)
    {
        Position = pos;
        // Signal.Position is updated as well, because the saved signal is the record that a
        // Potential takes its position from.
        Signal.Position = pos;
        TriggerChange();
    }

    public void Mark(bool marked)
    {
        // A change event fires only when the value actually changes, so repeated calls with the
        // same value don't restart the view's highlight tween.
        if (marked != IsMarked)
        {
            IsMarked = marked;
            Trigger(Events.HighlightChanged, marked);
        }
    }

    public void Dissolve()
    {
        // WasRevealed is set before Discard so the view plays its dissolve animation, and because
        // Replacement stays null the view uses its default scale-up.
        WasRevealed = true;
        Discard();
    }

    public INode Reveal()
    {
        ScriptObject?.beforePotentialScanned?.Invoke(this);
        // WasRevealed and Replacement must both be set before Discard, because the view's discard
        // step reads them to choose its animation.
        WasRevealed = true;
        Replacement = CreateReplacement();
        if (Replacement != null)
        {
            World.Add(Replacement);
            // The signal's quirk is attached only when a node was actually created.
            if (Signal.Quirk != null)
            {
                World.Only<QualityRegistry>().Attach(Signal.Quirk, Replacement);
            }
        }
        
        ScriptObject?.afterPotentialScanned?.Invoke(this, Replacement);
        Trigger(Events.Revealed, this);
        Discard();
        return Replacement;
    }

    private INode CreateReplacement()
    {
        // Maps the contents string to a node. "nothing" yields null, and a "planet." or
        // "structure." prefix builds that kind at this position with the signal's seed. Any other
        // value throws.
        var type = Signal.Contents;
        if (type == "nothing") return null;
        if (type.StartsWith("planet."))
        {
            return new Planet(Position, PlanetKind.FromTypedID(type), Signal.Seed);
        }
        if (type.StartsWith("structure."))
        {
            return new Structure(Position, StructureKind.FromTypedId(type), Signal.Seed);
        }
        throw new InvalidOperationException("Unknown node type received from map generation: '" + type + "'");
    }

    /// <summary>
    /// The identifier is derived from the position, so a moved potential gets a different
    /// identifier.
    /// </summary>
    public string NodeIdentifier => "pot:" + PositionHash(this);

    public IModel MakeMarker(IDictionary<object, object> props)
    {
        // The props dictionary is not used, and the marker is added as an element of this
        // potential.
        return AddElement(new PotentialMarker());
    }
}
