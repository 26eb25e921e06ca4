# The base package: every game and the menu load it first.
name = "Core"
description = "Resources, planets, industries, structures, technologies, races and the rules and pages they use."
version = "1.0"

contents = [
    "core/rules.py",
    "core/seeds.py",
    "core/mapgen.py",
    "core/conditions.py",
    "core/gamelog.py",
    "core/pages.py",
    "core/ranked.py",
    "core/core.xlsx",
]
