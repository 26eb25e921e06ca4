# The ranked game's rules, played with the standard scenario on the week's sector (see
# core/ranked.py, whose page starts it).
name = "Ranked game"

contents = [
    "ranked/rules.py",
]

starting_conditions = [
    "RankedGame()",
]
