/*
 * Defines the rich enum of tracked odometer statistics. Each stat carries an optional display
 * template, an accumulation rule and a context function. Totals add up under the "global" context,
 * and records keep a maximum per mode and difficulty. The context function picks the bucket for
 * the current game, or returns null to skip tracking. KeyForCurrentGame feeds Odometer when it
 * bumps a stat, and the two stat arrays drive the display rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Enums;
using Meve.Worlds;
using static Slipways.General.G;
using Slipways.General.Strings;
using Slipways.Toplevel.Governing;
using static Slipways.General.Localizations.Localization;

namespace Slipways.Main.RunResults.Odo
{
public class OdoStat : RichEnum
{
    /// <summary>
    /// When this is null, FormatValue prints the bare integer. Otherwise the value is filled into
    /// the template by Templating.FillTemplate.
    /// </summary>
    private readonly string _valueTemplate;
    /// <summary>
    /// Stats built without an op argument get default(AccumOp), which is Add, so they sum.
    /// </summary>
    private readonly AccumOp _op;
    /// <summary>
    /// Returns the context for a world, or null when the stat should not be counted in that game.
    /// </summary>
    private readonly Func<World, string> _contextFn;

    public enum AccumOp
    {
        Add,
        Max
    }

    public static readonly OdoStat ConnectionsBuilt =
        new OdoStat(nameof(ConnectionsBuilt), ContextAlwaysGlobal);

    public static readonly OdoStat MoneyEarned =
        new OdoStat(nameof(MoneyEarned), ContextAlwaysGlobal, valueTemplate: "{1}:$:");

    public static readonly OdoStat ScienceGenerated =
        new OdoStat(nameof(ScienceGenerated), ContextAlwaysGlobal, valueTemplate: "{1}:S:");

    public static readonly OdoStat TradeRoutesEstablished =
        new OdoStat(nameof(TradeRoutesEstablished), ContextAlwaysGlobal);

    public static readonly OdoStat SignalsScanned =
        new OdoStat(nameof(SignalsScanned), ContextAlwaysGlobal);

    public static readonly OdoStat PlanetsColonized =
        new OdoStat(nameof(PlanetsColonized), ContextAlwaysGlobal, valueTemplate: "{1}:planet:");

    public static readonly OdoStat TechsInvented =
        new OdoStat(nameof(TechsInvented), ContextAlwaysGlobal, valueTemplate: "{1}:tech:");

    public static readonly OdoStat StructuresBuilt =
        new OdoStat(nameof(StructuresBuilt), ContextAlwaysGlobal, valueTemplate: "{1}:structure:");

    public static readonly OdoStat TasksCompleted =
        new OdoStat(nameof(TasksCompleted), ContextAlwaysGlobal, valueTemplate: "{1}");

    /// <summary>
    /// Its context function returns null in sandbox games, so sandbox runs never count toward it.
    /// </summary>
    public static readonly OdoStat GamesFinished =
        new OdoStat(nameof(GamesFinished), ContextNotInSandbox);

    /// <summary>
    /// Record stats use the mode-dependent context, so each mode and difficulty keeps its own
    /// maximum.
    /// </summary>
    public static readonly OdoStat MaximumHappiness =
        new OdoStat(nameof(MaximumHappiness), ContextModeDependent, valueTemplate: "{1}%:H:", op: AccumOp.Max);

    public static readonly OdoStat MostMoneyPerYear =
        new OdoStat(nameof(MostMoneyPerYear), ContextModeDependent, valueTemplate: "{1}:$:", op: AccumOp.Max);

    public static readonly OdoStat MostSciencePerYear =
        new OdoStat(nameof(MostSciencePerYear), ContextModeDependent, valueTemplate: "{1}:S:", op: AccumOp.Max);

    public static readonly OdoStat MostPlanets =
        new OdoStat(nameof(MostPlanets), ContextModeDependent, valueTemplate: "{1}:planet:", op: AccumOp.Max);

    public static readonly OdoStat MostTradeRoutes =
        new OdoStat(nameof(MostTradeRoutes), ContextModeDependent, op: AccumOp.Max);

    public static readonly OdoStat MostTechsInvented =
        new OdoStat(nameof(MostTechsInvented), ContextModeDependent, valueTemplate: "{1}:tech:", op: AccumOp.Max);

    public static readonly OdoStat MostStructuresBuilt =
        new OdoStat(nameof(MostStructuresBuilt), ContextModeDependent, valueTemplate: "{1}:structure:", op: AccumOp.Max);

    public static readonly OdoStat MostTasksCompleted =
        new OdoStat(nameof(MostTasksCompleted), ContextModeDependent, op: AccumOp.Max);

    /// <summary>
    /// Sets which stats appear as totals and in what order. Each one is paired with the "global"
    /// context in TotalsOdoKeys.
    /// </summary>
    private static readonly OdoStat[] TotalStats =
    {
        ConnectionsBuilt,
        PlanetsColonized,
        SignalsScanned,
        MoneyEarned,
        ScienceGenerated,
        TradeRoutesEstablished,
        TechsInvented,
        StructuresBuilt,
        TasksCompleted,
        GamesFinished,
    };

    /// <summary>
    /// Record stats listed here appear once per context on the odometer screen, in this order.
    /// </summary>
    private static readonly OdoStat[] MaximumStats =
    {
        MaximumHappiness,
        MostMoneyPerYear,
        MostSciencePerYear,
        MostPlanets,
        MostTradeRoutes,
        MostTechsInvented,
        MostStructuresBuilt,
        MostTasksCompleted,
    };

    /// <summary>
    /// Pairs every total stat with "global", the context that ContextAlwaysGlobal and
    /// ContextNotInSandbox produce, so these lookups hit the stored entries.
    /// </summary>
    public static IEnumerable<OdoKey> TotalsOdoKeys()
    {
        return TotalStats.Select(s => new OdoKey(s, "global"));
    }

    /// <summary>
    /// The caller's context is used as given, so it must match what ContextModeDependent produced
    /// or the lookups find nothing.
    /// </summary>
    public static IEnumerable<OdoKey> MaximumOdoKeys(string context)
    {
        return MaximumStats.Select(s => new OdoKey(s, context));
    }

    protected OdoStat(string enumName, Func<World, string> contextFn, string valueTemplate = null, AccumOp op = default)
    : base(enumName)
    {
        _valueTemplate = valueTemplate;
        _op = op;
        _contextFn = contextFn;
    }
    
    /// <summary>
    /// The localization key is built from the snake-cased enum name.
    /// </summary>
    public string LSLabel => LS($"ui.odo.stat.{IdentifierStyles.ToSnake(EnumName)}");

    public string FormatValue(int value)
    {
        if (_valueTemplate is null)
        {
            return value.ToString();
        }

        return Templating.FillTemplate(_valueTemplate, value);
    }

    /// <summary>
    /// With Add, 5 then 3 gives 8, and with Max it stays 5. The throw is reached only if _op holds
    /// a value outside the enum.
    /// </summary>
    public int Accumulate(int previous, int incoming)
    {
        switch (_op)
        {
            case AccumOp.Add:
                return previous + incoming;
            case AccumOp.Max:
                return Math.Max(previous, incoming);
            default:
                throw new InvalidOperationException("_op is illegal.");
        }
    }

    /// <summary>
    /// Only GamesFinished can return false, which it does in sandbox mode.
    /// </summary>
    public bool ShouldBeTrackedInThisGame(World world)
    {
        return _contextFn(world) is not null;
    }

    private static string ContextAlwaysGlobal(World world)
    {
        return "global";
    }

    private static string ContextNotInSandbox(World world)
    {
        var gameConfig = world.Only<IGameGovernor>().GameConfig;
        if (gameConfig.GameMode == "sandbox")
        {
            return null;
        }

        return "global";
    }

    /// <summary>
    /// A standard game with a known seed on difficulty "reasonable" gives
    /// "standard_known+reasonable", and an unknown seed gives "standard_blind+reasonable". Other
    /// modes use the mode name as it is, such as "sandbox+reasonable". OdoDisplay later splits
    /// these strings on '+'.
    /// </summary>
    private static string ContextModeDependent(World world)
    {
        var gameConfig = world.Only<IGameGovernor>().GameConfig;
        var result = gameConfig.GameMode;
        if (result == "standard")
        {
            result = result
                     + "_"
                     + (gameConfig.Sector.KnownSeed ? "known" : "blind");
        }
        
        return result + "+" + gameConfig.Difficulty.ID;
    }

    /// <summary>
    ///   Determines what key should be used to increment this stat for the current game.
    ///   Returns null if this stat should not be bumped for this game.
    /// </summary>
    public OdoKey KeyForCurrentGame(World world)
    {
        var context = _contextFn(world);
        if (context is null)
        {
            return null;
        }

        return new OdoKey(this, context);
    }
}
}
