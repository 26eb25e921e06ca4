/*
 * Defines named trigger values as instances of a RichEnum subclass. The values are a fixed set of
 * static instances for game lifecycle, player-action and progression events, plus triggers made on
 * demand from any name through Custom. Each built-in instance passes its own field name as its
 * enum name. Custom triggers are not stored in the static fields; they live in a private
 * dictionary keyed by name.
 */
using Meve.Collections;
using Meve.Enums;

namespace Slipways.Main.Empires.Triggers
{
  public class Trigger : RichEnum
  {
    /// <summary>
    /// Protected, so only this type and its subclasses can create new values; the name is passed
    /// unchanged to RichEnum.
    /// </summary>
    protected Trigger(string enumName) : base(enumName)
    {
    }

    public static readonly Trigger GameWorldSetup = new Trigger("GameWorldSetup");
    public static readonly Trigger ScenarioSetup = new Trigger("ScenarioSetup");
    public static readonly Trigger MapSetup = new Trigger("MapSetup");
    public static readonly Trigger MapGenerated = new Trigger("MapGenerated");
    public static readonly Trigger GameLoaded = new Trigger("GameLoaded");
    public static readonly Trigger ScenarioComplete = new Trigger("ScenarioComplete");
    public static readonly Trigger EndScreenReached = new Trigger("EndScreenReached");
    public static readonly Trigger ActionTaken = new Trigger("ActionTaken");
    public static readonly Trigger ActionReverted = new Trigger("ActionReverted");
    public static readonly Trigger WorldStateChanged = new Trigger("WorldStateChanged");
    public static readonly Trigger NewTurn = new Trigger("NewTurn");
    public static readonly Trigger BeforeExplicitAction = new Trigger("BeforeExplicitAction");
    public static readonly Trigger TimePassed = new Trigger("TimePassed");
    public static readonly Trigger DiscoveringRegion = new Trigger("DiscoveringRegion");

    public static readonly Trigger AfterPotentialBecameVisible = new Trigger("AfterPotentialBecameVisible");
    public static readonly Trigger BeforeSignalRevealed = new Trigger("BeforeSignalRevealed");
    public static readonly Trigger AfterNodeDiscovered = new Trigger("AfterNodeDiscovered");
    public static readonly Trigger PlanetColonized = new Trigger("PlanetColonized");
    public static readonly Trigger CustomActionStarted = new Trigger("CustomActionStarted");
    public static readonly Trigger NodeUpgraded = new Trigger("NodeUpgraded");
    public static readonly Trigger ProbeStarted = new Trigger("ProbeStarted");
    public static readonly Trigger ConnectionBuilt = new Trigger("ConnectionBuilt");
    public static readonly Trigger StructureBuilt = new Trigger("StructureBuilt");
    public static readonly Trigger ProjectBuilt = new Trigger("ProjectBuilt");
    public static readonly Trigger TradeRouteEstablished = new Trigger("TradeRouteEstablished");

    public static readonly Trigger TechInvented = new Trigger("TechInvented");
    public static readonly Trigger BeforeTechInvented = new Trigger("BeforeTechInvented");
    public static readonly Trigger InputOutputChange = new Trigger("InputOutputChange");
    public static readonly Trigger TaskCompleted = new Trigger("TaskCompleted");
    public static readonly Trigger TutorialCompleted = new Trigger("TutorialCompleted");
    public static readonly Trigger CouncilMemberStatusChanged = new Trigger("CouncilMemberStatusChanged");

    /// <summary>
    /// Keyed by the name passed to Custom and built with MakeTrigger as its factory, so MakeTrigger
    /// is the only place a custom Trigger is created. It is declared after the built-in fields, so
    /// static initialization fills those fields first.
    /// </summary>
    private static DefaultDict<string, Trigger> s_customTriggers = new DefaultDict<string, Trigger>(MakeTrigger);

    /// <summary>
    /// Does not look at the built-in fields, so Custom("NewTurn") goes through the dictionary
    /// instead of returning the Trigger.NewTurn field.
    /// </summary>
    public static Trigger Custom(string triggerName)
    {
      return s_customTriggers[triggerName];
    }

    private static Trigger MakeTrigger(string name)
    {
      return new Trigger(name);
    }
  }
}
