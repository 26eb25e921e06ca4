# Flows of the campaign mode: the galaxy map picks a mission (with the techs drawn for it, which the
# mission unlocks), then the standard flow's races and sector (the mission's); the game starts as a
# campaign game playing the mission. A mission won comes back to the map through its win-only
# breadcrumb, which opens the next.

MISSION_PACKAGE = "modes/campaign-scenario"
CAMPAIGN_DIFFICULTY = "reasonable"
WON = "won:"


def is_won(mission_id):
    return prep.Selections.GetObject("campaign.won." + mission_id, False)


class CampaignFlow:
    """From the menu: the mission on the galaxy map, the council's races and perks, the sector,
    then the game."""

    def pages(self):
        return [PageChooseMission(), PageChooseRaces(), PageChooseMissionSector()]


class PageChooseMission(ScriptedPage):
    def __init__(self):
        self.selector = None
        self.techs = {}

    def initialize(self):
        config = prep.Configuration.GameConfig
        config.GameMode = "campaign"
        prep.Configuration.SetDifficulty(CAMPAIGN_DIFFICULTY)
        for m in MISSIONS:
            if m["id"] not in self.techs:
                rng = Randomness.SeededRNG("campaign", m["id"])
                self.techs[m["id"]] = list(prep.Technology.Randomization.RandomTechs(TechParameters(), m["techs"], [], rng))
        prep.Views.ChangeBackground("galaxy")
        self.selector = show_page(prep.Views.ShowScenarioSelector({
            "position": Vector3(f(0), f(0), f(10)),
            "rotation": Vector3.zero,
            "size": f(5),
            "scenarios": [self.scenario(m) for m in MISSIONS],
        }))

    def available(self, m):
        missing = [r for r in m["requires"] if not is_won(r)]
        if missing:
            return Permission.No(LS("menus.campaign.requires", "Win {1} first.", mission_name(mission(missing[0]))))
        return Permission.Yes()

    def scenario(self, m):
        techs = ", ".join(kind.LName for kind in self.techs[m["id"]])
        return {
            "id": m["id"],
            "normalized_position": m["position"],
            "label": mission_name(m),
            "description": L("menus.campaign.mission", "{1}\nTechnologies: {2}", mission_goal(m), techs),
            "icon": "icon_mission",
            "tag": mission_name(m),
            "available": self.available(m),
            "requires": m["requires"],
        }

    def chosen(self):
        selected = self.selector.Selected if self.selector is not None else None
        if selected is None or not selected.Available.Allowed:
            return None
        return selected

    def buttons(self):
        ready = Permission.Yes() if self.chosen() is not None else \
            Permission.No(LS("menus.campaign.choose", "Choose a mission on the map."))
        return [self.page.PagedUI.BackButton(), self.page.PagedUI.ForwardButton(L("menus.navigation.next", "Next"), ready)]

    def complete(self):
        chosen = self.chosen()
        if chosen is None:
            return False
        prep.Configuration.SetSectorFromSeed(mission(chosen.ID)["seed"])
        data = prep.Configuration.GameConfig.CustomData
        data.Set("mission", chosen.ID)
        data.Set("mission_techs", ",".join(kind.ID for kind in self.techs[chosen.ID]))
        return None

    def back_out(self):
        prep.Configuration.GameConfig.GameMode = "standard"
        return True

    def breadcrumb(self, crumb):
        """A mission won (its game's win-only breadcrumb) opens the missions that require it."""
        if crumb.startswith(WON):
            prep.Selections.SetObject("campaign.won." + crumb[len(WON):], True)
            prep.Selections.SaveToDisk()
            return CONSUMED
        return BreadcrumbResult.DoNotConsume


class PageChooseMissionSector(PageChooseSector):
    # A mission's sector comes as it is.
    quirks = False

    def start(self):
        configuration = prep.Configuration
        config = configuration.GameConfig
        config.GameMode = "campaign"
        if MISSION_PACKAGE not in config.NecessaryPackages:
            configuration.AddScenarioPackage(MISSION_PACKAGE)
        configuration.SetBreadcrumbs(["mode:campaign"], [WON + config.CustomData.Get("mission")])
        config.CustomData.Set(SHOW_BRIEFING, True)
        seat_default_council(prep)
        prep.StartScenario()
