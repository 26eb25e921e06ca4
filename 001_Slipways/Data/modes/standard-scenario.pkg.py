# The scenario a standard game plays: map layout, starting planets and technology logic.
name = "Standard scenario"

contents = [
    "standard-scenario/scenario.py",
]

starting_conditions = [
    "StandardScenario()",
    "BaseResearch()",
]
