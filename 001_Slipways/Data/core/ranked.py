# Ranked mode: each week one sector per difficulty, the same for every player, ranked by score on
# the ranked server. PageRanked (reached from the game mode menu) shows the week's sector, the
# player's result and the results table, and starts the week's ranked game (the standard scenario
# plus the rules of "modes/ranked"). RankedStorage checks the results the game keeps on disk.

RANKED_LEVELS = ["reasonable", "tough"]
RANKED_PACKAGES = ["modes/standard-scenario", "modes/ranked"]


class RankedStorage:
    """The check GameResult.IsValid runs on a result read from disk."""

    def is_valid(self, result, game_id):
        week = result["week"]
        return (result["mode"] == "ranked"
                and week is not None and week >= FeatureFlags.RankedMinWeek
                and result["difficulty"] in (0, 1, 2, 3, 4)
                and result["score"] >= 0
                and bool(result["playerID"]) and bool(game_id)
                and Seeds().sector_data_for(result["seed"]) is not None)


def ranked_final_save_name(week, difficulty):
    """Under the ranked save folder: the save GameResult.GetFinalSavePath finds."""
    return "results/week-%d-%d-final-save" % (week, difficulty)


def at(anchor_x, anchor_y, offset_x=0, offset_y=0):
    return {"anchor": Vector2(f(anchor_x), f(anchor_y)), "pivot": Vector2(f(anchor_x), f(anchor_y)),
            "offset": Vector2(f(offset_x), f(offset_y))}


class PageRanked(ScriptedPage):
    """The week's ranked sector (the latest week, or the week a breadcrumb names), the player's
    result and the results table, from the ranked server."""

    def __init__(self):
        self.week = None
        self.selector = None

    def initialize(self):
        config = prep.Configuration.GameConfig
        config.GameMode = "ranked"
        difficulty = prep.Views.ShowDifficultySelect({
            "storage_key": "ranked_difficulty",
            "levels": [{"id": level, "available": Permission.Yes(), "is_default": level == RANKED_LEVELS[0]}
                       for level in RANKED_LEVELS],
            "positioning": at(0.5, 1, 0, -90),
        })
        prep.Views.ShowSeedSelection({
            "read_only": True,
            "sector_types": [0],
            "quirks_unlocked": Permission.No(LS("menus.ranked.no_quirks", "A ranked sector comes as it is.")),
        }, None)
        settings = {} if self.week is None else {"selected_week": self.week}
        self.selector = prep.Views.ShowRankedSelector(settings)
        week_switcher = prep.Views.ShowWeekSwitcher({"positioning": at(0.5, 1, 0, -150)})
        prep.Views.ShowPlayerResult({"positioning": at(0, 0.5, 60, 0)})
        prep.Views.ShowHighscoreTable({"positioning": at(1, 0.5, -60, 0)})
        prep.Views.ShowRankedSwitcher({"positioning": at(0, 0.5, 10, 0), "delta": -1, "icon": "icon_prev"})
        prep.Views.ShowRankedSwitcher({"positioning": at(1, 0.5, -10, 0), "delta": 1, "icon": "icon_next"})
        prep.Views.SetupGamepadSupport({"sources": [difficulty, week_switcher], "bind_page_navigation": True})

    def can_start(self):
        page = self.selector.Page if self.selector is not None else None
        if page is None:
            return Permission.No(LS("menus.ranked.fetching", "Contacting the ranked server..."))
        if page.SeedInfo.week != page.SeedInfo.current:
            return Permission.No(LS("menus.ranked.archived", "This week is over."))
        return Permission.Yes()

    def buttons(self):
        start = self.page.PagedUI.ForwardButton(L("menus.ranked.start", "Play this week"), self.can_start())
        start.Callback = self.start
        return [self.page.PagedUI.BackButton(), start]

    def start(self):
        if not self.can_start().Allowed:
            return
        self.selector.CommitWeek()
        week = self.selector.Page.SeedInfo.week
        configuration = prep.Configuration
        config = configuration.GameConfig
        config.GameMode = "ranked"
        config.FinalSaveName = ranked_final_save_name(week, prep.SlipwaysAPI.DifficultyToNumber(config.Difficulty.ID))
        for package in RANKED_PACKAGES:
            if package not in config.NecessaryPackages:
                configuration.AddScenarioPackage(package)
        configuration.SetBreadcrumbs(["modes/ranked", str(week)])
        if not any(True for _ in prep.Council.Members):
            prep.Council.UsePreset("default")
        prep.StartScenario()

    def back_out(self):
        prep.Configuration.GameConfig.GameMode = "standard"
        return True

    def breadcrumb(self, crumb):
        """A week's number (as a ranked game or a preview leaves it) opens that week."""
        if crumb.isdigit():
            self.week = int(crumb)
            return CONSUMED
        return BreadcrumbResult.DoNotConsume
