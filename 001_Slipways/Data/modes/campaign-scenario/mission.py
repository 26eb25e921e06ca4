# A campaign mission, active in every campaign game as a starting condition: the standard
# scenario's sector, start and technology logic, with the mission's goals (each a row on the
# mission goals page and points on the campaign's ranks), its banner and its end. The mission is
# the one the galaxy map chose (the configuration's "mission"), with the techs it drew.

WIN_POINTS = 10
TECH_POINTS = 5


class CampaignMission(StandardScenario):
    def activate(self):
        self.mission = mission(game.GameConfig.CustomData.Get("mission"))
        game.Technology.SetLogic(self.cond)
        game.Stats.Add(CampaignStatSources.MissionGoalsTab(0))
        game.Stats.Add(StatSources.SummaryTab(1))
        game.Scoring.AddRule(GoalScore(self))

    def set_up_scenario(self, data):
        StandardScenario.set_up_scenario(self, data)
        for tech_id in game.GameConfig.CustomData.Get("mission_techs").split(","):
            game.Technology.Unlock(TechKind.All[tech_id], UnlockSource.FromScenario())
        game.GameLog.Log("LogMissionStarted", {"id": self.mission["id"]})

    def show_briefing(self):
        game.Dialogs.BriefingWindow([
            {"type": "briefing_text", "text": L("mission.briefing." + self.mission["id"], str(mission_goal(self.mission)))},
        ])

    def loadable_expression(self):
        return "find_cond('CampaignMission()')"

    def goal_message(self):
        content = MessageContent()
        content.Important = True
        content.ShortText = str(mission_goal(self.mission))
        return content

    # Goal #################################################################

    def points(self):
        return WIN_POINTS

    def title(self):
        return mission_name(self.mission)

    def completed(self):
        return len(colonies()) >= self.mission["colonies"]

    def secondary_goal_info(self):
        return {"order": 0, "description": mission_goal(self.mission), "completed": self.completed()}

    # The end ##############################################################

    def check_the_end(self, data):
        if self.completed():
            game.WinningLosing.EndScenario({
                "Outcome": "win",
                "Heading": LS("mission.won", "Mission accomplished"),
                "BannerContents": mission_name(self.mission),
                "ShownElements": ["undo", "screenshot", "scoring_summary", "picks", "breakdown", "end_banner"],
            })
        elif data["turn"] >= self.mission["years"]:
            game.WinningLosing.EndScenario({
                "Outcome": "loss",
                "Defeat": True,
                "Heading": LS("scenario.lost", "Out of time"),
                "Comment": LS("mission.lost.comment", "The mission's colonies were not settled in time."),
            })

    def scenario_complete(self, data):
        if data.ContainsKey("record"):
            record = data["record"]
            record.SetRunDescription(mission_name(self.mission))
            record.SaveToDisk()


class TechnologyGoal:
    """The mission's second goal: a technology invented before the mission ends."""

    def bind(self, cond):
        self.cond = cond

    def activate(self):
        game.Scoring.AddRule(GoalScore(self))

    def points(self):
        return TECH_POINTS

    def title(self):
        return LS("mission.goal.tech", "Invent a technology.")

    def completed(self):
        return any(True for _ in game.Technology.AllInvented)

    def secondary_goal_info(self):
        return {"order": 1, "description": self.title(), "completed": self.completed()}


class GoalScore:
    """A goal's points on the campaign's ranks, once it is met."""

    def __init__(self, goal):
        self.goal = goal

    def id(self):
        return self.goal.__class__.__name__

    def kind(self):
        return ScoreKind.Addition

    def title(self):
        return self.goal.title()

    def description(self):
        return L("score.goal.desc", "{1} points for the goal.", self.goal.points())

    def calculate_score(self, fraction):
        points = self.goal.points() if self.goal.completed() else 0
        return Score.Add(str(self.goal.title()), points)
