# The campaign's missions, in the order they are won: each is played on its own sector, is won by
# settling its colonies before its years run out, and opens once the missions it requires are won.
# Its techs are the tiers (one digit each) the galaxy map draws them for.

MISSIONS = [
    {"id": "landfall", "seed": "STD-00000002", "position": Vector2(f(-0.4), f(0)), "colonies": 2, "years": 10, "techs": "0", "requires": []},
    {"id": "frontier", "seed": "STD-00000005", "position": Vector2(f(0.4), f(0.2)), "colonies": 3, "years": 15, "techs": "01", "requires": ["landfall"]},
]


def mission(mission_id):
    return [m for m in MISSIONS if m["id"] == mission_id][0]


def mission_name(m):
    return LS("mission." + m["id"], m["id"])


def mission_goal(m):
    return LS("mission.goal", "Settle {1} colonies within {2} years.", m["colonies"], m["years"])
