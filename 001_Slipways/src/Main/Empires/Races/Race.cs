/*
 * Defines an alien race loaded from the "Races" data sheet. The row reader looks up the race's
 * asset prefab, attaches its SWRaceAssets and binds a rule script from the "Rule Object" column.
 * Level rewards are requested from that script's rewardForLevel the first time they are needed and
 * then cached. Display text runs through localization and is tinted with the race's text colour.
 */
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Elements;
using Meve.Worlds.Services;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.General.Modding.API;
using Slipways.General.Strings;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Scripts;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Dorsadex;

namespace Slipways.Main.Empires.Races
{
  public class Race : StackedDataDriven<Race>
  {
    /// <summary>
    /// Every race in AllList counts as playable; there is no filtering.
    /// </summary>
    public static IReadOnlyList<Race> AllPlayable => Race.AllList;

    public class Script
    {
      public Func<int, object> rewardForLevel;
    }

    private Race(string id) : base(id) { }
    public const int MaxLevel = 7;

    public override string LName => Localization.L("race." + ID, Name);
    private string Name { get; set; }

    public SWRaceAssets Assets { get; private set; }
    public List<PerkKind> Perks { get; } = new List<PerkKind>();

    public static string SheetName { get; } = "Races";
    public static Func<IDataRow, Race> CreateRowReader(ServiceRegistry services)
    {
      var scripting = services.Get<ScriptingService>();
      return row =>
      {
        // The fallback resource path is built from the row ID converted by ToUpperCamel and placed
        // under "Aliens/".
        var assetPackPath = $"Aliens/{DataRowCommonParsing.ID(row).ToUpperCamel()}Assets";
        var id = DataRowCommonParsing.ID(row);
        var prefab = G.Assets.FindBundledOrLoadResource<GameObject>(AssetKind.RaceAssets, id, assetPackPath);
        if (prefab == null)
        {
          Debug.LogWarning($"Asset pack for race '{DataRowCommonParsing.ID(row)}' not found at 'race_{id}' or '{assetPackPath}'.");
          // A race whose asset prefab cannot be found produces a warning, and the reader returns
          // null instead of a Race.
          return null;
        }

        var assets = prefab.GetComponent<SWRaceAssets>();

        return new Race(DataRowCommonParsing.ID(row))
        {
          Name = DataRowCommonParsing.String(row, "Name"),
          Assets = assets,
          Rules = ColumnTypes.Script(row, "Rule Object", scripting, new Script()),
        };
      };
    }

    public Script Rules { get; private set; }

    /// <summary>
    /// The localized name, tinted with the race's text colour and wrapped in asterisks.
    /// </summary>
    public override string LReference => $"*{LName.WithColor(Assets.textColor)}*";

    private LevelReward[] _rewards;
    public IEnumerable<LevelReward> AllLevelRewards
    {
      get
      {
        // Evaluated once on first access; later calls reuse the cached array.
        _rewards = _rewards ?? FetchRewards().ToArray();
        return _rewards;
      }
    }

    public LevelReward RewardFor(int level)
    {
      return AllLevelRewards.FirstOrDefault(r => r.Level == level);
    }

    private IEnumerable<LevelReward> FetchRewards()
    {
      // Asks for levels 1 through 6; MaxLevel itself (7) is never queried. Levels for which the
      // script returns null get no reward.
      for (int lv = 1; lv < MaxLevel; lv++)
      {
        var reward = Rules.rewardForLevel(lv);
        if (reward != null)
        {
          yield return new LevelReward(lv, reward);
        }
      }
    }
  }

}
