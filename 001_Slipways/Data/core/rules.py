# Rules and classes that the core sheets name (Rules, Rule Object and Qualities cells) and the
# names the game reads from the shared scope.

# Salt mixed into the checksum written after saves and achievement files.
WRITE_SALT = "core-content-v1"

# Class names of the achievements the game tracks.
ACHIEVEMENTS = ["AchievementFirstWin"]


# Connections ###############################################################

def slipway_cost_between_points(start, end, length):
    """Cash cost of a slipway: a price per unit of length, with global 'slipway.cost' bonuses."""
    per_distance = constants.Float("slipway.cost_per_distance")
    return constants.Float("slipway.cost", f(length * per_distance))


# Industries (Industries sheet) ############################################

def always(node):
    return True


class StandardExport:
    """Cash from the planet's exports."""
    def effects(self, node):
        return list(flows_standard_export(node))


class ColonyUpkeep:
    """Every colony costs one credit a year."""
    def effects(self, node):
        return [ResourceFlow.Cash(-1, FlowCategory.PlanetUpkeep)]


class ResearchOutput:
    """Each Science the planet makes is earned every year."""
    def effects(self, node):
        science = count(p for p in node.Products if p.Resource.ID == "S")
        return [ResourceFlow.Science(science, FlowCategory.PlanetProduction)]


# Actions (Actions sheet) ###################################################

SURVEYED = "surveyed"

def survey_applies(node):
    """Surveys are done on planets nobody has settled yet."""
    return node.Industry is None and not node.CustomData.Has(SURVEYED)

def survey_execute(node):
    node.CustomData.Set(SURVEYED, True)
    return node

def survey_revert(node):
    node.CustomData.Clear(SURVEYED)


def beacon_applies(node):
    """A settled planet may pick another planet to mark."""
    return node.Industry is not None

def beacon_execute_with_context(node, context):
    """Starts a pick: the player chooses a planet, which is marked with a beacon."""
    others = [p for p in every(Planet) if p != node]
    def mark(target):
        target.CustomData.Set("beacon", True)
        target.MakeMarker({})
    world.Add(SelectNodeModalOp(context["command"], others, mark, LS("action.beacon.pick", "Pick a planet to mark.")))
    return node


# Projects (Projects sheet) #################################################

class OrbitalFarmProject:
    """Built on settled planets only."""
    def available(self, node):
        return node.Industry is not None


class OrbitalFarmQuality:
    """The planet produces one more Food."""
    def name(self):
        return LS("quality.orbital_farm", "Orbital farm")

    def desc(self):
        return LS("quality.orbital_farm.desc", "Produces one more *Food*.")

    def effects(self, node):
        return [ChangeProducts.AddOne(Resource.All["Fo"])]


# Trade routes ##############################################################

class InduceNeed:
    """Attached by a trade route that no need asked for: while the route lasts, the consumer
    needs the route's resource."""
    def __init__(self, resource_id):
        self.resource_id = resource_id

    def effects(self, node):
        return [ChangeNeeds.AddOne(Resource.All[self.resource_id], True)]


# Races (Races sheet) #######################################################

class RaceRules:
    """Each level a race reaches pays credits: 10 a level."""
    def reward_for_level(self, level):
        return CashReward(10 * level)


class CashReward:
    def __init__(self, amount):
        self.amount = amount

    def description(self):
        return LS("reward.cash", "{1} credits", self.amount)

    def apply(self):
        game.Stock.Receive(Resource.Cash, self.amount)
        return []

    def revert(self):
        game.Stock.Receive(Resource.Cash, -self.amount)
        return []


# Quests (Quests sheet) #####################################################

class SurveyQuest:
    """A council member asks for planets to be surveyed; each goal of the quest's progression
    that is reached raises the member a level."""
    def __init__(self, member=None):
        self._member = member

    def bind(self, cond):
        self.cond = cond
        cond.ReactTo(Trigger.CustomActionStarted, self.action_taken)

    def activate(self):
        game.Quests.Register(self.cond)

    def deactivate(self):
        game.Quests.Deregister(self.cond)

    def surveys(self):
        return count(n for n in every(Node) if n.CustomData.Has(SURVEYED))

    def goals(self):
        return list(QuestKind.All["survey"].Progression)

    def action_taken(self, data):
        if data["action_type"] == "survey":
            self.advance_to(self.surveys())

    def advance_to(self, done):
        goals = self.goals()
        level = self._member.SatisfactionLevel
        if level < len(goals) and done >= goals[level]:
            self._member.AdvanceToNextLevel()

    def trigger_fake_advance(self):
        goals = self.goals()
        self.advance_to(goals[min(self._member.SatisfactionLevel, len(goals) - 1)])

    def info(self):
        info = CondInfo()
        info.ShortText = L("quest.survey.short", "Surveys: {1}", self.surveys())
        return info


class QuestOffer:
    """A quest a council member offers; started, it becomes an active condition."""
    def __init__(self, race_id, quest_id, rng=None):
        self.race_id = race_id
        self.quest_id = quest_id

    def expression(self):
        kind = QuestKind.All[self.quest_id]
        return "%s(game.Council.Member(Race.All['%s']))" % (kind.Expression, self.race_id)

    def start_quest(self):
        game.Conditions.Activate(self.expression())


# Achievements ##############################################################

class AchievementFirstWin:
    """Won a standard game."""
    def bind(self, achievement):
        self.achievement = achievement
        achievement.ReactTo(Trigger.ScenarioComplete, self.scenario_complete)

    def scenario_complete(self, data):
        if not data["defeat"]:
            self.achievement.Improve(1)

    def label(self):
        return LS("achievement.first_win", "First win")

    def description(self):
        return LS("achievement.first_win.desc", "Win a standard game.")

    def kind(self):
        return LS("achievement.kind.standard", "Standard")

    def icon(self):
        return "icon_achievement"

    def completion_text(self, date, value):
        return L("achievement.first_win.completed", "Won on {1}.", date)
