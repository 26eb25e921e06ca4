/*
 * Wraps a scripted rule that, while active, applies global effects and supplies display info for
 * the empire. Reinitialize evaluates the saved Expression through the scripting service, maps the
 * resulting object's methods onto a Script and binds them to this condition; IsReady guards the
 * members that need that setup. The active flag is saved on its own, so a condition activated
 * before its script is ready gets its activate call and effects on the next Reinitialize. Each
 * AfterChanged event it hears re-syncs the applied effects and, when resource flows are among
 * them, asks the Stock to rebuild global flows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve.Randomizing;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.Lists;
using Slipways.General.UI;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Scripts;
using Slipways.Toplevel.Governing;

namespace Slipways.Main.Empires.Conds;

/// <summary>
/// Display data returned by a script's info function; Info fills in Source before handing it out.
/// </summary>
public class CondInfo
{
    public GlobalCondition Source { get; set; }
    public string Icon { get; set; }
    public bool Important { get; set; }
    public int Priority { get; set; }
    public bool Hidden { get; set; }
    public string ShortText { get; set; }
    public string MediumText { get; set; }
    public string FullDescription { get; set; }
    public object Tooltip { get; set; }
    public Action WhenClicked { get; set; }
    /// <summary>
    /// Important adds 1000, so an important entry with Priority 5 scores 1005 and ranks above an
    /// unimportant one with Priority 999.
    /// </summary>
    public int Importance => (Important ? 1000 : 0) + Priority;
}

public class GlobalCondition : Element<GlobalConditions>
{
    [Saved]
    public string Expression { get; private set; }

    [Saved]
    public bool IsActive { get; private set; }

    /// <summary>
    /// Effects currently applied to the world; ReapplyEffects diffs the script's latest list
    /// against this so each effect is applied or reverted once.
    /// </summary>
    private List<IAppliedGlobalEffect> _currentlyAppliedEffects = new();

    public bool IsReady => PythonObject != null && ConditionScript != null;

    public object PythonObject { get; private set; }

    public Script ConditionScript { get; private set; }

    private GlobalCondition()
    {
    }

    public GlobalCondition(string scriptExpression)
    {
        Expression = scriptExpression;
    }

    /// <summary>
    /// Requires Reinitialize to have run first; unlike Info it checks neither IsActive nor IsReady.
    /// </summary>
    public string LDescription => ConditionScript.info()?.FullDescription;

    public CondInfo Info
    {
        get
        {
            if (!IsActive || !IsReady) return null;
            var info = ConditionScript.info();
            if (info != null) info.Source = this;
            return info;
        }
    }

    /// <summary>
    /// Slots filled from the script object by SetupMethodAccess. Optional slots keep their defaults
    /// when absent: activate and deactivate do nothing and info returns null, while effects and
    /// realtimeUpdate stay null and are checked before use. bind has no default and Reinitialize
    /// calls it unconditionally.
    /// </summary>
    public class Script
    {
        public Action<IModel> bind;

        [OptionalRule] public Action activate = () => { };

        [OptionalRule] public Action deactivate = () => { };

        [OptionalRule] public Func<IList> effects;

        [OptionalRule] public Func<CondInfo> info = () => null;

        [OptionalRule] public Action<float> realtimeUpdate;
    }

    protected override void OnCreate()
    {
        Reinitialize();
    }

    public void Reinitialize()
    {
        var scripting = Services.Get<ScriptingService>();

        // The resulting object is also what GetMethod queries by name later.
        PythonObject = scripting.RunCommand(Expression);

        ConditionScript = scripting.SetupMethodAccess(new Script(), PythonObject);

        ConditionScript.bind(this);

        // Restores an already active condition without raising ActiveStatusChanged; the flag came
        // from saved state or from an Activate call made while not ready.
        if (IsActive)
        {
            ConditionScript.activate();
            ReapplyEffects();
        }

        if (ConditionScript.realtimeUpdate != null)
        {
            AddElement(new RealtimeConditionRunner(ConditionScript.realtimeUpdate));
        }

        // Subscribing before TriggerChange lets the change raised next reach WhenChanged and apply
        // the effects.
        ListenTo(Meve.Worlds.Models.Model.Events.AfterChanged, WhenChanged);
        TriggerChange();
    }

    /// <summary>
    /// Registrations are owned by this condition, which lets Deactivate remove them all in one
    /// call.
    /// </summary>
    public void ReactTo(Trigger trigger, Action<Dictionary<string, object>> callback, short priority = 500)
    {
        World.Only<Triggering>().RespondTo(trigger, callback, this, priority);
    }

    /// <summary>
    /// Derived only from the game seed and the tag, so the same tag within one game gets an
    /// identically seeded generator.
    /// </summary>
    public IRNG RNG(string tag)
    {
        var seed = World.Only<IGameGovernor>().GameSeed;
        return Randomness.SeededRNG(seed, tag);
    }

    /// <summary>
    /// Keyed by method name alone; the object cached for a name is whatever the first lookup of
    /// that name returned.
    /// </summary>
    public Dictionary<string, object> _methodCache = new();

    public void Activate()
    {
        // The flag is set even when not ready so Reinitialize can finish activation later; the
        // event fires only when the script's activate actually ran.
        if (IsActive) return;
        IsActive = true;
        if (!IsReady) return;
        ConditionScript.activate();
        Trigger(Events.ActiveStatusChanged, (this, true));
        TriggerChange();
    }

    public void Deactivate()
    {
        if (!IsActive) return;
        IsActive = false;
        if (!IsReady) return;
        // Drops every trigger response registered through ReactTo before the script's own
        // deactivate runs.
        World.EventSystem.RemoveAllListenersBetween(World.Only<Triggering>(), this);
        ConditionScript.deactivate();
        Trigger(Events.ActiveStatusChanged, (this, false));
        // TriggerChange reaches WhenChanged, where GetEffects now returns nothing because IsActive
        // is false, so every applied effect is reverted.
        TriggerChange();
    }

    public void DeactivateAndKill()
    {
        Deactivate();
        ParentModel.Kill(this);
    }

    public T GetMethod<T>(string methodName)
    {
        if (_methodCache.ContainsKey(methodName))
            return (T)_methodCache[methodName];

        var result = G.Scripting.GetMethodOf<T>(PythonObject, methodName);
        _methodCache[methodName] = result;
        return result;
    }

    private void WhenChanged()
    {
        ReapplyEffects();

        if (GetEffects().OfType<ResourceFlow>().Any())
        {
            World.Only<Stock>().UpdateGlobalFlows();
        }
    }


    public IEnumerable<IGlobalEffect> GetEffects()
    {
        // Inactive or unset conditions contribute nothing; a missing effects function or a null
        // list also yields an empty sequence.
        if (!IsActive || !IsReady) return Enumerable.Empty<IGlobalEffect>();
        // Cast throws during enumeration if the script returns an item that is not an
        // IGlobalEffect.
        var effects = ConditionScript.effects?.Invoke()?.Cast<IGlobalEffect>();
        return effects ?? Enumerable.Empty<IGlobalEffect>();
    }

    public void ReapplyEffects()
    {
        var newEffects = GetEffects().OfType<IAppliedGlobalEffect>().ToList();

        // Existing entries matching a new one by IsSame are kept; unmatched old entries are
        // reverted, and unmatched new ones are applied and stored.
        _currentlyAppliedEffects.Sync(newEffects, (e1, e2) => e1.IsSame(e2),
            disposeFn: e => e.Revert(this),
            createFn: e =>
            {
                e.Apply(this);
                return e;
            });
    }

    public override string ToString()
    {
        return $"Cond:{Expression}";
    }

    public static class Events
    {
        public static readonly Event<(GlobalCondition, bool)> ActiveStatusChanged = new("ActiveStatusChanged");
    }
}
