# Conditions the game activates by name (GlobalCondition expressions). A condition is bound to
# its GlobalCondition model and may react to triggers, supply effects and information.

class OdoCounting:
    """Always present in a game; this content counts nothing on the odometer yet."""

    def bind(self, cond):
        self.cond = cond


class LogFeeder:
    """Activated by the game log; this content feeds no events into it yet."""

    def bind(self, cond):
        self.cond = cond


class ResourceAdditionalInfo:
    """UI condition for extra resource information; this content adds none."""

    def bind(self, cond):
        self.cond = cond
