# Menu pages. A page object is driven by the game's PageScriptedInteraction: bind() hands it its
# page model, initialize() runs when the page becomes current, complete() returning None lets the
# menu move on, back_out() returning True drops the page when the player goes back.
# breadcrumb() lets a list of breadcrumbs (e.g. "first_game:no", "mode:standard", "start") walk
# the pages without a pointer.

CONSUMED = BreadcrumbResult.Consume
CONSUMED_AND_SKIPPED = BreadcrumbResult.Consume | BreadcrumbResult.SkipPage


class ScriptedPage:
    def bind(self, page):
        self.page = page

    def initialize(self):
        pass

    def move_in(self):
        pass

    def reset(self):
        pass

    def complete(self):
        return None

    def back_out(self):
        return True

    def delay(self):
        return f(0)

    def auto_skip(self):
        return False

    def breadcrumb(self, crumb):
        return BreadcrumbResult.DoNotConsume

    def show_menu(self, header, options, comment=None):
        menu = {"header": header, "options": options}
        if comment is not None:
            menu["comment"] = comment
        prep.Views.ShowMenu(menu)


class PageAskAboutFirstGame(ScriptedPage):
    """Asked after 'New game': a first game goes straight to a standard game at an easier
    difficulty, anyone else picks a game mode."""

    def initialize(self):
        self.show_menu(L("menu.first_game.header", "Have you played before?"), [
            {"label": L("menu.first_game.yes", "This is my first game"), "callback": self.first_game},
            {"label": L("menu.first_game.no", "I have played before"), "callback": self.played_before},
        ])

    def buttons(self):
        return [self.page.PagedUI.BackButton()]

    def first_game(self):
        self.page.PagedUI.PushAndGoTo("modes/standard", "StandardGameFlow('reasonable', first_game=True)")

    def played_before(self):
        self.page.PagedUI.PushAndGoTo("PageSelectGameMode()")

    def breadcrumb(self, crumb):
        if crumb == "first_game:yes":
            self.first_game()
            return CONSUMED_AND_SKIPPED
        if crumb == "first_game:no":
            self.played_before()
            return CONSUMED_AND_SKIPPED
        return BreadcrumbResult.DoNotConsume


class PageSelectGameMode(ScriptedPage):
    """The game modes this content offers, one card each (the standard game, the ranked week, the
    campaign); a card starts its mode, or first offers the mode's saved games (continue, delete or
    start anew). The page bar offers the statistics and achievements beside Back."""

    def initialize(self):
        prep.Views.ChangeBackground("main")
        selection = prep.Views.ShowModeSelect({"modes": self.modes()})
        prep.Views.SetupGamepadSupport({"sources": [selection], "bind_page_navigation": True})

    def modes(self):
        return [
            {"id": "standard", "start_game_callback": self.standard, "enabled": Permission.Yes(), "offset": Vector2(f(-300), f(0))},
            {"id": "ranked", "start_game_callback": self.ranked, "enabled": Permission.Yes(), "offset": Vector2(f(0), f(0))},
            {"id": "campaign", "start_game_callback": self.campaign, "enabled": Permission.Yes(), "offset": Vector2(f(300), f(0))},
        ]

    def buttons(self):
        statistics = PageBarButton(Label=L("menu.option.stats_and_achievements", "Statistics"), PadButton=3, Callback=self.statistics)
        return [self.page.PagedUI.BackButton(), statistics]

    def statistics(self):
        prep.Views.ShowStatsAchievementsWindow()

    def standard(self):
        self.page.PagedUI.PushAndGoTo("modes/standard", "StandardGameFlow()")

    def ranked(self):
        self.page.PagedUI.PushAndGoTo("PageRanked()")

    def campaign(self):
        self.page.PagedUI.PushAndGoTo("modes/campaign", "CampaignFlow()")

    def breadcrumb(self, crumb):
        if crumb == "mode:standard":
            self.standard()
            return CONSUMED_AND_SKIPPED
        if crumb in ("mode:ranked", "modes/ranked"):
            self.ranked()
            return CONSUMED_AND_SKIPPED
        if crumb == "mode:campaign":
            self.campaign()
            return CONSUMED_AND_SKIPPED
        return BreadcrumbResult.DoNotConsume


class PageCredits(ScriptedPage):
    def initialize(self):
        credits = prep.Views.ShowCredits()
        prep.Views.SetupGamepadSupport({"sources": [credits], "bind_page_navigation": True})

    def buttons(self):
        return [self.page.PagedUI.BackButton()]
