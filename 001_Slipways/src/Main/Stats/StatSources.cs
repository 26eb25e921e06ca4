/*
 * Builds the UI blocks for the statistics screen's sector, scoring, summary and domain tabs. Each
 * public tab factory pairs a priority and a localized title with a generator method. Each
 * generator takes the World and lazily yields headings, table rows, dividers and spacers.
 * Generators read single world objects through Only<T> (Empire, Scoring, IGameGovernor,
 * NodeIndexer, Stock) and enumerate planets, structures and trade routes when the sequence is
 * iterated, so the output reflects the world at that moment. The summary and domain tabs both
 * group planets of level 0 or more by kind and format level counts with PlanetLevelString. The
 * domain tab chains the planet table and the structure table.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds;
using Slipways.General.GameData.Seeds;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Empires.Indexing;
using Slipways.Main.Empires.Scores;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Routes;
using Slipways.Main.Things.Structures;
using Slipways.Toplevel.Governing;
using Slipways.Toplevel.Preps.Views.Briefings;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Stats;

public static class StatSources
{
    /// <summary>
    /// Resource IDs in this set are left out of both the per-resource production list and the
    /// production total on the summary tab, and so also out of the traded-resources ratio.
    /// </summary>
    private static readonly HashSet<string> ExcludedProduction = new() {"$", "S", "H", "?", "I", "progress"};

    /// <summary>
    /// Structure kind IDs listed here are dropped before grouping in GenerateStructureInfo. The set
    /// starts empty, so only the kind's unlisted rule hides a kind.
    /// </summary>
    private static readonly HashSet<string> SkippedStructures = new();

    /// <summary>
    /// Produces extra text for one kind's group of structures, which is placed in the level column
    /// of that kind's row.
    /// </summary>
    private delegate string StructureInfoGenerator(IEnumerable<Structure> structures);
    
    /// <summary>
    /// Keyed by structure kind ID. A kind with an entry gets the generator's output at position
    /// 0.58 in its structure row.
    /// </summary>
    private static readonly Dictionary<string, StructureInfoGenerator> SpecialInfoStructures = new()
    {
        { "lab", LabInfo }
    };
    
    /// <summary>
    /// The generator is passed as a method group and is only run with a World when the tab's
    /// content is built.
    /// </summary>
    public static StatSource ScoringTab(short priority) => 
        new(priority, Localization.LS("menus.tab.scoring"), GenerateScoringTab);
    
    public static StatSource DomainTab(short priority) => 
        new(priority, Localization.LS("menus.tab.domain", "Domain"), GenerateDomainTab);
    
    public static StatSource SummaryTab(short priority) => 
        new(priority, Localization.LS("menus.tab.summary", "Summary"), GenerateSummaryTab);
    
    public static StatSource SectorTab(short priority) => 
        new(priority, Localization.LS("menus.tab.sector", "Sector"), GenerateSectorTab);

    /// <summary>
    /// Emits the sector heading and the seed as copyable text, then one briefing container per
    /// mutator. A single "no quirks" line appears instead when the sector has no mutators.
    /// </summary>
    public static IEnumerable<IUIBlock> GenerateSectorTab(World world)
    {
        SectorSpec sector = world.Only<Empire>().GameConfig.Sector;
        yield return new BText(
            Localization.LS("map.sector").ToString().ToUpperInvariant(), 
            style: TextStyle.SmallCenteredHeading
        );

        yield return Block.Space(-8);

        yield return new BCopyableText(sector.Seed); 

        yield return Block.Space(10);

        if (sector.Mutators.Count == 0)
            yield return new BText(Localization.L("menus.sector.no_quirks"), style: TextStyle.SmallCenteredHeading);

        foreach (var mut in sector.Mutators)
        {
            // Each container opened here is closed by the Block.End below, so the header and
            // description text land inside it.
            yield return BriefingBlocks.ItemContainer(new UnityEngine.Color(0.12f, 0.10f, 0.20f));
            string name = mut.LabelWithModifier(true).WithColor(UnityEngine.Color.white).Uppercase();
            yield return new BText(name, prefabOverride: "BlkBriefingItemHeader");
            yield return new BText(mut.Description);
            yield return Block.End();
        }

        yield return new BDumb("BlkStatisticsEndCap");
    }

    /// <summary>
    /// Scoring rows come first, then the big score block built from the Scoring totals and the
    /// configured difficulty.
    /// </summary>
    public static  IEnumerable<IUIBlock> GenerateScoringTab(World world)
    {
        yield return Block.Space(-8);

        foreach (var b in GenerateScoringRows(world)) yield return b;

        var (totalScore, rank) = world.Only<Scoring>().GetTotals(1);
        DifficultyLevel d       = world.Only<IGameGovernor>().GameConfig.Difficulty;
        
        yield return Block.Space(25);
        yield return new BBigScore(totalScore, rank, d, world.Only<Scoring>().ScoringGameMode);
    }

    /// <summary>
    /// Emits a header and divider, then one row plus divider per scoring rule. A rule whose
    /// GetScore returns null is skipped with no divider. A kind other than Addition or Multiplier
    /// yields only a divider.
    /// </summary>
    public static IEnumerable<IUIBlock> GenerateScoringRows(World world)
    {
        var scoring = world.Only<Scoring>();
        
        var head = BTableRow.Make()
            .SetStyle("header")
            .AddLeft(0.02f, Localization.LS("menus.stats.score_category", "Category"))
            .AddRight(0.98f, Localization.LS("menus.stats.score_points", "Points"));
        yield return head;
        yield return new BRowDivider();

        foreach (var rule in scoring.ScoringRules)
        {
            var ruleScore = rule.GetScore();
            if (ruleScore == null) continue;
            
            if (ruleScore.Kind == ScoreKind.Addition)
            {
                // The value is truncated to int. For example, 12.7 shows as "12:star:", or as
                // "12/20:mission:" when a cap of 20 is set.
                string displayValue = $"{(int) ruleScore.Value}:star:";
                if (ruleScore.Cap is {} cap)
                {
                    displayValue = $"{(int) ruleScore.Value}/{cap}:mission:";
                }
                // ruleScore is declared inside the loop, so each tooltip lambda captures its own
                // score. The source description is read when the tooltip callback runs.
                var row = BTableRow.Make()
                    .AddLeft(0.02f, ruleScore.Title)
                    .AddCentered(0.6f, ruleScore.Description)
                    .AddRight(0.98f, displayValue)
                    .Tooltip(() => ruleScore.Source.Description);
                yield return row;
                
            } else if (ruleScore.Kind == ScoreKind.Multiplier)
            {
                var row = BTableRow.Make()
                    .AddCentered(0.5f, ruleScore.Description)
                    .Tooltip(() => ruleScore.Source.Description);
                yield return row;
            }

            yield return new BRowDivider();
        }
    }

    /// <summary>
    /// Builds four summary rows (planets, production, income and happiness, traded resources), each
    /// followed by a divider.
    /// </summary>
    public static IEnumerable<IUIBlock> GenerateSummaryTab(World world)
    {
        var head = BTableRow.Make()
            .SetStyle("header")
            .AddLeft(0.02f, Localization.LS("menus.stats.score_category", "Category"))
            .AddRight(0.98f, Localization.LS("menus.stats.total", "Total"));
        yield return head;
        yield return new BRowDivider();
        
        
        
        // Planets with a negative level are excluded here, matching the planet table on the domain
        // tab.
        var planetData = world.All<Planet>().Where(p => p.Level >= 0)
            .GroupBy(p => p.Kind)
            .OrderBy(group => group.Key.LName)
            .ToList();

        // Counts planets per level across all kinds. GetOr supplies 0 for a level not seen yet.
        var byLevel = new Dictionary<int, int>();
        int totalPlanets = 0;
        foreach (var group in planetData)
        {
            foreach (var p in group)
            {
                byLevel[p.Level] = byLevel.GetOr(p.Level, 0) + 1;
                totalPlanets++;
            }
        }

        // With default arguments there is no count suffix and the link prefix is empty. Two
        // level-0 planets and one level-2 planet give "2:lv0:" and "1:lv2:" joined by " +", each
        // linked as "/lv=N", then " :arrow: 3" is appended here. With no planets the whole string
        // becomes "0".
        string levelString = PlanetLevelString(byLevel);
        levelString += $" :arrow: {totalPlanets}";
        if (totalPlanets == 0) levelString = "0";
        
        yield return BTableRow.Make()
            .AddLeft(0.02f, Localization.LS("scoring.planets"))
            .AddRight(0.98f, levelString);
        
        yield return new BRowDivider();
        
        
        
        // Collects only resources with positive total production from the NodeIndexer.
        var pairs = new List<(Resource resource, int value)>();
        foreach (var res in Resource.AllList)
        {
            if (ExcludedProduction.Contains(res.ID)) continue;

            int totalProduction = world.Only<NodeIndexer>().TotalProduction(res);
            if (totalProduction > 0)
                pairs.Add((res, totalProduction));
        }
        // The comparator subtracts first from second, so the list ends up sorted from highest to
        // lowest production.
        pairs.Sort((i1, i2) => i2.value - i1.value);

        // Each entry is the amount followed by the resource between colons, with no separator.
        // Values 5 and 3 give both entries, then " :arrow: 8".
        string prodString = pairs
            .Select(p => $"{p.value}:{p.resource}:")
            .JoinToString("");
        
        int totalProd = pairs.Sum(p => p.value);
        prodString += $" :arrow: {totalProd}";

        if (totalProd == 0) prodString = "0";
        
        yield return BTableRow.Make()
            .AddLeft(0.02f, Localization.LS("scoring.production", "Production"))
            .AddRight(0.98f, prodString);
        
        yield return new BRowDivider();
        
        
        
        var stock       = world.Only<Stock>();
        int moneyIncome = stock.Income(Resource.Cash);
        int sciIncome   = stock.Income(Resource.Science);
        int happiness   = stock.Happiness;

        // A zero income produces an empty string and is dropped by the filter below. Happiness is
        // always included, so the joined string is never empty.
        string moneyString = moneyIncome != 0 ? $"[[delta:{moneyIncome}$]]" : "";
        string sciString   = sciIncome != 0   ? $"[[delta:{sciIncome}S]]"     : "";

        string happyStr = ($"{happiness}%:H:").WithColor(Resource.Happiness.TextColor);

        string incomeString = new[] { moneyString, sciString, happyStr }
            .Where(s => s != "")
            .JoinToString("<space=1em>");
    
        yield return BTableRow.Make()
            .AddLeft(0.02f, Localization.LS("scoring.income_happiness", "Income and happiness"))
            .AddRight(0.98f, incomeString, offset: 3);
        yield return new BRowDivider();
        
        
        // Compares the number of TradeRoute objects against the production total computed above,
        // for example "4/8".
        var tradedResources = world.All<TradeRoute>().Count();
        string tradedString = $"{tradedResources}/{totalProd}";
        
        yield return BTableRow.Make()
            .AddLeft(0.02f, Localization.LS("scoring.traded_resources", "Traded resources"))
            .AddRight(0.98f, tradedString);
        yield return new BRowDivider();
        
        yield return new BDumb("BlkStatisticsEndCap");
    }

    /// <summary>
    /// Planet table, a spacer, structure table, then the end cap. Either table may yield nothing.
    /// </summary>
    public static IEnumerable<IUIBlock> GenerateDomainTab(World world)
    {
        foreach (var b in GeneratePlanetInfo(world)) yield return b;
        yield return Block.Space(10);
        foreach (var b in GenerateStructureInfo(world)) yield return b;

        yield return new BDumb("BlkStatisticsEndCap");
    }

    /// <summary>
    /// Yields nothing at all, not even its label or total row, when no planet has level 0 or more.
    /// </summary>
    public static IEnumerable<IUIBlock> GeneratePlanetInfo(World world)
    {
        var data = world.All<Planet>().Where(p => p.Level >= 0)
            .GroupBy(p => p.Kind)
            .OrderBy(group => group.Key.LName)
            .ToList();
        if (data.Count == 0) yield break;
        
        
        yield return new BSplitLabel(Localization.LS("menus.tab.planets", "Planets"));
        yield return Block.Space(10);

        var head = BTableRow.Make()
            .SetStyle("header")
            .AddLeft(0.02f, Localization.LS("menus.stats.planet_type", "Type"), offset: 34)
            .AddRight(0.66f, Localization.LS("menus.stats.count", "Count"))
            .AddRight(0.83f, Localization.LS("menus.stats.upkeep", "Upkeep"))
            .AddRight(0.98f, Localization.LS("menus.stats.income", "Income"));
        yield return head;
        yield return new BRowDivider();
        
        var byLevel = new Dictionary<int, int>();
        var byLevelTotals = new Dictionary<int, int>();
        int totalIncome = 0, totalUpkeep = 0;
        foreach (var group in data)
        {
            var kind = group.Key;
            // The kind ID feeds both this jump link and the icon name "planet_" plus ID.
            string linkedName = "<link=\"jump/planets_of_kind/" + kind.ID + "\">" + kind.LName + "</link>";
            var row = BTableRow.Make()
                .AddLeft(0.02f, icon: "planet_" + kind.ID)
                .AddLeft(0.02f, linkedName, offset: 34);
            
            int income = 0, upkeep = 0;
            // byLevel is reused for each kind and cleared first. Its counts are folded into
            // byLevelTotals after the kind's planets are counted, so the total row covers all
            // kinds.
            byLevel.Clear();
            foreach (var p in group)
            {
                // Only PlanetTrade flows add to income and only PlanetUpkeep flows add to upkeep.
                // Deltas are summed with their own sign, and other categories are ignored.
                foreach (var flow in p.GetCurrentFlows())
                {
                    if (flow.category == FlowCategory.PlanetTrade)
                        income += flow.delta;
                    else if (flow.category == FlowCategory.PlanetUpkeep)
                        upkeep += flow.delta;
                }

                byLevel[p.Level] = byLevel.GetOr(p.Level, 0) + 1;
            }

            foreach (var (key, value) in byLevel)
            {
                byLevelTotals[key] = byLevelTotals.GetOr(key, 0) + value;
            }

            totalIncome += income;
            totalUpkeep += upkeep;
            
            // Level links extend the kind's jump path, for example "jump/planets_of_kind/ID/lv=1".
            string levelString = PlanetLevelString(byLevel, false, "jump/planets_of_kind/" + kind.ID);
            // The count sums every level. The level string only shows levels 0 to 4, so the two
            // can differ if a higher level exists.
            int count = byLevel.Values.Sum();
            row.AddRight(0.58f, levelString);
            row.AddRight(0.66f, count.ToString(CultureInfo.InvariantCulture));
            row.AddRight(0.83f, $"[[delta:{upkeep}$]]");
            row.AddRight(0.98f, $"[[delta:{income}$]]");
            
            yield return row;
            yield return new BRowDivider();
        }
        
        // The total row has no left label. Its columns line up with the header positions 0.58,
        // 0.66, 0.83 and 0.98.
        int totalLevelCount = byLevelTotals.Values.Sum();
        var totalRow = BTableRow.Make()
            .SetStyle("total")
            .AddRight(0.58f, PlanetLevelString(byLevelTotals, false, "jump/all_planets"))
            .AddRight(0.66f, totalLevelCount.ToString(CultureInfo.InvariantCulture))
            .AddRight(0.83f, $"[[delta:{totalUpkeep}$]]")
            .AddRight(0.98f, $"[[delta:{totalIncome}$]]");
        yield return totalRow;
    }

    /// <summary>
    /// Walks the labs in EstablishedOn order. For each, it takes the first need whose AskingFor is
    /// null and, if that need has MetWith set, appends a jump link showing that item's ID icon.
    /// Labs without such a met need add nothing, and no labs give an empty string.
    /// </summary>
    private static string LabInfo(IEnumerable<Structure> structures)
    {
        string res = "";
        foreach (var structure in structures.OrderBy(s => s.EstablishedOn))
        {
            var question = structure.Needs.FirstOrDefault(n => n.AskingFor == null);
            if (question?.MetWith is {} metWith)
            {
                res += "<link=\"jump/labs/" + metWith.ID + "\">:" + metWith.ID + ":</link>";
            }
        }
        return res;
    }

    /// <summary>
    /// Same layout as the planet table, but without per-level counts. Rows are grouped by structure
    /// kind and sorted by localized name.
    /// </summary>
    public static IEnumerable<IUIBlock> GenerateStructureInfo(World world)
    {
        var data = world.All<Structure>().Where(p => !SkippedStructures.Contains(p.Kind.ID))
            .GroupBy(p => p.Kind)
            .OrderBy(group => group.Key.LName)
            .ToList();
        if (data.Count == 0) yield break;
        
        
        yield return new BSplitLabel(Localization.LS("menus.tab.structures", "Structures"));
        yield return Block.Space(10);
        
        var head = BTableRow.Make()
            .SetStyle("header")
            .AddLeft(0.02f, Localization.LS("menus.stats.structure_type", "Type"), offset: 34)
            .AddRight(0.66f, Localization.LS("menus.stats.count", "Count"))
            .AddRight(0.83f, Localization.LS("menus.stats.upkeep", "Upkeep"))
            .AddRight(0.98f, Localization.LS("menus.stats.income", "Income"));
        yield return head;
        yield return new BRowDivider();

        int totalIncome = 0, totalUpkeep = 0, totalCount = 0;
        foreach (var group in data)
        {
            var kind = group.Key;
            // Unlisted kinds are skipped before their structures are counted, so they are missing
            // from the totals as well as from the rows.
            if (kind.Rules.unlisted(kind)) continue;
            
            string linkedName = "<link=\"jump/structures_of_kind/" + kind.ID + "\">" + kind.LName + "</link>";
            var row = BTableRow.Make()
                .AddLeft(0.02f, icon: "structure_" + kind.ID)
                .AddLeft(0.02f, linkedName, offset: 34);

            int income = 0, upkeep = 0, count = 0;
            foreach (var s in group)
            {
                // Only StructureTrade and StructureUpkeep flows are summed; other categories are
                // ignored.
                foreach (var flow in s.GetCurrentFlows())
                {
                    if (flow.category == FlowCategory.StructureTrade)
                        income += flow.delta;
                    else if (flow.category == FlowCategory.StructureUpkeep)
                        upkeep += flow.delta;
                }

                count++;
                totalCount++;
            }

            totalIncome += income;
            totalUpkeep += upkeep;
            
            row.AddRight(0.66f, count.ToString(CultureInfo.InvariantCulture));
            row.AddRight(0.83f, $"[[delta:{upkeep}$]]");
            row.AddRight(0.98f, $"[[delta:{income}$]]");

            // The special info is added after the numeric columns but placed at 0.58, left of the
            // count column.
            if (SpecialInfoStructures.ContainsKey(kind.ID))
            {
                string info = SpecialInfoStructures[kind.ID].Invoke(group);
                row.AddRight(0.58f, info);
            }
            
            yield return row;
            yield return new BRowDivider();
        }
        
        // Unlike the planet table, the structure total row has no level column.
        var totalRow = BTableRow.Make()
            .SetStyle("total")
            .AddRight(0.66f, totalCount.ToString(CultureInfo.InvariantCulture))
            .AddRight(0.83f, $"[[delta:{totalUpkeep}$]]")
            .AddRight(0.98f, $"[[delta:{totalIncome}$]]");
        yield return totalRow;
    }

    /// <summary>
    /// Checks only levels 0 to 4, drops zero counts and joins the linked "count:lvN:" parts with "
    /// +". An empty dictionary gives an empty string. With withCount set, it appends the sum of all
    /// values, including any levels outside 0 to 4.
    /// </summary>
    private static string PlanetLevelString(Dictionary<int, int> byLevel, bool withCount = false, string linkPrefix = "")
    {
        int totalCount = byLevel.Values.Sum();
        string fullString = Enumerable.Range(0, 5)
            .Select(lv => (lv, byLevel.GetOr(lv, 0)))
            .Where(item => item.Item2 > 0)
            .Select(item =>
                $"<link=\"{linkPrefix}/lv={item.Item1}\">{item.Item2}:lv{item.Item1}:</link>")
            .JoinToString(" +");
        if (withCount) fullString += $" :arrow: {totalCount}";
        return fullString;
    }
}
