# The standard scenario, active in every standard game as a starting condition. It lays out the
# sector when the map generator is set up, surveys the planets near the wormhole when the
# scenario starts, and supplies the technology logic, the statistics page, the goal, the score
# and the end.

SECTOR_ZONES = [
    # shape (inner and outer radius in map units), number of signals
    ((1.0, 5.0), 10),
    ((5.0, 9.0), 18),
]

SIGNAL_SIZES = {"big": 1, "medium": 2, "small": 2}

NODE_TYPES = {
    "big": {"planet.?": 1},
    "medium": {"planet.?": 3, "nothing": 1},
    "small": {"planet.?": 1, "nothing": 1},
}

PLANET_TYPES = {
    "planet.verdant": 3,
    "planet.arid": 2,
    "planet.frozen": 2,
    "planet.volcanic": 1,
}

# A first game's planets: the two kinds of the one loop the loop finder knows in this content (a
# hive world fed by a farm world and robot works, see LoopPatterns).
FIRST_GAME_PLANET_TYPES = {
    "planet.earthlike": 2,
    "planet.remnant": 1,
}

# A first game's sector is drawn again (at most this many times, fewer than the map generator
# allows) until the planets surveyed at the start hold a loop for the tutorial to suggest.
LOOP_REDRAWS = 20


# The goal: this many colonies and one invented technology before the years run out.
GOAL_COLONIES = 3
YEARS = 15

# A rip across the sector's outer ring, discovered as the fog over it is cleared; at its end a
# joint turns it into a branch.
RIP_START = Vector2(7.0, -4.5)
RIP_END = Vector2(7.5, 2.5)
BRANCH_END = Vector2(4.5, 6.0)


def generate_rips(rips):
    outer = rips.AddRip("outer", lambda t: Vector2.Lerp(RIP_START, RIP_END, t), 0.0, 1.0, 6).TaperStart()
    branch = rips.AddRip("branch", lambda t: Vector2.Lerp(RIP_END, BRANCH_END, t), 0.0, 1.0, 3).TaperEnd()
    joint = rips.AddJoint().End(outer).Start(branch)
    outer.Commit()
    branch.Commit()
    joint.Commit()


# A hole in the outer ring, growing each year until it reaches its largest size.
HOLE_CENTER = Vector2(-7.0, -3.0)
HOLE_SIDES = 8
HOLE_RADIUS = 0.5
HOLE_GROWTH = 0.25
HOLE_MAX_RADIUS = 2.0


def hole_outline(radius):
    """The hole's points around its centre."""
    return [Vector2(f(radius * math.cos(2 * math.pi * i / HOLE_SIDES)), f(radius * math.sin(2 * math.pi * i / HOLE_SIDES)))
            for i in range(HOLE_SIDES)]


def colonies():
    # A planet holding a sensor (the "setup_sensor" action) is no colony.
    return [p for p in every(Planet) if p.Industry is not None and p.Industry.Kind.ID != "planetary_sensor"]


class StandardScenario:
    def bind(self, cond):
        self.cond = cond
        self.tutorial = None
        cond.ReactTo(Trigger.MapSetup, self.configure_map)
        cond.ReactTo(Trigger.ScenarioSetup, self.set_up_scenario)
        cond.ReactTo(Trigger.PlanetColonized, self.planet_colonized)
        cond.ReactTo(Trigger.NewTurn, self.check_the_end)
        cond.ReactTo(Trigger.NewTurn, self.grow_hole)
        cond.ReactTo(Trigger.ScenarioComplete, self.scenario_complete)

    def activate(self):
        game.Technology.SetLogic(self.cond)
        # The information tab's and the statistics window's pages.
        game.Stats.Add(StatSources.ScoringTab(0))
        game.Stats.Add(StatSources.SummaryTab(1))
        game.Stats.Add(StatSources.DomainTab(2))
        game.Stats.Add(StatSource(3, LS("menus.tab.council", "Council"), council_page))
        game.Stats.Add(StatSources.SectorTab(4))
        game.Scoring.AddRule(ColonyScore())
        game.Scoring.AddRule(CashScore())
        game.Scoring.AddRule(QuirkScore())

    # Map ##################################################################

    def configure_map(self, data):
        generator = data["generation"]
        generator.ZoneGeneration({
            "zones": [ZoneSpec(RingZone(inner, outer), count) for (inner, outer), count in SECTOR_ZONES],
        })
        generator.SignalWeights(SIGNAL_SIZES)
        for size, weights in NODE_TYPES.items():
            generator.NodeWeights(size, weights)
        if game.GameConfig.CustomData.Has("first_game"):
            generator.PlanetWeights(FIRST_GAME_PLANET_TYPES)
            self.redraws = 0
            generator.Refinement("after_planet_types", 0, self.keep_a_loop)
        else:
            generator.PlanetWeights(PLANET_TYPES)

    def keep_a_loop(self, generator, signals, zones):
        (inner, outer), _ = SECTOR_ZONES[0]
        surveyed = (constants.Float("start.survey_radius") - inner) / (outer - inner)
        if self.redraws < LOOP_REDRAWS and generator.FindViableLoop(zones[0], surveyed) is None:
            self.redraws += 1
            generator.RejectThisMap()

    # Start ################################################################

    def set_up_scenario(self, data):
        """The planets within 'start.survey_radius' of the wormhole start out discovered."""
        radius = constants.Distance("start.survey_radius")
        center = Vector2.zero
        for signal in list(game.Map.SignalsWithin(center, radius)):
            if signal.Contents.startswith("planet."):
                game.Map.RemoveSignal(signal)
                commands.Issue(ShowSignal(world, signal, None))
        for potential in list(every(Potential)):
            near = (potential.Position - center).magnitude <= radius
            if near and potential.Signal.Contents.startswith("planet."):
                commands.Issue(DiscoverNode(world, potential, None))
        RipManager.CreateIfNeeded(world)
        # A saved game is described by its difficulty; the load popup's row adds the year.
        game.GameConfig.ScenarioDescription = "*%s*" % game.GameConfig.Difficulty.LName.lower()
        self.call_for_help()
        self.open_hole()
        # One dish may be built, paid by a limited unlock instead of cash.
        commands.Issue(GrantLimited(world, "structure.dish", 1))
        for member in list(game.Council.Members):
            member.ActivatePerks()
            for kind in starting_techs(member.Race):
                game.Technology.Unlock(kind, UnlockSource.FromRace(member.Race), True)
            for quest in QuestKind.AllForRace(member.Race):
                QuestOffer(member.Race.ID, quest.ID).start_quest()
        # The tutorial's box opens first, so the briefing opens over it and takes the pad first.
        if game.GameConfig.CustomData.Has("first_game"):
            self.open_tutorial()
        if game.GameConfig.CustomData.Has("show_briefing"):
            self.show_briefing()

    def show_briefing(self):
        """A game set up through the menu's pages opens with the briefing."""
        game.Dialogs.BriefingWindow([
            {"type": "briefing_text", "text": L("mission.briefing.standard",
                "Settle the sector's planets, join them with slipways and let them trade.")},
        ])

    def call_for_help(self):
        """Survivors call from the discovered planet farthest from the wormhole: a situation that a
        click on the planet opens."""
        planets = list(every(Planet))
        if planets:
            planet = max(planets, key=lambda p: p.Position.magnitude)
            commands.Issue(EnableSituation(world, planet, "event_survivors"))

    def open_hole(self):
        hole = world.Add(GrowingHole(HOLE_CENTER, hole_outline(HOLE_RADIUS)))
        hole.ResizeTo(hole_outline(HOLE_RADIUS), hole_outline(HOLE_RADIUS + HOLE_GROWTH), False)

    def grow_hole(self, data):
        radius = min(HOLE_RADIUS + HOLE_GROWTH * data["turn"], HOLE_MAX_RADIUS)
        for hole in list(every(GrowingHole)):
            hole.ResizeTo(hole_outline(radius), hole_outline(min(radius + HOLE_GROWTH, HOLE_MAX_RADIUS)), True)

    def open_tutorial(self):
        """A first game (see flows.py) opens with the tutorial, unless tutorials are turned off in
        the settings or it was seen in an earlier game."""
        if not game.Tutorials.TutorialsDisabled and not game.Tutorials.WasSeen(TUTORIAL):
            self.tutorial = FirstGameTutorial()

    def loadable_expression(self):
        return "find_cond('StandardScenario()')"

    def goal_message(self):
        content = MessageContent()
        content.Important = True
        content.ShortText = L("scenario.goal", "Settle {1} colonies and invent a technology within {2} years.", GOAL_COLONIES, YEARS)
        return content

    # Events ###############################################################

    def planet_colonized(self, data):
        node = data["node"]
        # A research colony works towards its breakthrough.
        if node.Industry.Kind.ID == "research" and NumericProgress.For(node) is None:
            node.AddElement(NumericProgress(Breakthrough()))
        if self.tutorial is not None:
            self.tutorial.planet_colonized()
        # Found by the second colony: the first may be settled before the player meets events.
        if len(colonies()) == 2:
            # The goal is played only outside a ranked game (see check_the_end).
            if game.GameConfig.GameMode != "ranked":
                game.Messages.PostMessage(self.goal_message)
            game.GameEvents.Start(data["node"], "event_derelict")

    # The end ##############################################################

    def check_the_end(self, data):
        # A ranked game ends by its own rules (modes/ranked).
        if game.GameConfig.GameMode == "ranked":
            return
        invented = any(True for _ in game.Technology.AllInvented)
        if len(colonies()) >= GOAL_COLONIES and invented:
            game.WinningLosing.EndScenario({
                "Outcome": "win",
                "Heading": LS("scenario.won", "Sector settled"),
                "BannerContents": LS("scenario.won.banner", "The sector is settled."),
            })
        elif data["turn"] >= YEARS:
            game.WinningLosing.EndScenario({
                "Outcome": "loss",
                "Defeat": True,
                "Heading": LS("scenario.lost", "Out of time"),
                "BannerContents": LS("scenario.lost.banner", "The years ran out."),
                "Comment": LS("scenario.lost.comment", "The sector was not settled in time."),
            })

    def scenario_complete(self, data):
        if data.ContainsKey("record"):
            record = data["record"]
            record.SetRunDescription(LS("scenario.run_description", "Standard game"))
            record.SaveToDisk()

    # Technology (TechSystem script) #######################################

    def initial_tech_level(self):
        return 0

    def effective_tier(self, kind):
        return kind.BaseTier

    def inventability(self, kind):
        if kind.BaseTier <= game.Technology.TechLevel:
            return Inventability.Available
        return Inventability.Locked

    def inventable_range(self):
        return IntRange.Between(0, game.Technology.TechLevel)

    def info_for_level(self, level):
        return None


# Tutorial #################################################################

TUTORIAL = "first_game"


class FirstGameTutorial:
    """The first game's tutorial box: the goal, then settling a planet; the first colony
    completes it. While the box is open it holds the pad, so the settling step closes with its
    button and the map is the pad's again."""

    def __init__(self):
        self.box = game.Dialogs.TutorialSequenceBox()
        self.box.Update({
            "header": L("tutorial.welcome.header", "Welcome"),
            "text": L("tutorial.welcome", "The council sends you to settle this sector. The planets near the wormhole are already surveyed."),
            "button": L("tutorial.next", "Next"),
            "when_advanced": self.settle,
        })

    def settle(self):
        self.box.Update({
            "header": L("tutorial.settle.header", "Settle a planet"),
            "text": L("tutorial.settle", "Open a planet's popup and pick a colony for it. Near the wormhole, two earthlike planets and a remnant can trade in a loop: a hive world fed by a farm world and robot works."),
            "button": L("button.okay", "OK"),
            "when_advanced": self.close,
        })

    def planet_colonized(self):
        if game.Tutorials.WasSeen(TUTORIAL):
            return
        game.Tutorials.MarkAsSeen(TUTORIAL)
        if self.box.WasDiscarded:
            return
        self.box.ShowCompletion()
        self.box.Update({
            "header": L("tutorial.done.header", "Well done"),
            "text": L("tutorial.done", "Join your colonies with slipways, so they can trade what they make."),
            "button": L("tutorial.done.button", "Done"),
            "when_advanced": self.close,
        })

    def close(self):
        self.box.Discard()


# Score ####################################################################

class ColonyScore:
    def id(self):
        return "colonies"

    def kind(self):
        return ScoreKind.Addition

    def title(self):
        return LS("score.colonies", "Colonies")

    def description(self):
        return L("score.colonies.desc", "800 for each colony.")

    def calculate_score(self, fraction):
        return Score.Add(L("score.colonies.short", "{1} colonies", len(colonies())), 800 * len(colonies()))


class CashScore:
    def id(self):
        return "cash"

    def kind(self):
        return ScoreKind.Addition

    def title(self):
        return LS("score.cash", "Credits")

    def description(self):
        return L("score.cash.desc", "10 for each credit.")

    def calculate_score(self, fraction):
        return Score.Add(L("score.cash.short", "{1} credits", game.Stock.Cash), 10 * max(0, game.Stock.Cash))


class QuirkScore:
    """The sector's quirks multiply the score, each by its modifier ("Score +20%": by 1.2), after
    the additions."""
    def id(self):
        return "quirks"

    def kind(self):
        return ScoreKind.Multiplier

    def title(self):
        return LS("score.quirks", "Sector quirks")

    def description(self):
        return L("score.quirks.desc", "Each quirk of the sector changes the score by its modifier.")

    def calculate_score(self, fraction):
        quirks = list(game.GameConfig.Sector.Quirks)
        if not quirks:
            return None
        multiplier = 1.0
        for quirk in quirks:
            multiplier *= 1 + quirk.ScoreModifier / 100.0
        return Score.Multiplier(L("score.quirks.short", "Sector quirks: x{1}%", int(round(multiplier * 100))), multiplier)


# Event ####################################################################

def event_derelict(evt):
    evt.SetTitle("A derelict")
    evt.SetText("Your new colony has found a derelict ship in orbit.")
    evt.AddChoices(
        "[has_cash(5)] (5$) Salvage it -> gain_science(3)",
        "Leave it",
    )


class CndHasCash:
    def __init__(self, amount):
        self.amount = amount

    def bind(self, choice):
        self.choice = choice

    def check(self):
        if game.Stock.Cash >= self.amount:
            return {}
        return {"lockedBecause": LS("event.cnd.has_cash", "Needs {1} credits.", self.amount)}


class ChoiceEffect:
    """An effect of an event's choice, bound to its choice, with no condition of its own."""
    def bind(self, choice):
        self.choice = choice

    def tied_condition(self):
        return None

    def is_consequential(self):
        return True


class EffGainScience(ChoiceEffect):
    def __init__(self, amount):
        self.amount = amount

    def describe(self):
        return LS("event.eff.gain_science", "Gain {1} science.", self.amount)

    def consequence(self):
        return GainScience(self.amount)


class GainScience:
    def __init__(self, amount):
        self.amount = amount

    def apply(self):
        game.Stock.Receive(Resource.Science, self.amount)
        return []

    def revert(self):
        game.Stock.Receive(Resource.Science, -self.amount)
        return []


# Survivors (a situation) ##################################################

def event_survivors(evt):
    evt.SetTitle("Survivors")
    evt.SetText("Survivors of a wrecked ship call for help from this planet.")
    evt.AddChoices(
        "Take them in -> take_in_survivors",
        "Not now",
    )


class EffTakeInSurvivors(ChoiceEffect):
    def describe(self):
        return LS("event.eff.take_in_survivors", "They will take up a trade.")

    def consequence(self):
        return AskSurvivors()


class AskSurvivors:
    """The survivors' dialog: they take up one of two trades. The trades that survivors took up
    are counted in the scriptable storage, from game to game."""
    def apply(self):
        record = storage.Load("survivors", {"science": 0, "trade": 0})
        trades = [
            SurvivorTrade("science", L("survivors.science", "Scientists"), L("survivors.science.desc", "Gain 3 science."), GainScience(3)),
            SurvivorTrade("trade", L("survivors.trade", "Traders"), L("survivors.trade.desc", "Gain 10 credits."), CashReward(10)),
        ]

        def done(button, selection):
            for trade in selection:
                commands.IssueScriptedConsequence(trade.reward)
                record[trade.key] += 1
            storage.Save("survivors", record)

        game.Dialogs.MultiChoice({
            "header": L("survivors.header", "Survivors"),
            "text": L("survivors.text", "Which trade will the survivors take up? Survivors before them became {1} scientists and {2} traders.",
                      record["science"], record["trade"]),
            "options": trades,
            "mutually_exclusive": True,
            "buttons": [{"id": "settle", "text": L("survivors.settle", "Settle them")}],
            "when_done": done,
        })
        return []

    def revert(self):
        # The trade's reward is its own command, undone with this one.
        return []


class SurvivorTrade:
    def __init__(self, key, text, sub_text, reward):
        self.key = key
        self.text = text
        self.sub_text = sub_text
        self.reward = reward

    def button_contents(self):
        return {"text": self.text, "sub_text": self.sub_text}


# Research colonies ########################################################

class Breakthrough:
    """A research colony's breakthrough (its NumericProgress, fed by its 'progress'): reached, it
    pays science."""
    def loadable_expression(self):
        return "Breakthrough()"

    def goal_number(self, node):
        return 3

    def when_goal_complete(self, node, progress):
        commands.IssueScriptedConsequence(GainScience(5))


# Council page #############################################################

def council_page(world):
    """The statistics window's council page: each council member's mission card, with its quests."""
    return [BMissionCard(member, game.Quests.QuestsAssignedTo(member)) for member in game.Council.Members]
