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
    def name(self):
        return LS("quality.standard_export", "Exports")

    def desc(self):
        return LS("quality.standard_export.desc", "Each export route earns credits.")

    def effects(self, node):
        return list(flows_standard_export(node))


class ColonyUpkeep:
    """Every colony costs one credit a year."""
    def name(self):
        return LS("quality.colony_upkeep", "Upkeep")

    def desc(self):
        return LS("quality.colony_upkeep.desc", "The colony costs *1* credit a year.")

    def effects(self, node):
        return [ResourceFlow.Cash(-1, FlowCategory.PlanetUpkeep)]


class ResearchOutput:
    """Each Science the planet makes is earned every year."""
    def name(self):
        return LS("quality.research_output", "Research")

    def desc(self):
        return LS("quality.research_output.desc", "Each *Science* the planet makes is earned every year.")

    def effects(self, node):
        science = count(p for p in node.Products if p.Resource.ID == "S")
        return [ResourceFlow.Science(science, FlowCategory.PlanetProduction)]


class BreakthroughProgress:
    """A research colony works towards a breakthrough: one progress a year."""
    def name(self):
        return LS("quality.breakthrough_progress", "Breakthrough")

    def desc(self):
        return LS("quality.breakthrough_progress.desc", "The colony works towards a breakthrough: one progress a year.")

    def effects(self, node):
        return [ResourceFlow.Flow(Resource.All["progress"], 1, FlowCategory.Progress)]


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


def popup_opens(node):
    """Scripted actions are offered in a node's popup, which opens on a node with no industry."""
    return node.Industry is None

def popup_action_revert(node):
    """A cancelled operation is discarded with nothing of its own to undo; a finished one is
    undone by its completion first."""

def beacon_execute_with_context(node, context):
    """Starts a pick: the player chooses a planet, which is marked with a beacon."""
    others = [p for p in every(Planet) if p != node]
    marked = []
    def mark(target):
        target.CustomData.Set("beacon", True)
        marked.append((target, target.MakeMarker({})))
    world.Add(SelectNodeModalOp(context["command"], others, mark, LS("action.beacon.pick", "Pick a planet to mark.")))
    return marked

def beacon_revert(marked):
    """Undone once a planet is picked, its beacon goes too."""
    for target, marker in marked:
        target.CustomData.Clear("beacon")
        marker.Discard()

def tow_execute_with_context(node, context):
    """Starts a tow: the node moves where the player steers it, as far as 'tow.distance'."""
    world.Add(TowModalOp(context["command"], node))
    return node

def transpose_execute_with_context(node, context):
    """Starts a swap: the player picks a free planet in 'transposer.range' to trade places with."""
    world.Add(TransposerModalOp(context["command"], node))
    return node

def setup_sensor_execute_with_context(node, context):
    """Starts aiming a sensor: fired, it sees three probe radii far within 30 degrees each way."""
    world.Add(SensorModalOp(context["command"], node, 30.0, 3.0))
    return node

def rotate_structure_execute_with_context(node, context):
    """Starts turning the structure to face where the player points."""
    turned = (node, node.Rotation)
    world.Add(RotateStructureOp(context["command"], node, {}))
    return turned

def rotate_structure_revert(turned):
    """Cancelled or undone, the structure faces where it did."""
    node, rotation = turned
    node.Rotation = rotation
    node.TriggerChange()

def fund_research_execute_with_context(node, context):
    """Starts a pick on a slider: how many credits go to the planet's study."""
    world.Add(ScalableOp(context["command"], node, FundResearch()))
    return node


class FundResearch:
    """The slider's rules: each credit paid brings one science."""
    def title(self, node):
        return LS("action.fund_research", "Fund research")

    def explanation(self, node):
        return LS("action.fund_research.explanation", "Pay scientists to study *{1}*.", node.LDisplayName)

    def button_text(self, node):
        return LS("action.fund_research.button", "Fund")

    def values(self, node):
        most = max(1, min(10, game.Stock.Cash))
        return [1, most, 1]

    def description(self, node, value):
        return LS("action.fund_research.description", "{1} credits for {1} science.", value)

    def apply(self, node, value):
        game.Stock.Receive(Resource.Cash, -value)
        game.Stock.Receive(Resource.Science, value)
        return value

    def revert(self, value):
        game.Stock.Receive(Resource.Cash, value)
        game.Stock.Receive(Resource.Science, -value)


# Structures (Structures and Industries sheets) #############################

def no_industry(node):
    """A dish holds no industry (the sheet's Industry cell is required but unused), so its popup
    opens."""
    return None


def relay_upgrade(node, industry, level):
    """A relay is active (level 1) once a slipway joins it."""
    if node.Connections.Count > 0:
        return Permission.Yes()
    return Permission.No(LS("structure.relay.inactive", "Join the relay with a slipway."))


# Projects (Projects sheet) #################################################

class OrbitalFarmProject:
    """Built on any node with an industry: a colony, or a relay (once active, its 'Req. Level')."""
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

def starting_techs(race):
    """The techs a race brings to a game's start: the root techs of tier 0 it lists."""
    return [kind for kind in TechKind.AllList if race in kind.Races and kind.BaseTier == 0 and kind.IsRoot]

class RaceRules:
    """Each level a race reaches pays credits, 10 a level, except the second, which raises the
    tech level."""
    def reward_for_level(self, level):
        if level == 2:
            return TechLevelReward()
        return CashReward(10 * level)


class TechLevelReward:
    """The tech level rises by one, so technologies of the next tier can be invented."""
    def description(self):
        return LS("reward.tech_level", "Tech level +1")

    def apply(self):
        commands.Issue(UpgradeTechLevel(world))
        return []

    def revert(self):
        # The tech level's own command is undone with the reward's.
        return []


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
        # An undone survey is counted no more.
        cond.ReactTo(Trigger.ActionReverted, lambda data: cond.TriggerChange())
        # The goal shown is the member's level's, which rises in a command after the survey's.
        self._member.ListenTo(Model.Events.AfterChanged, cond.TriggerChange, cond)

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
            # The HUD's quest shows the count anew.
            self.cond.TriggerChange()

    def advance_to(self, done):
        goals = self.goals()
        level = self._member.SatisfactionLevel
        if level < len(goals) and done >= goals[level]:
            self._member.AdvanceToNextLevel()
            race = self._member.Race
            game.Messages.ShowBanner(Messaging.Banner(
                MainText=L("quest.level_reached", "{1}: level {2}", race.LName, level + 1), Portrait=race))

    def trigger_fake_advance(self):
        goals = self.goals()
        self.advance_to(goals[min(self._member.SatisfactionLevel, len(goals) - 1)])

    def info(self):
        info = CondInfo()
        info.ShortText = L("quest.survey.short", "Surveys: {1}", self.surveys())
        goals = self.goals()
        level = min(self._member.SatisfactionLevel, len(goals) - 1)
        info.FullDescription = L("quest.survey.desc", "Survey {1} planets.", goals[level])
        info.Icon = self._member.Race.ID
        info.Tooltip = info.FullDescription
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
