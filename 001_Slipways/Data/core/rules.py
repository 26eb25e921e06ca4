# Rules and classes that the core sheets name (Rules, Rule Object and Qualities cells) and the
# names the game reads from the shared scope.

# Salt mixed into the checksum written after saves and achievement files.
WRITE_SALT = "core-content-v1"

# Class names of the achievements the game tracks; this content defines none.
ACHIEVEMENTS = []


# Connections ###############################################################

def slipway_cost_between_points(start, end, length):
    """Cash cost of a slipway: a price per unit of length, with global 'slipway.cost' bonuses."""
    per_distance = constants.Float("slipway.cost_per_distance")
    return constants.Float("slipway.cost", f(length * per_distance))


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
    """Races in this content give no level rewards."""
    def reward_for_level(self, level):
        return None


# Quests (Quests sheet) #####################################################

class SurveyQuest:
    """A council member asks for planets to be surveyed; it reports how many are."""
    def __init__(self, member=None):
        self._member = member

    def bind(self, cond):
        self.cond = cond

    def info(self):
        done = count(n for n in every(Node) if n.CustomData.Has(SURVEYED))
        info = CondInfo()
        info.ShortText = L("quest.survey.short", "Surveys: {1}", done)
        return info
