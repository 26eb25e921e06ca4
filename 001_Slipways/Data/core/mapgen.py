# Shapes for the map generator's zones (ZoneSpec): each tells whether a point lies inside it and
# picks random points inside it. Map units are unscaled; 'distance.scale' is applied afterwards.

class RingZone:
    """The area between two circles around the map's centre."""

    def __init__(self, inner_radius, outer_radius):
        self.inner = float(inner_radius)
        self.outer = float(outer_radius)

    def is_inside(self, point):
        distance = point.magnitude
        return self.inner <= distance <= self.outer

    def random_point_inside(self, rng):
        # A uniform pick in the bounding square; points outside are discarded by the generator.
        return Vector2(rng.Float(f(-self.outer), f(self.outer)), rng.Float(f(-self.outer), f(self.outer)))

    def in_out_factor(self, point):
        """0 at the inner edge, 1 at the outer edge."""
        span = self.outer - self.inner
        if span <= 0:
            return f(0)
        return f(Mathf.Clamp01(f((point.magnitude - self.inner) / span)))

    def __str__(self):
        return "ring %.1f-%.1f" % (self.inner, self.outer)
