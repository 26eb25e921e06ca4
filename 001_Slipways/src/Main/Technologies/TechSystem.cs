using Meve.Extensions;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Campaigns.Selections;
using Slipways.General;
using Slipways.General.Data;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Technologies.Views;
using Slipways.Toplevel.Governing;
using Slipways.Toplevel.Persistent;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Slipways.Main.Technologies
{

  public class TechSystem : Meve.Worlds.Models.Model
  {
    // Random selection and all

    public TechRandomization Randomization => Element<TechRandomization>();

    // Setup //////////////////////////////////////////////////////////////

    protected override void OnCreate ()
    {
      AddElement(new TechRandomization());
      // Activations are transient, so they are rebuilt from invented techs here and again after a
      // world restore.
      KeepTrackOfActivations();
    }

    protected override void OnInitialize ()
    {
      World.Only<Keepsakes>().Register(this);
    }

    protected override void OnWorldRestored ()
    {
      KeepTrackOfActivations();
    }

    void KeepTrackOfActivations ()
    {
      // Keep all active tech activations synced to invented status.
      foreach (var tech in AllInvented)
        ReactToTechChange(tech);

      World.EventSystem.ListenTo<Meve.Worlds.Models.Model>(
        EventSelector.ThingsOfType<KnownTech>(), Model.Events.AfterChanged, this,
        ReactToTechChange);
    }

    // Game state state

    [Saved] public int TechLevel { get; private set; } = -1;

    // Techs the player knows about or has invented.
    [Saved] Dictionary<TechKind, KnownTech> _techs = new Dictionary<TechKind, KnownTech>();

    /// <summary>
    /// Indicates that the tech system is ready to be used. Technology cannot be invented
    /// until the tech system has initialized itself.
    /// </summary>
    public bool IsReady => _script != null;

    public void SetLogic (GlobalCondition condition)
    {
      _script = G.Scripting.SetupMethodAccess<ScriptAccess>(new ScriptAccess(), condition.PythonObject);

      // Initialize if not yet (set).
      if (TechLevel < 0)
        SetTechLevel(_script!.initialTechLevel());

      TriggerChange();
    }

    #region Tech state

    /// <summary>
    /// Returns the technology object representing the known status of the given technology.
    /// </summary>
    public KnownTech? Tech (TechKind kind) => !_techs.ContainsKey(kind) ? null : _techs[kind];

    /// <summary>
    /// Returns the status of the given technology.
    /// If the technology in question is not know (they never heard about it or forgot), it is
    /// considered unknown and results in <see cref="TechStatus.Unknown"/>.
    /// </summary>
    public TechStatus Status (TechKind kind) => !_techs.ContainsKey(kind) ? TechStatus.Unknown : _techs[kind].Status;

    /// <summary>
    /// Indicates whether the given technology has been invented.
    /// </summary>
    public bool IsInvented (TechKind kind) => Status(kind) == TechStatus.Invented;
    /// <summary>
    /// Throws on an unknown ID.
    /// </summary>
    public bool IsInvented (string techID) => IsInvented(TechKind.All[techID]);

    /// <summary>
    /// Whether the tech has been unlocked or invented.
    /// </summary>
    public bool IsUnlocked (TechKind kind) => Status(kind) >= TechStatus.Unlocked;
    public bool IsUnlocked (string techID) => IsUnlocked(TechKind.All[techID]);

    // Effective tier of a tech, as determined by the script.
    public int EffectiveTier (TechKind kind) => _script!.effectiveTier(kind);

    // The activation of an invented tech, if any.
    public TechActivation? ActivationFor (TechKind kind) => Elements<TechActivation>().FirstOrDefault(a => a.Kind == kind);

    // Enumeration

    /// <summary>
    /// All available technologies.
    /// </summary>
    public IEnumerable<KnownTech> AllInstantiated => _techs.Values;
    public IEnumerable<KnownTech> AllUnlocked => _techs.Values.Where(t => t.Status == TechStatus.Unlocked);
    public IEnumerable<KnownTech> AllInvented => _techs.Values.Where(t => t.Status == TechStatus.Invented);

    // Queries

    /// <summary>
    /// Indicates the range of tier levels for techs that can currently be invented.
    /// </summary>
    public IntRange InventableRange => _script!.inventableRange();

    /// <summary>
    /// Acquires localized information for a given technology level. This is used to show players what level of
    /// technology they will need to invent next, with a few hints on what to expect it to deliver.
    /// </summary>
    /// <param name="level">The level to query information for. This is the player's tech level, not a tech's base level.</param>
    public TechLevelInfo? InfoForLevel(int level)
    {
      var ret = _script!.infoForLevel(level);
      return ret == null ? null : TechLevelInfo.From(ret);
    }

    #endregion

    #region State changes

    /// <summary>
    /// Unlocks a new technology.
    /// The unlocking adds downstream techs as unknown techs, meaning that the player can see descendant techs.
    ///
    /// If the tech has already been unlocked or invented, no updated occurrs (live tech source and kind
    /// should be stable for the lifetime of the game).
    /// </summary>
    /// <param name="kind">The kind of the technology to unlock.</param>
    /// <param name="source">The source of the unlock. For example, the race that offered the technology.</param>
    /// <param name="initial">Whether the tech is a direct, initial unlock by the race.</param>
    /// <returns>The known technology.</returns>
    public KnownTech Unlock (TechKind kind, UnlockSource source, bool initial = false)
    {
      // Both unlocked and invented techs are returned unchanged, so the source and initial flag
      // passed in are ignored for them.
      if (Status(kind) > TechStatus.Unknown)
        return Tech(kind)!;

      // An existing Unknown entry is discarded and replaced, so the new source overrides the one
      // recorded when the tech was spawned.
      Tech(kind)?.Discard();

      var tech = new KnownTech(kind, source, TechStatus.Unlocked);
      tech.IsInitialTech = initial;
      _techs[kind] = tech;
      // The tech is added to the world before its downstream techs are created.
      World.Add(tech);                // Needs to be known before changing tech level.

      // Make all downstream techs known, without unlocking them.
      foreach (var link in tech.DownstreamTechs)
        EnsureExists(link, tech.Source);

      TriggerChange();

      return tech;
    }

    /// <summary>
    /// Forgets a tech for the given tech kind, if it was known before.
    ///
    /// We must always know any techs we invented.
    /// </summary>
    public void Forget (TechKind tk) => Forget(Tech(tk)!);

    public void Forget (KnownTech tech)
    {
      // Invented techs cannot be forgotten; unlocked ones go back to Unknown and keep their map
      // entry.
      if (tech.Status > TechStatus.Unlocked)
        throw new InvalidOperationException($"Technology {tech.Kind} cannot be forgotten, it is '{tech.Status}' now.");

      _techs[tech.Kind].ChangeStatus(TechStatus.Unknown);
      TriggerChange();

      // An inconsistency that cannot be reconciled: we can no longer learn the downstream techs
      // (known until now) because they can only be known when we know their preceding tech.
      // We do not auto-forget them because they might have been independently unlocked by 'spawn'.
    }

    /// <summary>
    /// Forgets all technologies we can possibly know at the moment: all invented and
    /// unlocked ones.
    /// </summary>
    public void Clear()
    {
      // The values are copied before the map is cleared, so discarding does not change the
      // collection being enumerated.
      var invented = AllInstantiated.ToList();
      _techs.Clear();

      foreach (var tech in invented)
        tech.Discard();
    }

    /// <summary>
    /// Makes a particular tech known to the player, without unlocking it.
    /// </summary>
    public void Spawn(TechKind kind, UnlockSource source) =>
      EnsureExists(kind, source);

    /// <summary>
    /// Inventing a technology adds any new techs to the list of known techs.
    /// We don't check validity here, assuming the caller knows and already did.
    /// </summary>
    public void Invent(KnownTech tech)
    {
      // Unknown and already invented techs are both rejected.
      if (tech.Status != TechStatus.Unlocked)
        throw new InvalidOperationException($"Technology {tech.Kind} cannot be invented it is already '{tech.Status}'.");

      tech.ChangeStatus(TechStatus.Invented);
      // The date is set after ChangeStatus has already fired its change event, so listeners of
      // that event still see the previous date.
      tech.InventedOn = World.Only<Empires.Time>().Date;

      // Unlock downstream techs.
      foreach (var link in tech.DownstreamTechs)
        Unlock(link, tech.Source);

      TriggerChange();
    }

    /// <summary>
    /// Quick, don't tell anyone how your new tech was done...
    /// Used for debugging. We "un-invent" and re-correct the game state.
    /// For example, downstream techs will be hidden again.
    /// </summary>
    public void Uninvent(KnownTech tech)
    {
      if (tech.Status != TechStatus.Invented)
        throw new InvalidOperationException($"Technology {tech.Kind} is not invented, it's '{tech.Status}'.");

      tech.ChangeStatus(TechStatus.Unlocked);
      tech.InventedOn = null;

      // Remove downstream techs.
      foreach (var link in tech.DownstreamTechs)
        if (!IsUpgradeReachable(link))
          Forget(Tech(link)!);

      TriggerChange();
    }

    #endregion

    #region State change helpers
    /// <summary>
    /// Ensures that the technology is known by instantiating it inside the research state for this player.
    /// </summary>
    KnownTech EnsureExists(TechKind kind, UnlockSource source)
    {
      // Existing entries are never altered here, whatever their status or source.
      if (_techs.ContainsKey(kind))
        return _techs[kind];

      var tech = new KnownTech(kind, source, TechStatus.Unknown);
      _techs[kind] = tech;

      return World.Add(tech);
    }

    bool IsUpgradeReachable(TechKind kind) => kind.UpgradeFor.Any(rootTech => Status(rootTech) >= TechStatus.Invented);

    #endregion

    #region Logic: Tech level

    /// <summary>
    /// The base tier that the player is required to invent until they can invent higher tier themselves.
    /// </summary>
    public int MinimumTechTier =>
      Math.Min(4, 1 + TechLevel / 2);

    public void SetTechLevel(int newTechLevel)
    {
      // Only a real change raises a change event.
      if (TechLevel != newTechLevel)
      {
        TechLevel = newTechLevel;
        TriggerChange();
      }
    }

    #endregion

    #region Logic: Inventability query logic

    /// <summary>
    /// Calculates inventability status of a technology. This presents the core rule of game technology invention,
    /// where we can restrict tier levels the player can invent and therefore control progress.
    /// </summary>
    /// <param name="tech">The tech to query.</param>
    public Inventability InventabilityStatus(TechKind tech) => _script!.inventability(tech);

    // Inspection

    /// <summary>
    /// Indicates whether the given technology can be invented if you ignore possible
    /// conditions. This is the core functionality that properly takes into account
    /// technology tier levels; the ignored conditions allow callers to skip individual checks.
    /// </summary>
    public Permission CanInvent(TechKind kind, InventabilityConditions ignoredConditions = InventabilityConditions.None) =>
      CanInvent(Tech(kind)!, ignoredConditions);

    public Permission CanInvent(KnownTech tech, InventabilityConditions ignoredConditions = InventabilityConditions.None)
    {
      var perm        = Permission.Yes();
      var inventability = InventabilityStatus(tech.Kind);

      // Check a: The parent tech must be invented.
      if (tech.IsUpgrade && !ignoredConditions.HasFlag(InventabilityConditions.ParentTechInvented) &&
          !tech.Kind.UpgradeFor.Any(parent => Status(parent) == TechStatus.Invented))
        perm = Permission.No(Localization.LS("tech.disabled.upgrade", "This is an upgrade. The right parent technology has to be invented first."));

      // Check b: Discovery: Unknown tech cannot be invented. We did this check at the level of the action, so never
      // show a tooltip for it (or tech.disabled.not_unlocked would be applicable.)
      if (Status(tech.Kind) == TechStatus.Unknown)
        perm = Permission.NoWithNoReason();

      // Check c: Inventability by tech tier levels.
      if (perm && !ignoredConditions.HasFlag(InventabilityConditions.TierRange))
        switch (inventability)
        {
          case Inventability.Available:
            perm = Permission.Yes();
            break;
          case Inventability.Locked:
            perm = Permission.No(Localization.LS("tech.disabled.too_low",
              "Your tech level is too low. You will have to invent lower level technologies before you reach this one."));
            break;
          case Inventability.Skipped:
            perm = Permission.No(Localization.LS("tech.disabled.too_high",
              "Your tech level is too high for this technology. Your scientists have moved on to tackle harder problems."));
            break;
          default:
            throw new InvalidOperationException("Unknown inventability.");
        }

      // Next, allow scripts to adjust the result.
      if (!ignoredConditions.HasFlag(InventabilityConditions.ScriptedModifiers))
      {
        // Every supporting script runs in turn and gets the previous result, so the last one
        // decides.
        foreach (var gc in World.Only<GlobalConditions>().Supporting("modify_invent_permission"))
          perm = G.Scripting.GetMethodOf<Func<TechKind, Inventability, Permission, Permission>>
            (gc.PythonObject, "modify_invent_permission")(tech.Kind, inventability, perm);
      }

      return perm;
    }

    // Keeping track of producible techs

    void ReactToTechChange(Model techModel)
    {
      // Outside a campaign no activations are made, so tech effects never apply there.
      if (World.Only<IGameGovernor>().GameContext != GameContext.PlayingScenario)
        return;

      var tech = (KnownTech) techModel;

      var existingActivation = ActivationFor(tech.Kind);
      var anyChange = true;

      // Only an invented tech has an activation; any other status discards an existing one.
      if (tech.Status == TechStatus.Invented && existingActivation == null)
        AddElement(new TechActivation(tech.Kind));
      else if (tech.Status != TechStatus.Invented && existingActivation != null)
        existingActivation.Discard();
      else
        anyChange = false;

      if (anyChange)
        TriggerChange();
    }

    #endregion

    #region Script access

    public class ScriptAccess
    {
      public Func<int>? initialTechLevel;
      public Func<TechKind, int>? effectiveTier;
      public Func<TechKind, Inventability>? inventability;   // based on tiers
      public Func<IntRange>? inventableRange;            // min-max tier allowed
      public Func<int, IDictionary<object, object>>? infoForLevel;
    }

    ScriptAccess? _script;

    #endregion
  }

}
