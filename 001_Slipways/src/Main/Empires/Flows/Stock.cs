/*
 * Holds one empire's resource amounts and derives per-turn income, modifiers, drains and usage
 * limits from every flow source in the world. Only current amounts are saved; UpdateAllInfluences
 * rebuilds the derived maps on full initialization and on restore. Each source's applied flows are
 * remembered so they can be revoked before that source is recomputed, and a discarded node simply
 * has its flows revoked. A snapshot of per-turn changes taken before each explicit action lets
 * turn income credit the larger of the before and after figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Collections;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Data;
using Slipways.Main.Empires.Dates;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Things.Constants;
using Slipways.Main.Things.Nodes;
using Slipways.Toplevel.Governing;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Empires.Flows;

public class Stock : Element<Empire>
{
    /// <summary>
    /// Treated as one more flow source; UpdateGlobalFlows recomputes only this one.
    /// </summary>
    public GlobalFlows GlobalFlows => Element<GlobalFlows>();

    /// <summary>
    /// The only persisted map; every other dictionary here is derived and rebuilt after load.
    /// </summary>
    [Saved]
    private DefaultDict<Resource, int> _currentAmounts = new(0);

    /// <summary>
    /// Per-turn income per resource, filled by the flows' Apply calls and cleared before each full
    /// rebuild.
    /// </summary>
    private DefaultDict<Resource, int> _perTurnChanges = new(0);

    /// <summary>
    /// Reserve adds these to the stored amount, so they shift spendable totals without changing
    /// what is saved.
    /// </summary>
    private DefaultDict<Resource, int> _modifiers = new(0);

    private DefaultDict<Resource, int> _modifierChanges = new(0);

    /// <summary>
    /// Records which flows each source applied, so UpdateInfluence can revoke exactly those before
    /// reapplying.
    /// </summary>
    private MultiMap<IFlowSource, ResourceFlow> _sourceInfluences = new();

    private DefaultDict<(FlowCategory, Resource), int> _categorizedFlows = new(0);

    private Dictionary<Resource, IntRange> _incomeClamps = new();

    /// <summary>
    /// AmountUsed reports the negation of these values.
    /// </summary>
    private DefaultDict<Resource, int> _drains = new(0);

    private DefaultDict<Resource, int> _limits = new(0);

    /// <summary>
    /// Copy of the per-turn changes taken before an explicit action; ApplyAllIncome and
    /// GetVisibleIncome use it as a floor.
    /// </summary>
    private DefaultDict<Resource, int> _preActionPerTurn = new(0);

    public IReadOnlyDictionary<(FlowCategory, Resource), int> TotalFlowsByCategory => _categorizedFlows;

    /// <summary>
    /// A stored 100 with a modifier of -20 gives 80.
    /// </summary>
    public int Reserve(Resource resource) => _currentAmounts[resource] + _modifiers[resource];

    /// <summary>
    /// Reads from the given map, or from the live per-turn changes when none is given, and then
    /// applies any clamp set for the resource.
    /// </summary>
    public int Income(Resource resource, IReadOnlyDictionary<Resource, int> dict = null)
    {
        dict = dict ?? _perTurnChanges;
        var amt = dict[resource];
        if (_incomeClamps.TryGetValue(resource, out var range))
            amt = range.Clamp(amt);
        return amt;
    }

    /// <summary>
    /// A drain of -8 reports 8 used.
    /// </summary>
    public int AmountUsed(Resource resource) => -_drains[resource];

    public int UsageLimit(Resource resource) => _currentAmounts[resource] + _limits[resource];

    /// <summary>
    /// With 8 used and a limit of 5, overage is 3 and FreeAmount is 0; neither goes below 0.
    /// </summary>
    public int Overage(Resource resource) => Math.Max(AmountUsed(resource) - UsageLimit(resource), 0);

    public int FreeAmount(Resource resource) => Math.Max(UsageLimit(resource) - AmountUsed(resource), 0);

    /// <summary>
    /// Zero or negative amounts always count as affordable.
    /// </summary>
    public bool Has(Resource resource, int amount) => amount <= 0 || Reserve(resource) >= amount;

    public int Cash => Reserve(Resource.Cash);
    public int Science => Reserve(Resource.Science);
    public int Happiness => Reserve(Resource.Happiness);
    public int PoliticalPower => Reserve(Resource.PoliticalPower);

    public int TradeIncome => (CategorizedFlows[(FlowCategory.PlanetTrade, Resource.Cash)]) +
                              CategorizedFlows[(FlowCategory.StructureTrade, Resource.Cash)];

    internal DefaultDict<Resource, int> PerTurnChanges => _perTurnChanges;

    internal DefaultDict<Resource, int> Modifiers => _modifiers;

    internal DefaultDict<Resource, int> ModifierChanges => _modifierChanges;

    internal DefaultDict<Resource, int> Drains => _drains;

    internal DefaultDict<Resource, int> Limits => _limits;

    public DefaultDict<(FlowCategory, Resource), int> CategorizedFlows => _categorizedFlows;

    protected override void OnCreate()
    {
        AddElement(new GlobalFlows());

        // Starting amounts come from the constant registry.
        var consts = World.Only<ConstantRegistry>();
        _currentAmounts[Resource.Cash] = consts.Int("starting.cash");
        _currentAmounts[Resource.Science] = consts.Int("starting.science");
        _currentAmounts[Resource.Happiness] = consts.Int("starting.happiness");
        _currentAmounts[Resource.PoliticalPower] = consts.Int("starting.political");
    }

    protected override void OnInitialize()
    {
        // Science is the only resource given a clamp; Income passes its value through this range.
        _incomeClamps[Resource.Science] = IntRange.AtLeast(0);
    }

    protected override void OnFullyInitialized()
    {
        UpdateAllInfluences();
        // When a node is discarded, its source is recomputed; since WasDiscarded is then true,
        // nothing is reapplied and its flows are only revoked.
        World.EventSystem.ListenTo(
            EventSelector.ThingsOfType<INode>(),
            Meve.Worlds.Models.Model.Events.AfterDiscarded, this,
            (Meve.Worlds.Models.Model node) => UpdateInfluence((IFlowSource)node));

        // Snapshots income before each explicit action, so that action cannot lower the income
        // credited at the next turn.
        World.Only<Triggering>().RespondTo(global::Slipways.Main.Empires.Triggers.Trigger.BeforeExplicitAction, CapturePreActionIncomes, this);
    }

    protected override void OnWorldRestored()
    {
        // Derived maps are not saved, so after a restore they are rebuilt from all sources.
        UpdateAllInfluences();
    }

    public int TotalFlowForCategory(FlowCategory category, Resource resource)
    {
        var tuple = (category, resource);
        if (!TotalFlowsByCategory.ContainsKey(tuple)) return 0;
        return TotalFlowsByCategory[tuple];
    }

    public int TotalExportIncome =>
        TotalFlowForCategory(FlowCategory.PlanetTrade, Resource.Cash) +
        TotalFlowForCategory(FlowCategory.StructureTrade, Resource.Cash);

    public void Receive(Resource resource, int amount)
    {
        // No bounds check: any signed amount is added.
        _currentAmounts[resource] += amount;
        TriggerChange();
    }

    public void Return(Resource resource, int amount)
    {
        _currentAmounts[resource] -= amount;
        TriggerChange();
    }

    public void Pay(Resource resource, int amount)
    {
        // Checks the stored amount, not Reserve. Paying 0 never throws, and a negative amount
        // passes the check and increases the stock through Return.
        if (_currentAmounts[resource] < amount && amount != 0)
            throw new InvalidOperationException($"Cannot afford this cost: {amount} of {resource.ID}.");

        Return(resource, amount);
    }

    private void CapturePreActionIncomes(Dictionary<string, object> data)
    {
        // Store snapshot of current per-turn flows before the action executes
        _preActionPerTurn.Clear();
        // Copies the values, so later rebuilds of the per-turn changes leave the snapshot intact.
        foreach (var kvp in _perTurnChanges)
        {
            _preActionPerTurn[kvp.Key] = kvp.Value;
        }
    }

    /// <summary>
    /// Lazy iterator: amounts are received only as the result is enumerated, so callers must
    /// enumerate it fully to credit all income.
    /// </summary>
    public IEnumerable<(Resource resource, int amount)> ApplyAllIncome()
    {
        // Collect all resources present in either the pre-action or the current per-turn map
        var allResourceKeys = _perTurnChanges.Keys
            .Concat(_preActionPerTurn.Keys)
            .Distinct();

        // The union of keys lets a resource that dropped out of the rebuilt map after the action
        // still receive its pre-action amount.
        foreach (var resource in allResourceKeys)
        {
            // Get income from both maps and take MAX
            int currentIncome = Income(resource, _perTurnChanges);
            int preActionIncome = Income(resource, _preActionPerTurn);
            // Cash at 10 before an action and 7 after credits 10, while 7 before and 12 after
            // credits 12; both figures pass through the same clamp first.
            int effectiveIncome = Math.Max(currentIncome, preActionIncome);

            // Zero results are neither received nor reported.
            if (effectiveIncome != 0)
            {
                Receive(resource, effectiveIncome);
                yield return (resource, effectiveIncome);
            }
        }
    }

    public IEnumerable<(Resource resource, int amount)> GetVisibleIncome()
    {
        foreach (var resource in _perTurnChanges.Keys)
        {
            int currentIncome = Income(resource, _perTurnChanges);
            int preActionIncome = Income(resource, _preActionPerTurn);
            int effectiveIncome = Math.Max(currentIncome, preActionIncome);
            if (effectiveIncome != 0)
            {
                yield return (resource, effectiveIncome);
            }
        }

        // Modifier changes are listed as they are, without clamping or comparison with the
        // snapshot.
        foreach (var kvp in _modifierChanges.Where(p => p.Value != 0))
        {
            yield return (kvp.Key, kvp.Value);
        }
    }

    public void UpdateAllInfluences()
    {
        // Clears every derived map except the snapshot, then reapplies all sources from scratch;
        // because _sourceInfluences is emptied too, nothing is revoked against the cleared maps.
        _perTurnChanges.Clear();
        _sourceInfluences.Clear();
        _modifiers.Clear();
        _modifierChanges.Clear();
        _drains.Clear();
        _limits.Clear();
        _categorizedFlows.Clear();
        UpdateInfluences(World.All<IFlowSource>());
    }

    public void UpdateInfluences(IEnumerable<IFlowSource> sources)
    {
        foreach (var source in sources)
        {
            UpdateInfluence(source);
        }

        // Update global flows
        UpdateGlobalFlows();
        // One change notification is raised after all sources, the global flows included, have
        // been applied.
        TriggerChange();
    }

    private void UpdateInfluence(IFlowSource source)
    {
        // Previous flows are revoked first; without this step a recomputed source would be counted
        // twice.
        if (_sourceInfluences.ContainsKey(source))
        {
            foreach (var influence in _sourceInfluences[source])
            {
                influence.Revoke(this);
            }
        }

        // Discarded sources yield no flows, so only the revocation takes effect.
        var newFlows = source.WasDiscarded ? Enumerable.Empty<ResourceFlow>() : source.GetCurrentFlows();
        // Runs after revoking and before the new list is recorded.
        _sourceInfluences.RemoveAll(source);

        foreach (var influence in newFlows)
        {
            _sourceInfluences.Add(source, influence);
            influence.Apply(this);
        }
    }

    /// <summary>
    /// Unlike UpdateInfluences, this raises no change notification itself.
    /// </summary>
    public void UpdateGlobalFlows() => UpdateInfluence(GlobalFlows);
}
