# Flows of the standard game mode. A flow's pages() lists the pages it adds to the menu.

SCENARIO_PACKAGE = "modes/standard-scenario"

DIFFICULTIES = ["sandbox", "forgiving", "reasonable", "challenging", "tough"]
DEFAULT_DIFFICULTY = "challenging"

COUNCIL_SIZE = 3
PERK_COUNT = 1

# Set in the configuration of a game set up through the menu's pages: its scenario opens with the
# briefing.
SHOW_BRIEFING = "show_briefing"

# Set in the configuration of a first game (the menu's "This is my first game"): its scenario opens
# the tutorial.
FIRST_GAME = "first_game"


def seat_default_council(prep):
    if not any(True for _ in prep.Council.Members):
        prep.Council.UsePreset("default")


def configure_standard_game(prep, difficulty):
    """Difficulty, scenario package, a random sector (kept once chosen) and the council."""
    config = prep.Configuration
    config.SetDifficulty(difficulty)
    if SCENARIO_PACKAGE not in config.GameConfig.NecessaryPackages:
        config.AddScenarioPackage(SCENARIO_PACKAGE)
    if config.GameConfig.Sector is None:
        config.RandomizeSector({})
    seat_default_council(prep)


def show_page(model):
    """The page's model, worked by a pad: its views' items and the page bar's buttons."""
    prep.Views.SetupGamepadSupport({"sources": [model], "bind_page_navigation": True})
    return model


class StandardGameFlow:
    """From the menu: the difficulty (unless given), the council's races and perks, the sector,
    then the game (a first game with the tutorial)."""

    def __init__(self, difficulty=None, first_game=False):
        self.difficulty = difficulty
        self.first_game = first_game

    def pages(self):
        return [PageChooseDifficulty(self.difficulty), PageChooseRaces(), PageChooseSector(self.first_game)]


class PageChooseDifficulty(ScriptedPage):
    def __init__(self, difficulty):
        self.difficulty = difficulty

    def initialize(self):
        if self.difficulty is not None:
            prep.Configuration.SetDifficulty(self.difficulty)
            return
        show_page(prep.Views.ShowDifficultySelect({
            "storage_key": "difficulty.standard",
            "levels": [
                {"id": level, "available": Permission.Yes(), "is_default": level == DEFAULT_DIFFICULTY}
                for level in DIFFICULTIES
            ],
        }))

    def auto_skip(self):
        return self.difficulty is not None

    def buttons(self):
        return [self.page.PagedUI.BackButton(), self.page.PagedUI.ForwardButton(L("menus.navigation.next", "Next"))]

    def breadcrumb(self, crumb):
        return BreadcrumbResult.SkipPage if crumb == "start" else BreadcrumbResult.DoNotConsume


class PageChooseRaces(ScriptedPage):
    def initialize(self):
        seat_default_council(prep)
        for race in Race.AllPlayable:
            prep.CustomData.Set("potential_perks_" + race.ID, [p for p in PerkKind.AllList if p.Race == race])
            # The techs the race unlocks at the game's start, known to the menu's tech system.
            techs = starting_techs(race)
            for kind in techs:
                prep.Technology.Spawn(kind, UnlockSource.FromRace(race))
            prep.CustomData.Set("potential_techs_" + race.ID, techs)
        show_page(prep.Views.ShowRaceSelect({
            "race_count": COUNCIL_SIZE,
            "perk_count": PERK_COUNT,
            "race_segments": [{"name": "perk_buttons"}],
            "preselect": None,
        }))

    def buttons(self):
        seated = count(prep.Council.Members)
        ready = Permission.Yes() if seated == COUNCIL_SIZE else \
            Permission.No(LS("menus.races.choose_more", "Choose {1} races.", COUNCIL_SIZE))
        return [self.page.PagedUI.BackButton(), self.page.PagedUI.ForwardButton(L("menus.navigation.next", "Next"), ready)]

    def breadcrumb(self, crumb):
        return BreadcrumbResult.SkipPage if crumb == "start" else BreadcrumbResult.DoNotConsume


class PageChooseSector(ScriptedPage):
    # The page offers the sector's quirks ("Add quirks"), which the standard score counts.
    quirks = True

    def __init__(self, first_game=False):
        self.first_game = first_game

    def initialize(self):
        if prep.Configuration.GameConfig.Sector is None:
            prep.Configuration.RandomizeSector({})
        show_page(prep.Views.ShowSeedSelection({
            "quirks_unlocked": Permission.Yes() if self.quirks else Permission.No(LS("menus.sector.no_quirks", "No quirks")),
            "sector_types": list(range(len(SECTOR_TYPES))),
        }, None))

    def buttons(self):
        return [self.page.PagedUI.BackButton(), self.page.PagedUI.ForwardButton(L("menu.start_game.start", "Start"))]

    def complete(self):
        self.start()
        return None

    def start(self):
        difficulty = prep.Configuration.GameConfig.Difficulty
        configure_standard_game(prep, difficulty.ID if difficulty is not None else DEFAULT_DIFFICULTY)
        prep.Configuration.GameConfig.CustomData.Set(SHOW_BRIEFING, True)
        if self.first_game:
            prep.Configuration.GameConfig.CustomData.Set(FIRST_GAME, True)
        prep.StartScenario()

    def breadcrumb(self, crumb):
        if crumb == "start":
            self.start()
            return CONSUMED
        return BreadcrumbResult.DoNotConsume


class MainSceneDefaults:
    """The game scene started on its own: the scene has its own configuration, so only the
    council is seated."""

    def pages(self):
        return [PageSeatDefaultCouncil()]


class PageSeatDefaultCouncil(ScriptedPage):
    def initialize(self):
        seat_default_council(prep)

    def auto_skip(self):
        return True
