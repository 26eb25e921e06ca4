/*
 * A planned probe that follows the pointer: it keeps a LaunchProbe command up to date, checks
 * whether that command may run, and highlights the potentials it would reveal. MoveTo snaps the
 * position into reach of the nearest node that can host probes and makes that node the command's
 * source. Each realtime tick makes the scan radius pulse, unless the no-dexterity setting is on,
 * and then refreshes the highlights. Scan runs the command only when the charge has built up and
 * at least one highlighted potential is not already claimed by a live pulse or probe. Whether or
 * not it runs, the planned probe discards itself afterwards.
 */
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Costs;
using Slipways.Main.Empires.Indexing;
using Slipways.Main.Empires;
using Slipways.Main.Things.Nodes;
using Slipways.Main.States;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Slipways.General;
using Slipways.Main.Things.Maps;
using Slipways.Main.Things.Maps.Views;
using Meve.Worlds.Attributes;
using Slipways.General.Timing;
using Slipways.Main.Things.Probes.Views;
using System;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Elements;
using Slipways.Main.Things.Potentials;
using Meve.Worlds.Models;
using Meve.Extensions;
using Slipways.Main.Things.Constants;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.General.UserConfiguration;
using DG.Tweening;

namespace Slipways.Main.Things.Probes;

[Transient]
[SpawnsView(typeof(VPlannedProbe))]
public class PlannedProbe : Positioned, IPlannedOperation, IRealtimeDependent
{
    /// <summary>
    /// Largest allowed distance between the source node and the probe position. It is read from the
    /// "probe.range" constant in OnCreate.
    /// </summary>
    public float Range { get; private set; }
    public float BaseScanRadius { get; set; }
    public float ScanRadius => this.Command.ScanRadius;
    public float VisibleRadius { get; private set; }

    public INode SourceNode => this.Command.From;

    /// <summary>
    /// Set up in OnCreate with a null source node. MoveTo fills in From and To, so anything that
    /// reads From before the first move sees null.
    /// </summary>
    public LaunchProbe Command { get; private set; }
    ICommand IPlannedOperation.PlannedCommand => this.Command;

    public IEnumerable<ISingleCost> GetReportedCosts()
    {
        return this.Command.Costs();
    }

    public PlannedProbe(Vector2 position) : base(position)
    {
    }

    public bool HasLaunchPoint => this.Command.From != null;
    /// <summary>
    /// Every reported cost must be affordable by the single Empire in the world.
    /// </summary>
    public bool CanAfford => this.Command.Costs().All(c => c.IsAffordable(World.Only<Empire>()));
    /// <summary>
    /// Reads From.Position, so it needs a launch point. OperationValid checks HasLaunchPoint before
    /// it gets here.
    /// </summary>
    public bool IsCloseEnough => Vector2.Distance(this.Command.From.Position, this.Position) <= this.Range;
    public bool ProbingDisallowed => GameState.Current.ActionTypeAllowed("probe");
    /// <summary>
    /// Builds a key from the sorted signal contents of the potentials near the probe. For example,
    /// contents "b" and "a" give "probe/a/b//", and no potentials at all give "probe///".
    /// </summary>
    public bool ProbingAllowedHere()
    {
        var state = GameState.Current;

        var signalKey = World.Only<NodeIndexer>()
            .PotentialsWithin(this.Position, this.Command.ScanRadius + 0.33f)
            .Select(p => p.Signal.Contents)
            .OrderBy(p => p)
            .JoinToString("/");

        return state.ActionTypeAllowed("probe/" + signalKey + "//");
    }

    /// <summary>
    /// The checks run in a fixed order and return the first failure. That order keeps IsCloseEnough
    /// from running while From is null.
    /// </summary>
    public Permission OperationValid()
    {
        if (!this.ProbingDisallowed)
            return "probe.not_allowed".LS("not allowed now");
        if (!this.ProbingAllowedHere())
            return "probe.wrong_spot".LS("wrong location");
        if (!this.HasLaunchPoint)
            return "probe.no_launch_point".LS("can't launch");
        if (!this.CanAfford)
            return Cost.LSCantAfford;
        if (!this.IsCloseEnough)
            return "probe.out_of_range".LS("out of range");

        return Permission.Yes();
    }

    public string GetAdditionalDisplayInfo() => (string)LocalizedString.Empty;
    public LocalizedString GetWarning() => null;


    protected override void OnCreate()
    {
        var constants = World.Only<ConstantRegistry>();
        float radius = constants.Distance("probe.radius");
        float range = constants.Distance("probe.range");

        // When no UserSettings exist, easy probes are off.
        this._easyProbes = World.Any<UserSettings>()?.Get<bool>(SettingKinds.NoDexterityProbes) ?? false;
        this._highlighter = this.AddElement(new PotentialHighlighter());
        this._time = 0;

        this.BaseScanRadius = radius;
        this.Range = range;

        // The command takes the highlighter's current set as its revealed potentials.
        // UpdateHighlights replaces that reference each tick.
        this.Command = new LaunchProbe(
            World,
            null,
            this.Position,
            0,
            this._highlighter.Highlighted);

        // Tweens _charge from its starting value of 0 up to 1 over ChargeTime with an ease-out
        // curve. Scan treats the probe as charged once _charge reaches 0.95.
        DOTween.To(() => this._charge,
               v => this._charge = v,
               1f,
               ChargeTime).SetEase(Ease.OutCubic);
    }

    public void RealtimePassed(float dt)
    {
        _time += dt;
        // At _time 0 the cosine term is 1.05, which is clamped to 1. The shaping on the next lines
        // keeps the sign and bends the curve, and an input of ±1 stays ±1.
        float back = Mathf.Clamp(Mathf.Cos((this._time / FlowPeriod) * Mathf.PI * 2) * 1.025f + 0.025f, -1, 1); // [-1 -> 1]
        float flow = -Mathf.Sin((this._time / FlowPeriod) * Mathf.PI * 2); // [-1 -> 1]
        back = Mathf.Sign(back) * (1 - Mathf.Pow(1 - Mathf.Abs(back), 1.2f));

        if (!_easyProbes)
        {
            // Worked through with charge 1 and back 1: VisibleRadius = BaseScanRadius × 1.06.
            this.VisibleRadius = this.BaseScanRadius * (1 + (back * FlowAmount)) * this._charge;
            // Adds 5% while flow is positive, which happens in the second half of each FlowPeriod.
            // It then caps the result at 1.06 × BaseScanRadius, so the pulse never scans wider
            // than the easy-probe radius.
            this.Command.ScanRadius = Mathf.Clamp(this.VisibleRadius * (flow > 0 ? 1.05f : 1), 0, this.BaseScanRadius * 1.06f);
        }
        else
        {
            this.VisibleRadius = this.BaseScanRadius * 1.06f * this._charge; // original scan radius
            this.Command.ScanRadius = this.VisibleRadius;
        }

        this.UpdateHighlights();
        this.TriggerChange();
    }

    private void UpdateSourceNode()
    {
        (var from, var to) = this.DesiredToActualProbePosition(this.Position);
        this.Command.From = from;
        this.Command.To = this.Position = to;
    }

    private void UpdateHighlights()
    {
        // An invalid operation passes -1 as the radius, so no potentials are shown in range.
        var valid = (bool)this.OperationValid();
        this._highlighter.HighlightInRange(this.Position,
            valid ? this.Command.ScanRadius : -1);

        // HighlightInRange swaps in a new set instead of editing the old one, so the command has
        // to pick up the new reference here.
        this.Command.RevealedPotentials = this._highlighter.Highlighted;
    }
    public void ClearHighlights()
    {
        // Zeroing the scan radius and clearing the highlighter in place empties the set the
        // command still refers to.
        this.Command.ScanRadius = 0;
        this._highlighter.Clear();
    }

    /// <summary>
    /// Looks for the nearest probe-hosting node, starting with a search radius of Range ×
    /// FlowPeriod and doubling it after each empty search. If that node is farther than Range, the
    /// point is pulled back toward the node.
    /// </summary>
    public (INode from, Vector2 to) DesiredToActualProbePosition(Vector2 pos)
    {
        INode node = null;
        float delta = this.Range * FlowPeriod;
        while (node == null)
        {
            node = World.Only<NodeIndexer>()
              .Within(pos, delta)
              .Where(node => node.CanHostProbes)
              .MinByOrDefault(node => (node.Position - pos).sqrMagnitude);

            delta *= 2;
        }

        var dist = Vector2.Distance(node.Position, pos);
        if (dist > this.Range)
        {
            // For example, with Range 10 and the node 20 away, ratio = 0.49995, so the returned
            // point lies about 9.999 from the node. That keeps IsCloseEnough true.
            float ratio = (this.Range / dist) * 0.9999f; // just for precision up
            var nw = node.Position + (pos - node.Position) * ratio;
            return (node, nw);
        }

        return (node, pos);
    }

    public override void MoveTo(Vector2 newPosition)
    {
        // The raw position is stored first, then UpdateSourceNode replaces it with the snapped
        // position.
        this.Command.To = this.Position = newPosition;
        this.UpdateSourceNode();
        this.TriggerChange();
    }

    public void Scan()
    {
        bool charged = this._charge >= 0.95f;

        // Collects the potentials already claimed by pulses that are still expanding and by probes
        // still in flight.
        var targetedByExistingPulses = World.All<ProbePulse>().SelectMany(p => p.RevealedPotentials)
            .Concat(World.All<Probe>().SelectMany(p => p.RevealedPotentials))
            .ToArray();

        // fragile
        bool targets = _highlighter.Highlighted.Any(
            pot => !targetedByExistingPulses.Contains(pot));

        // A scan that is not charged, or that has no unclaimed target, counts as a failure just
        // like a rejected command.
        if (charged && targets)
        {
            if (!PlannedOperation.ExecuteIfPossible(this))
                this.WhenScanFails();
        }
        else
        {
            this.WhenScanFails();
        }

        // The planned probe is discarded after every scan attempt, whether or not it succeeded.
        this.Discard();
    }
    public void Cancel()
    {
        this.ClearHighlights();
        this.Discard();
    }

    private void WhenScanFails()
    {
        // Builds a mouse-up event for button 0 at the current mouse position and hands it straight
        // to the map view. Highlights are cleared before the map handles it.
        var map = World.Only<Map>().View<VMap>();

        var @event = new UIEMouseUp()
        {
            Button = 0,
            InteractionStack = new VMap[] { map },
            Modifiers = (KeyModifiers)UnityEngine.EventModifiers.None,
            Position = Input.mousePosition,
            UISystem = World.Only<Meve.Worlds.UI.UISystem>()
        };

        this.ClearHighlights();
        map.Handle(@event);
    }

    public GameStateOverrides DesiredGameState()
    {
        return PlannedOperation.OperationGameState();
    }

    #region data

    public const float ChargeTime = 0.4f;
    public const float FlowPeriod = 1.5f;
    public const float FlowAmount = 0.06f;
    private float _time;
    private float _charge;
    private PotentialHighlighter _highlighter;
    private bool _easyProbes;

    #endregion
}

/// <summary>
/// Holds the set of marked potentials. Each update marks the new set and unmarks any potential that
/// has dropped out of it.
/// </summary>
public class PotentialHighlighter : Element<Model>
{
    private HashSet<Potential> _currentlyHighlighted = new HashSet<Potential>();

    /// <summary>
    /// In-world
    /// </summary>
    public IReadOnlyCollection<Potential> Highlighted => this._currentlyHighlighted;

    /// <summary>
    /// Negative to fade out current
    /// </summary>
    public void HighlightInRange(Vector2 position, float radius)
    {
        var toHighlight = new HashSet<Potential>();
        toHighlight.UnionWith(ProbePulse.RevealedByPulseWith(this.World, position, radius));

        // The union covers potentials that are still in range, newly in range, and leaving range,
        // so each one gets exactly one Mark call with its new state.
        var both = new HashSet<Potential>(toHighlight);
        both.UnionWith(this._currentlyHighlighted);

        foreach (var i in both)
        {
            i.Mark(toHighlight.Contains(i));
        }

        this._currentlyHighlighted = toHighlight;
    }

    public void Clear()
    {
        foreach (var i in this._currentlyHighlighted)
        {
            i.Mark(false);
        }

        this._currentlyHighlighted.Clear();
    }
}
