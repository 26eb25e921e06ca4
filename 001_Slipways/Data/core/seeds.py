# Sector seeds. A seed reads "STD-0123ABCD": a sector type code, then eight base-36 digits that
# carry a 40-bit number. The number, offset so it always needs more than 32 bits, is the game
# seed the map generator starts from; the same seed text always gives the same sector. The codes
# of the sector's quirks follow the number, in their order: "STD-0123ABCD-RICH-SHORT".

SEED_VERSION = 3
SEED_DIGITS = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ"
SEED_NUMBER_DIGITS = 8
SEED_NUMBER_LIMIT = 1 << 40
NUMERIC_SEED_OFFSET = 1 << 40


def standard_sector_mutator():
    return {
        "id": "sector.standard",
        "kind": "sector_type",
        "label": LS("mutator.sector.standard", "Standard sector"),
        "description": LS("mutator.sector.standard.desc", "A sector without peculiarities."),
        "hidden": False,
        "score_modifier": 0,
        "packages": [],
        "conditions": [],
        "effects": [],
    }


# Quirks a player may add to a sector: the code that names it in a seed, its id (after "quirk."),
# its kind (a sector has at most one quirk of a kind), its score modifier in percent, its effect,
# its English label and description.
QUIRKS = [
    ("RICH", "rich_start", "starting_cash", -10, "increase(starting.cash, 50%)",
        "Rich start", "The council grants half as many credits again at the start."),
    ("LEAN", "lean_start", "starting_cash", 10, "reduce(starting.cash, 50%)",
        "Lean start", "The council grants half the credits at the start."),
    ("SHORT", "short_slipways", "slipway_range", 20, "reduce(slipway.range, 25%)",
        "Short slipways", "Slipways reach a quarter less far."),
]


def quirk_mutator(code):
    """The mutator of the quirk a seed names with this code, or None for an unknown code."""
    for c, id, kind, modifier, effect, label, description in QUIRKS:
        if c == code:
            return {
                "id": "quirk." + id,
                "kind": kind,
                "label": LS("mutator.quirk." + id, label),
                "description": LS("mutator.quirk." + id + ".desc", description),
                "hidden": False,
                "score_modifier": modifier,
                "packages": [],
                "conditions": [],
                "effects": [effect],
            }
    return None


# Sector types by seed index: the code that starts their seeds, the mutator describing them and
# the area of the galaxy map (normalized coordinates) they occupy.
SECTOR_TYPES = [
    {"code": "STD", "mutator": standard_sector_mutator, "center": (0.0, 0.0), "radius": 0.5},
]


def encode_seed_number(number):
    digits = ""
    for _ in range(SEED_NUMBER_DIGITS):
        digits = SEED_DIGITS[number % 36] + digits
        number = number // 36
    return digits


def decode_seed_number(text):
    number = 0
    for char in text:
        digit = SEED_DIGITS.find(char)
        if digit < 0:
            return None
        number = number * 36 + digit
    return number


class Seeds:
    def refresh(self):
        """The sector types and quirks are fixed in this content: nothing to read again."""
        pass

    def generate_seed(self, options):
        """A seed of the sector type 'big' names (else the first), for the number 'prepared_seed'
        gives (the galaxy map's position of the sector), else a random one, with as many quirks of
        different kinds as 'main' asks for, drawn at random."""
        options = options or {}
        index = options["big"] if "big" in options and options["big"] is not None else 0
        if "prepared_seed" in options and options["prepared_seed"] is not None:
            number = int(options["prepared_seed"]) % SEED_NUMBER_LIMIT
        else:
            number = int(Randomness.Long(SEED_NUMBER_LIMIT))
        count = options["main"] if "main" in options and options["main"] is not None else 0
        pool = list(QUIRKS)
        codes, kinds = [], []
        while len(codes) < count and pool:
            code, _, kind = pool.pop(Randomness.Int(0, len(pool)))[:3]
            if kind not in kinds:
                codes.append(code)
                kinds.append(kind)
        return "-".join([SECTOR_TYPES[index]["code"], encode_seed_number(number)] + codes)

    def force_mutators(self, seed, mutator_ids):
        """The seed of the same sector carrying the quirks named, in their order."""
        codes = [next(q[0] for q in QUIRKS if "quirk." + q[1] == id) for id in mutator_ids]
        return "-".join(str(seed).split("-")[:2] + codes)

    def sector_data_for(self, seed):
        """The sector a seed stands for, or None when the text is not a valid seed (an unknown
        quirk or two quirks of one kind make it none)."""
        text = str(seed).strip().upper()
        parts = text.split("-")
        if len(parts) < 2 or len(parts[1]) != SEED_NUMBER_DIGITS:
            return None
        index = next((i for i, t in enumerate(SECTOR_TYPES) if t["code"] == parts[0]), None)
        number = decode_seed_number(parts[1])
        if index is None or number is None or number >= SEED_NUMBER_LIMIT:
            return None
        quirks = [quirk_mutator(code) for code in parts[2:]]
        if None in quirks or len(set(q["kind"] for q in quirks)) < len(quirks):
            return None
        return {
            "seed": text,
            "seed_version": SEED_VERSION,
            "sector_type_index": index,
            "numeric_seed": NUMERIC_SEED_OFFSET + number,
            "mutators": [SECTOR_TYPES[index]["mutator"]()] + quirks,
        }

    def sector_types(self):
        return [
            {
                "seed_index": i,
                "seed_version": SEED_VERSION,
                "area_center": Vector2(f(t["center"][0]), f(t["center"][1])),
                "area_radius": t["radius"],
                "shaping_offset": Vector2.zero,
                "permission": Permission.Yes(),
                "mutator": t["mutator"](),
            }
            for i, t in enumerate(SECTOR_TYPES)
        ]

    def ui_available_mutators(self):
        """Quirks a player may add to a sector."""
        return [quirk_mutator(q[0]) for q in QUIRKS]
