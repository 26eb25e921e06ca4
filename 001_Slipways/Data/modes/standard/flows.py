# Flows of the standard game mode. A flow's pages() lists the pages it adds to the menu.

SCENARIO_PACKAGE = "modes/standard-scenario"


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


class StandardGameFlow:
    """From the menu: configure a standard game, then start it."""

    def __init__(self, difficulty="challenging"):
        self.difficulty = difficulty

    def pages(self):
        return [PageStartStandardGame(self.difficulty)]


class PageStartStandardGame(ScriptedPage):
    def __init__(self, difficulty):
        self.difficulty = difficulty

    def initialize(self):
        configure_standard_game(prep, self.difficulty)
        sector = prep.Configuration.GameConfig.Sector
        self.show_menu(
            L("menu.start_game.header", "Standard game"),
            [
                {"label": L("menu.start_game.start", "Start"), "callback": self.start},
                {"label": L("menu.start_game.other_sector", "Another sector"), "callback": self.other_sector},
            ],
            L("menu.start_game.comment", "Sector {1}, {2}", sector.Seed, L("difficulty." + self.difficulty)),
        )

    def buttons(self):
        return [self.page.PagedUI.BackButton()]

    def start(self):
        prep.StartScenario()

    def other_sector(self):
        prep.Configuration.RandomizeSector({})
        self.initialize()

    def breadcrumb(self, crumb):
        if crumb == "start":
            configure_standard_game(prep, self.difficulty)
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
