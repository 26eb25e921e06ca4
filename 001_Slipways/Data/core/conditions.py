# Conditions the game activates by name (GlobalCondition expressions). A condition is bound to
# its GlobalCondition model and may react to triggers, supply effects and information.

class OdoCounting:
    """Always present in a game: counts what the player does on the odometer."""

    COUNTED = [
        (Trigger.ConnectionBuilt, OdoStat.ConnectionsBuilt),
        (Trigger.ProbeStarted, OdoStat.SignalsScanned),
        (Trigger.PlanetColonized, OdoStat.PlanetsColonized),
        (Trigger.TechInvented, OdoStat.TechsInvented),
        (Trigger.StructureBuilt, OdoStat.StructuresBuilt),
        (Trigger.TradeRouteEstablished, OdoStat.TradeRoutesEstablished),
    ]

    def bind(self, cond):
        self.cond = cond
        for trigger, stat in self.COUNTED:
            cond.ReactTo(trigger, self.counter(stat))
        cond.ReactTo(Trigger.ScenarioComplete, self.counter(OdoStat.GamesFinished))

    def counter(self, stat):
        def count_one(data):
            game.Odo.Bump(stat, 1)
        return count_one


class LogFeeder:
    """Activated by the game log: feeds it the races and perks played and the techs invented."""

    def bind(self, cond):
        self.cond = cond
        cond.ReactTo(Trigger.ScenarioSetup, self.log_council)
        cond.ReactTo(Trigger.TechInvented, self.log_tech)

    def log_council(self, data):
        for member in game.Council.Members:
            game.GameLog.Log("LogRacePicked", {"race": member.Race.ID})
            for perk in member.SelectedPerks:
                game.GameLog.Log("LogPerkPicked", {"perk": perk.ID})

    def log_tech(self, data):
        game.GameLog.Log("LogTechInvented", {"tech": data["tech"].Kind.ID})


class ResourceAdditionalInfo:
    """UI condition for extra resource information; this content adds none."""

    def bind(self, cond):
        self.cond = cond


class BaseResearch:
    """The empire's own scientists: one Science a year."""

    def bind(self, cond):
        self.cond = cond

    def effects(self):
        return [ResourceFlow.Science(1, FlowCategory.BaseScienceIncome)]
