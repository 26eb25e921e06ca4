# English texts; every other language is loaded on top of these.
name = "English"

contents = [
    "english/locale_rules.py",
    "english/text.xlsx",
    "english/ranked.xlsx",
    "english/campaign.xlsx",
    "english/quirks.xlsx",
]
