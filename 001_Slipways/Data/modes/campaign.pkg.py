# The campaign mode: the galaxy map picks a mission, then the standard flow's races and sector set
# it up (see core/pages.py, whose mode card starts it).
name = "Campaign"

contents = [
    "standard/flows.py",
    "campaign/missions.py",
    "campaign/flows.py",
]
