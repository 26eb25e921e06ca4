# The game log's entries: each entry type (as the game and LogFeeder log it) names its class here,
# made with the entry's data; the run's timeline shows it as a point with a label and a tooltip.

class LogEntry:
    def __init__(self, data):
        self.data = data

    def tooltip_info(self):
        return []

    def tooltip_width(self):
        return 300.0


class LogRacePicked(LogEntry):
    def label(self):
        return Race.All[self.data["race"]].LName


class LogPerkPicked(LogEntry):
    def label(self):
        return PerkKind.All[self.data["perk"]].LName


class LogTechInvented(LogEntry):
    def label(self):
        return TechKind.All[self.data["tech"]].LName


class LogMissionStarted(LogEntry):
    """A campaign mission's start; the run's mission is read from it."""

    def label(self):
        return L("mission." + self.data["id"], self.data["id"])


class LogScoring(LogEntry):
    """One scoring rule's score; the summary logged after it shows them all."""

    def hidden(self):
        return True

    def label(self):
        return str(self.data["label"])


class LogScoreSummary(LogEntry):
    """The scores, flattened as label0, info0, value0, label1, ..."""

    def label(self):
        return L("log.score_summary", "Score")

    def tooltip_info(self):
        lines = []
        index = 0
        while self.data.ContainsKey("label%d" % index):
            lines.append("%s: %s" % (self.data["label%d" % index], self.data["value%d" % index]))
            index += 1
        return lines


class LogWin(LogEntry):
    def label(self):
        return L("log.win", "Won with {1} points", self.data["score"])


class LogDefeat(LogEntry):
    def label(self):
        return L("log.defeat", "Defeat")

    def tooltip_info(self):
        return [str(self.data["reason"])]
