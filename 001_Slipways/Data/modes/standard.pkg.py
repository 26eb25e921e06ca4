# The standard game mode: the flows that configure a standard game.
name = "Standard game"

contents = [
    "standard/flows.py",
]
