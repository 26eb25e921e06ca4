# English grammar for the game's texts: plurals, ordinals and sentences.

class EnglishLocaleRules:
    def plural(self, number, string_id):
        """A unit text reads "{1} month|{1} months": the first form for one, the second for
        any other number."""
        if not Localization.IsTranslated(string_id):
            return str(number)
        forms = Localization.L(string_id, None).split("|")
        form = forms[0] if number == 1 or len(forms) == 1 else forms[1]
        return form.replace("{1}", str(number))

    def ordinal(self, number):
        if 10 <= number % 100 <= 20:
            suffix = "th"
        else:
            suffix = {1: "st", 2: "nd", 3: "rd"}.get(number % 10, "th")
        return str(number) + suffix

    def make_sentence(self, text):
        text = text.strip()
        if not text:
            return text
        text = text[0].upper() + text[1:]
        if text[-1] not in ".!?:":
            text += "."
        return text

    def planet_type_referenced(self, planet_type):
        return planet_type.lower()
