/*
 * Builds technology definitions from the "Technologies" sheet and links them into an upgrade
 * graph. A row reader turns each implemented row into a kind, splitting its level code into tier
 * and sublevel and keeping its "Leads To" IDs as plain strings. After every read, all upgrade
 * links are wiped and rebuilt from those IDs, so each kind knows both its possible upgrades and
 * the techs it upgrades. Science cost is not stored but interpolated from per-tier constants on
 * each access.
 */
using Meve.Extensions;
using Meve.Worlds.Services;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.GameData.Effects;
using Slipways.General.Localizations;
using Slipways.Main.Costs;
using Slipways.Main.Empires.Races;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Dorsadex;

namespace Slipways.Main.Technologies
{
  public class TechKind : StackedDataDriven<TechKind>
  {
    // Installation

    /// <summary>
    /// Clears the data for the tech system and resets links between tech kinds.
    /// </summary>
    public new static void ClearData ()
    {
      // Links are reset while All still holds the current kinds, so this runs before the base data
      // is cleared.
      ClearLinks();
      StackedDataDriven<TechKind>.ClearData();
    }

    /// <summary>
    /// Reads and processes data from a specified source, initializing the system and linking upgrades.
    /// </summary>
    /// <param name="sourceID">The unique ID of the data source.</param>
    /// <param name="dataSource">The data source interface containing the information.</param>
    /// <param name="services">The registry containing the global services.</param>
    public new static void ReadFrom (string sourceID, IDataSource dataSource, ServiceRegistry services)
    {
      StackedDataDriven<TechKind>.ReadFrom(sourceID, dataSource, services);

      // LinkUpgrades only appends, so links must be cleared first or a repeated read would add
      // each link twice.
      ClearLinks();
      LinkUpgrades();
    }

    public static string SheetName => "Technologies";

    public static Func<IDataRow, TechKind?> CreateRowReader()
    {
      var parser = DeclarativeEffects.ColumnParser<IEffectActivation>(EffectTypes.All);

      return row =>
      {
        // Rows whose "Implemented?" flag is false produce null instead of a kind.
        if (!row.Bool("Implemented?")) return null;

        // For example, "C3" gives tier 2 and sublevel 3.
        var (tier, sublevel) = ParseLevel(row.String("Level"));

        // UpgradeFor starts empty here and is only filled later by LinkUpgrades.
        return new TechKind(row.String("ID"))
          {
            DisplayName = row.String("Name"),
            Races       = row.RefList<Race>("Races", StackedDataDriven<Race>.All).ToSet(),
            BaseTier    = tier,
            Sublevel    = sublevel,
            Effects     = row.ParseWith("Effects", parser).ToList(),
            LeadsToIds  = row.CommaSeparatedStrings("Leads To").ToList(),
            UpgradeFor  = new List<TechKind>(),
            Tags = row.Has("Tags") ? row.CommaSeparatedStrings("Tags").ToArray() : new string[0],
          };
      };
    }

    private static void ClearLinks()
    {
      foreach (var tech in All.Values)
      {
        tech.UpgradeFor = new List<TechKind>();
        tech.PossibleUpgrades.Clear();
      }
    }

    static void LinkUpgrades()
    {
      foreach (var tech in All.Values)
        foreach (var upgradeID in tech.LeadsToIds)
        {
          // Each link is recorded on both ends: the target lists this tech as a parent, and this
          // tech lists the target as a possible upgrade.
          var upgradeTech = All[upgradeID];
          upgradeTech.UpgradeFor.Add(tech);
          tech.PossibleUpgrades.Add(upgradeTech);
        }
    }

    private static (int tier, int sublevel) ParseLevel (string levelSpec)
    {
      // One letter for the tier, followed by the sublevel.
      var tier     = levelSpec[0] - 'A';
      // Everything after the first character must be an integer; a one-character spec makes this
      // parse fail.
      var sublevel = int.Parse(levelSpec[1..], NumberStyles.Integer, CultureInfo.InvariantCulture);
      return (tier, sublevel);
    }

    // Identity ////////////////////////////////////////////////////////////

    string? DisplayName { get; set; }
    string? ParentTechID { get; set; }

    // Relations; upgrades are complex so we offer these properties as convenience.

    public List<TechKind> PossibleUpgrades { get; private set; } = new List<TechKind>();

    /// <summary>
    /// Kept as IDs because a target may not be read yet; turned into kind references by
    /// LinkUpgrades once reading has finished.
    /// </summary>
    List<string> LeadsToIds { get; set; } = new List<string>();   // Linked upon parsing

    public TechKind(string id) : base(id)
    {
    }

    public override string LName => Localization.L("tech." + ID, DisplayName!);

    public LocalizedString LSName => Localization.LS("tech." + ID, DisplayName!);

    public string LEffectsDescription => DeclarativeEffects.DescribeEffects(Effects);

    // Properties /////////////////////////////////////////////////////////

    public int        BaseTier { get; private set; }   // This is where the cost comes from.
    public int        Sublevel { get; private set; }
    /// <summary>
    /// Recomputed from the constants on every access, so changed constants take effect at once.
    /// </summary>
    public ResourceCost Cost     => TechCostFor(IsUpgrade, BaseTier, Sublevel);

    public List<DeclarativeEffect<IEffectActivation>>
                      Effects    { get; private set; }

    public HashSet<Race> Races  { get; private set; }

    public IReadOnlyList<string> Tags { get; private set; }

    public List<TechKind> UpgradeFor { get; private set; }

    /// <summary>
    /// A kind is an upgrade as soon as at least one tech leads to it; a null list counts as root.
    /// </summary>
    public bool IsUpgrade => (UpgradeFor?.Count ?? 0) > 0;
    public bool IsRoot    => (UpgradeFor?.Count ?? 0) == 0;
    public bool HasUpgrades => PossibleUpgrades != null && PossibleUpgrades.Count > 0;

    static ResourceCost TechCostFor(bool isUpgrade, int tier, int sublevel)
    {
      var tierUpChar = (char)('a' + tier);

      var cl = G.Constants.Float($"tech.cost.{tierUpChar}.low");
      var ch = G.Constants.Float($"tech.cost.{tierUpChar}.high");

      // Sublevel 1 maps to the low cost and 9 to the high one; with low 100 and high 300, sublevel
      // 5 gives 0.5 and a cost of 200. Unclamped, so sublevel 13 extrapolates to 400.
      var pos = (sublevel - 1f) / 8f;
      var cost = Mathf.RoundToInt(Mathf.LerpUnclamped(cl, ch, pos));
      return ResourceCost.Science(cost);
    }
  }
}
