# The scenario a campaign mission plays: the standard scenario's sector and start, with the
# mission's goals, score and end.
name = "Campaign mission"

contents = [
    "standard-scenario/scenario.py",
    "campaign/missions.py",
    "campaign-scenario/mission.py",
]

starting_conditions = [
    "CampaignMission()",
    "TechnologyGoal()",
    "BaseResearch()",
]
