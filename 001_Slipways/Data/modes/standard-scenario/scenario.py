# The standard scenario, active in every standard game as a starting condition. It lays out the
# sector when the map generator is set up, surveys the planets near the wormhole when the
# scenario starts, and supplies the technology logic and the statistics page.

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


class StandardScenario:
    def bind(self, cond):
        self.cond = cond
        cond.ReactTo(Trigger.MapSetup, self.configure_map)
        cond.ReactTo(Trigger.ScenarioSetup, self.set_up_scenario)

    def activate(self):
        game.Technology.SetLogic(self.cond)
        # The information tab's and the statistics window's page.
        game.Stats.Add(StatSources.SummaryTab(0))

    # Map ##################################################################

    def configure_map(self, data):
        generator = data["generation"]
        generator.ZoneGeneration({
            "zones": [ZoneSpec(RingZone(inner, outer), count) for (inner, outer), count in SECTOR_ZONES],
        })
        generator.SignalWeights(SIGNAL_SIZES)
        for size, weights in NODE_TYPES.items():
            generator.NodeWeights(size, weights)
        generator.PlanetWeights(PLANET_TYPES)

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
        if game.GameConfig.CustomData.Has("show_briefing"):
            self.show_briefing()

    def show_briefing(self):
        """A game set up through the menu's pages opens with the briefing."""
        game.Dialogs.BriefingWindow([
            {"type": "briefing_text", "text": L("mission.briefing.standard",
                "Settle the sector's planets, join them with slipways and let them trade.")},
        ])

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
