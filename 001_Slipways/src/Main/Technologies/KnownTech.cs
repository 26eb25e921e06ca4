using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Newtonsoft.Json;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.Main.Costs;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Empires.Dates;
using Slipways.Main.Empires.Races;
using Slipways.Toplevel.Persistent;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Slipways.Main.Technologies
{
  /// <summary>
  /// An instance of a technology. Represents the player's "knowledge" of a specific tech (kind) at the current stage
  /// or progress of the game, like whether it's unknown, unlocked or already invented.
  /// </summary>
  public class KnownTech : Model
  {
    // Inspection ////////////////////////////////////////////////////////////

    /// <summary>
    /// The kind / fixed configuration of this tech.
    /// </summary>
    [Saved] public TechKind Kind { get; private set; }

    /// <summary>
    /// Whether the tech has been unlocked or invented. We also keep track of techs the player is aware of but where
    /// invention may not be advisable or possible yet.
    /// </summary>
    [Saved] public TechStatus Status { get; private set; }

    /// <summary>
    /// Whether the technology is part of the initial line-up.
    /// </summary>
    [Saved] public bool IsInitialTech { get; set; } = true;

    /// <summary>
    /// Where we got the tech from. For race techs, this is the race.
    /// </summary>
    [Saved] public UnlockSource Source { get; private set; }

    /// <summary>
    /// When did we invent this tech?
    /// </summary>
    [Saved] public GameDate? InventedOn { get; set; }

    // Links to descendants

    [Saved] List<TechKind>? _descendants                             ;
    /// <summary>
    /// A null list is read as no descendants, so callers never see null even before
    /// AssignDescendants has run.
    /// </summary>
    public IEnumerable<TechKind> DescendantTechs => _descendants ?? Enumerable.Empty<TechKind>();
    /// <summary>
    /// Direct descendants come first, then the kind's upgrades; a tech listed in both is yielded
    /// twice, which EnsureExists and Unlock absorb because both return early for an existing entry.
    /// </summary>
    public IEnumerable<TechKind> DownstreamTechs => DescendantTechs.Concat(Kind.PossibleUpgrades);
    public IEnumerable<TechKind> Upgrades        => Kind.PossibleUpgrades;

    // ReSharper disable once UnusedMember.Local, for the serializer.
    KnownTech() { }

    /// <summary>
    /// Initializes the tech as a fresh technology.
    /// </summary>
    /// <param name="kind">The source tech.</param>
    /// <param name="source">Where this tech came from.</param>
    /// <param name="initialStatus">The initial status of the technology.</param>
    public KnownTech(TechKind kind, UnlockSource source, 
      TechStatus initialStatus = TechStatus.Unlocked)
    {
      // Mandatory properties.
      Kind   = kind;
      Source = source;

      Status = initialStatus;
    }

    // Initialization ////////////////////////////////////////////////////////

    /// <summary>
    /// On creation, set up the descendant links of techs that are no longer unknown.
    /// </summary>
    protected override void OnCreate ()
    {
      // Relies on TechStatus ordering Unknown below Unlocked and Invented; only techs that are at
      // least unlocked get a descendant list.
      if (Status > TechStatus.Unknown)
        AssignDescendants();
    }

    /// <summary>
    /// Kept with its tech system, which a game started from the menu carries over.
    /// </summary>
    protected override void OnInitialize ()
    {
      World.Only<Keepsakes>().Register(this);
    }

    // Convenience passthroughs

    public string    LName              => Kind.LName;
    public int       BaseTier           => Kind.BaseTier;
    public IReadOnlyList<string>
                     Tags               => Kind.Tags;
    /// <summary>
    /// Both tier and inventability are computed by the script set through TechSystem.SetLogic, so
    /// reading them before that call throws.
    /// </summary>
    public int       EffectiveTier      => World.Only<TechSystem>().EffectiveTier(Kind);
    public Inventability
                     Inventability      => World.Only<TechSystem>().InventabilityStatus(Kind);

    public bool      IsRoot             => Kind.IsRoot;
    public bool      IsUpgrade          => Kind.IsUpgrade;
    public bool      HasUpgrades        => Kind.HasUpgrades;
    public bool      IsInvented             => Status == TechStatus.Invented;

    public ResourceCost BaseCost     => Kind.Cost;
    /// <summary>
    /// Global modifiers run first on a compound cost; the result is cut down to its science part
    /// only, and then every discount is applied in turn, each to the output of the previous one.
    /// </summary>
    public ResourceCost CurrentCost  =>
      GlobalCostModifiers.ApplyOnce(this, new CompoundCost(BaseCost))
        .Pipe(c => ResourceCost.Science(c.Science))
        .Pipe(c => GetDiscounts().Aggregate(c,
          (ResourceCost c, Discount discount) => discount.Apply(c)));

    /// <summary>
    /// Retrieves all discounts that apply to this technology.
    /// </summary>
    /// <returns>A collection of discounts that apply to this tech.</returns>
    public IEnumerable<Costs.Discount> GetDiscounts()
    {
      // The source discount always comes before the scripted ones, which affects the result if
      // discounts do not commute.
      if (Source.GetTechnologyDiscount(World) is {} discount)
        yield return discount;

      // Each condition that supports "tech_discount" is asked for this kind; a null result means
      // no discount and is filtered out.
      var scriptedDiscounts =
        World.Only<GlobalConditions>().Supporting("tech_discount")
          .Select(gc =>
            gc.GetMethod<Func<TechKind, Costs.Discount>>("tech_discount")(Kind))
          .NotNull();

      foreach (var d in scriptedDiscounts)
        yield return d;
    }

    /// <summary>
    /// Indicates whether a technology can be invented, based on its current status and research conditions.
    /// </summary>
    /// <returns>A Permission object indicating whether the technology can be invented.</returns>
    public Permission CanBeInvented(bool includeCost = true)
    {
      // Tier, parent and script checks come first; the cost check below can only turn a yes into a
      // no, never the other way round.
      var perm = World.Only<TechSystem>().CanInvent(this, InventabilityConditions.None);

      if (perm && includeCost && !CurrentCost.IsAffordable(World.Only<Empires.Empire>()))
        perm = perm.Disallow(Localization.LS("tech.disabled.no_science", null));

      return perm;
    }

    // Functions

    public void AssignDescendants()
    {
      // Every call replaces the list with a new empty one, so any earlier descendant links are
      // dropped.
      _descendants = new List<TechKind>();
    }

    internal void ChangeStatus(TechStatus status)
    {
      // Descendants are assigned before the status changes so that listeners fired by
      // TriggerChange already see them.
      if (status > TechStatus.Unknown) AssignDescendants();
      Status = status;
      // TechSystem listens to AfterChanged on KnownTech models to create or discard the tech's
      // activation.
      TriggerChange();
    }
  }

  /// <summary>
  /// Identifies the source of an unlocked technology.
  /// </summary>
  [Serializable]
  public class UnlockSource
  {
    [JsonProperty] Race? _race;

    // ReSharper disable once UnusedMember.Local
    UnlockSource() { }

    /// <summary>
    /// Source is a specific race.
    /// </summary>
    public static UnlockSource FromRace(Race race)
    {
      // Only race sources carry a race; scenario and event sources both leave it null and cannot
      // be told apart.
      if (race == null) throw new ArgumentException("Race cannot be null.");
      return new UnlockSource { _race = race };
    }

    /// <summary>
    /// Source is a scenario.
    /// </summary>
    public static UnlockSource FromScenario() => new UnlockSource();

    /// <summary>
    /// Source is a random event.
    /// </summary>
    public static UnlockSource FromEvent() => new UnlockSource();

    /// <summary>
    /// The race it came from, if the source is a race.
    /// </summary>
    public Race? Race => _race;

    /// <summary>
    /// Indicates whether the source is a race.
    /// </summary>
    public bool IsFromRace => _race != null;

    /// <summary>
    /// Indicates whether the source is the given race.
    /// </summary>
    public bool IsFrom(Race race) => _race == race;

    // Aspects

    /// <summary>
    /// Picks an icon that relates to the source of a tech.
    /// </summary>
    [JsonIgnore] public Sprite SourceIcon =>
      _race != null ? _race.Assets.miniFace : G.IconResolver.Resolve("icon_slipgate");

    /// <summary>
    /// Text that represents the tech source.
    /// </summary>
    [JsonIgnore] public LocalizedString? Text =>
      _race != null ? Localization.LS("tech.unlock_source.race", "from {1}", _race.LReference) : null;

    /// <summary>
    /// Applies any discounts to new techs unlocked by this race (if any).
    /// </summary>
    public Discount? GetTechnologyDiscount (World world)
    {
      // Only race sources can give a discount; all other sources return null.
      if (_race != null)
      {
        var member      = world.Only<Council>().Member(_race);
        // The constant defaults to 0, so a race with no configured discount gives none.
        var discountPct = G.Constants.Float(Empires.Conds.Effects.GlobalBonus.
          PropTechDiscountsFor(_race), 0f);

        if (discountPct > 0)
        {
          var lName = Localization.LS("tech.racial_discount",
            "Discounted {1}% because the {2} respect you",
            (int) (discountPct * 100), member!.Race.LReference);

          return new Discount("race", lName, discountPct);
        }

        return null;
      }

      return null;
    }
  }
}
