/*
 * Matches the player's planets against fixed planet patterns to suggest production loops. Each
 * pattern is a flat ordered list of pattern planets, each with allowed (planet kind, industry)
 * pairs and links to other planets by id. The finder fills these planets one by one in list order
 * with backtracking, and it rejects any assignment whose links would cross on the map. LookForLoop
 * returns the first full match over KnownPatterns, LookForCloseMatches collects every assignment
 * that leaves only the last pattern planet open, and FindExtension turns the first close match
 * that has a non-crossing free element into a suggested extension. LoopPatterns builds all
 * patterns once, in static fields.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Randomizing;
using Meve.Worlds;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Maths;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Planets;


namespace Slipways.Main.Tutorials.LoopFinding
{
    /// <summary>
    /// Declares no fields; every search works only on the collections passed in or created per
    /// call.
    /// </summary>
    [Transient]
    public class LoopFinder : Model
    {
        /// <summary>
        /// Elements without a planet kind are dropped first. Patterns are tried in KnownPatterns
        /// order, so the tricky patterns are tried before the generated ones. The first hit is
        /// returned, or null if no pattern matches.
        /// </summary>
        public FoundLoop LookForLoop(IConnectionKind connKind, ICollection<ILoopElement> candidates)
        {
            List<ILoopElement> elements = FilterLoopElements(candidates);

            foreach (PlanetPattern pattern in LoopPatterns.KnownPatterns)
            {
                FoundLoop loop = LookForPattern(connKind, pattern, elements);

                if (loop != null)
                    return loop;
            }

            return null;
        }

        public FoundLoop LookForPattern(IConnectionKind connKind, PlanetPattern pattern, ICollection<ILoopElement> candidates)
        {
            // Filters the candidates itself, so it also works when called directly and not only
            // through LookForLoop.
            List<ILoopElement> elements = FilterLoopElements(candidates);

            var used = new Dictionary<int, ILoopElement>();
            var result = LookForPatternRecursively(connKind, pattern, elements, used);

            if (result != null)
                return new FoundLoop
                {
                    pattern = pattern,
                    assignments = result
                };

            return null;
        }

        /// <summary>
        /// Depth-first backtracking. The number of assigned ids is the list index of the next
        /// pattern planet to fill, so planets are filled strictly in list order. Each planet's
        /// conns must therefore name ids of planets earlier in the list, because used[connIndex] is
        /// read for them. On success the same used dictionary is returned, not a copy. On failure,
        /// every entry this call added has been removed again.
        /// </summary>
        public Dictionary<int, ILoopElement> LookForPatternRecursively(IConnectionKind connKind, PlanetPattern pattern, List<ILoopElement> free, Dictionary<int, ILoopElement> used)
        {
            if (used.Count == pattern.planets.Count)
            {
                // A complete assignment still fails if any two of its links cross.
                if (CheckForCrossedConnections(pattern, used))
                    return null;

                return used;
            }

            PatternPlanet lookingFor = pattern.planets[used.Count];

            IEnumerable<ILoopElement> candidates = free
                .Where( p =>
                {
                    // FirstOrDefault on a tuple list yields (null, null) when no option has this
                    // planet kind, so a null Item1 means the kind is not allowed here.
                    var kindEntry = lookingFor.options.FirstOrDefault(o =>
                        o.Item1 == p.GetPlanetKind().ID);

                    // An element that already has an industry must have exactly the industry that
                    // the option pairs with its kind; an element without an industry passes.
                    return kindEntry.Item1 != null
                           && (p.GetPlanetIndustry() == null || p.GetPlanetIndustry().ID == kindEntry.Item2);
                })
                .Where(p => lookingFor.conns.All(connIndex =>
                    IsConnectable(connKind, p, used[connIndex])));

            foreach (ILoopElement candidate in candidates.ToArray())
            {
                // One element may not fill two pattern planets.
                if (used.ContainsValue(candidate))
                    continue;

                // The entry is keyed by the pattern planet's id, which may be negative, and not by
                // its list position.
                used[lookingFor.id] = candidate;
                var result = LookForPatternRecursively(connKind, pattern, free, used);

                if (result != null)
                    return result;
                else
                    used.Remove(lookingFor.id);
            }

            return null;
        }

        /// <summary>
        /// Searches every pattern including the reshuffled copies. For a supported pattern, either
        /// its last food-loop planet or its negative-id support planet can therefore be the one
        /// left open. Results are listed pattern by pattern, in KnownPatternsWithReshuffles order.
        /// </summary>
        public List<CloseMatch> LookForCloseMatches(IConnectionKind connKind, List<ILoopElement> free)
        {
            int count = 0;
            var results = new List<Dictionary<int, ILoopElement>>();
            var closeMatches = new List<CloseMatch>();

            foreach (PlanetPattern pattern in LoopPatterns.KnownPatternsWithReshuffles)
            {
                // results is reused for each pattern, so it is cleared before each pattern's
                // search.
                results.Clear();
                count += LookForCloseMatches(connKind, pattern, free, new Dictionary<int, ILoopElement>(), results);

                closeMatches.AddRange(results.Select(assignment =>
                {
                    // The open planet is the first pattern id missing from the assignment. Because
                    // planets are filled in list order, this is always the last planet in the
                    // list.
                    int missingPlanetId = pattern.planets.Select(pp => pp.id)
                        .First(id => !assignment.ContainsKey(id));

                    return new CloseMatch
                    {
                        pattern = pattern,
                        assignments = assignment,
                        missingPlanetId = missingPlanetId,
                    };
                }));
            }

            return closeMatches;
        }

        /// <summary>
        /// Same walk as LookForPatternRecursively, but it stops one planet short, does not stop at
        /// the first hit and collects every such assignment. It returns how many assignments it
        /// added to output.
        /// </summary>
        public int LookForCloseMatches(IConnectionKind connKind, PlanetPattern pattern, List<ILoopElement> free, Dictionary<int, ILoopElement> used, List<Dictionary<int, ILoopElement>> output)
        {
            if (used.Count == pattern.planets.Count - 1)
            {
                if (CheckForCrossedConnections(pattern, used))
                    return 0;

                // used keeps changing as the walk backtracks, so each hit is stored as a copy.
                output.Add(new Dictionary<int, ILoopElement>(used));
                return 1;
            }
            else
            {
                PatternPlanet lookingFor = pattern.planets[used.Count];

                IEnumerable<ILoopElement> candidates = free
                    .Where( p =>
                    {
                        var kindEntry = lookingFor.options.FirstOrDefault(o =>
                            o.Item1 == p.GetPlanetKind().ID);

                        return kindEntry.Item1 != null
                               && (p.GetPlanetIndustry() == null || p.GetPlanetIndustry().ID == kindEntry.Item2);
                    })
                    .Where(p => lookingFor.conns.All(connIndex =>
                        IsConnectable(connKind, p, used[connIndex])));

                int count = 0;

                foreach (ILoopElement candidate in candidates.ToArray())
                {
                    if (used.ContainsValue(candidate))
                        continue;

                    used[lookingFor.id] = candidate;

                    count += LookForCloseMatches(connKind, pattern, free, used, output);
                    // Removing the entry after each candidate, whether it was found or not,
                    // restores used for the next candidate and for the caller.
                    used.Remove(lookingFor.id);
                }

                return count;
            }
        }

        private List<ILoopElement> FilterLoopElements(ICollection<ILoopElement> elements)
        {
            // Dropping elements with no planet kind lets the option lookups read
            // GetPlanetKind().ID directly.
            var candidates = elements
                .Where(e => e.GetPlanetKind() != null)
                .ToList();

            return candidates;
        }

        /// <summary>
        /// Close matches are tried in the given order, and the first one with a usable element
        /// wins. The suggested planet kind is drawn at random from the open planet's options. Null
        /// is returned when no match can be extended.
        /// </summary>
        public LoopExtension FindExtension(IRNG rng, ICollection<ILoopElement> elements, IEnumerable<CloseMatch> closeMatches)
        {
            foreach (CloseMatch match in closeMatches)
            {
                ILoopElement victim = FindConvenientExtension(elements, match);

                if (victim != null)
                {
                    string planetKind = rng.Pick(match.MissingPlanet.options).Item1;

                    return new LoopExtension
                    {
                        match = match,
                        victim = victim,
                        planetKind = planetKind
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Tries every element not already in the match, nearest first. It returns the first
        /// element whose links to the open planet's neighbours cross none of the match's links.
        /// </summary>
        private ILoopElement FindConvenientExtension(ICollection<ILoopElement> options, CloseMatch match)
        {
            PatternPlanet missingPlanet = match.MissingPlanet;

            foreach (ILoopElement option in options
                .Where(o => !match.assignments.ContainsValue(o))
                .OrderBy(option => DistanceToConns(option, missingPlanet, match.assignments))
                .ToArray())
            {
                // A trial copy keeps match.assignments untouched while each option is tested.
                var candidate = new Dictionary<int, ILoopElement>(match.assignments);
                candidate[missingPlanet.id] = option;

                if (!CheckForCrossedConnections(match.pattern, candidate))
                    return option;
            }

            return null;
        }

        private float DistanceToConns(ILoopElement candidate, PatternPlanet hole, Dictionary<int, ILoopElement> others)
        {
            // Sums straight-line distances from the candidate to each element the open planet
            // links to; distances of 3 and 4 give 7. Every id in hole.conns must already be
            // assigned, which holds for the last planet of a pattern.
            return hole.conns.Sum(h => (others[h].Position - candidate.Position).magnitude);
        }

        private bool CheckForCrossedConnections(PlanetPattern pattern, Dictionary<int, ILoopElement> used)
        {
            // Collects one segment per link whose two ends are both assigned, so a partial
            // assignment is checked only on its finished links. Each pair of segments is then
            // tested once, so 4 segments give 6 tests, and the method returns true at the first
            // intersection.
            var edges = new List<(ILoopElement, ILoopElement)>();

            foreach (PatternPlanet p1 in pattern.planets)
            {
                foreach (int p2i in p1.conns)
                {
                    if (used.ContainsKey(p1.id) && used.ContainsKey(p2i))
                    {
                        edges.Add((used[p1.id], used[p2i]));
                    }
                }
            }

            for (int i = 0; i < edges.Count; i++)
            {
                for (int j = i + 1; j < edges.Count; j++)
                {
                    ILoopElement start1 = edges[i].Item1;
                    ILoopElement end1 = edges[i].Item2;
                    ILoopElement start2 = edges[j].Item1;
                    ILoopElement end2 = edges[j].Item2;

                    if (Intersecting.SegmentsIntersect(start1.Position, end1.Position, start2.Position, end2.Position))
                        return true;
                }
            }

            return false;
        }

        private bool IsConnectable(IConnectionKind connKind, ILoopElement p1, ILoopElement p2)
        {
            return p1.ConnectsTo(connKind, p2);
        }
    }

    /// <summary>
    /// Result of a full match; assignments maps each pattern planet id to the element filling it.
    /// </summary>
    public class FoundLoop
    {
        public PlanetPattern pattern;
        public Dictionary<int, ILoopElement> assignments;

        /// <summary>
        /// Pins an industry suggestion on each assigned planet that has no industry yet.
        /// skipSupporting leaves out the planets with negative ids. Values are cast to Planet, so
        /// every assigned element must be one.
        /// </summary>
        public void PinSuggestions(World world, bool skipSupporting = false)
        {
            UIMNodePopups popups = world.Only<UIMNodePopups>();
            foreach (KeyValuePair<int, ILoopElement> entry in assignments)
            {
                int id = entry.Key;

                if (id < 0 && skipSupporting)
                    continue;

                var planet = (Planet)entry.Value;

                if (planet.HasIndustry)
                    continue;

                // The industry is the one paired with the planet's own kind in that pattern
                // planet's options.
                string kind = pattern.planets.First(pp => pp.id == id).options.First(o => o.Item1 == planet.Kind.ID).Item2;

                // fac_bots is replaced by fac_joint when any perk activation in the world has the
                // joint_factories perk.
                if (kind == "fac_bots")
                {
                    if (world.All<Main.Empires.Races.Perks.PerkActivation>().Any(pa => pa.Perk.ID == "joint_factories"))
                        kind = "fac_joint";
                }

                popups.PinPopup(planet, IndustryKind.All[kind]);
            }
        }
    }

    /// <summary>
    /// An assignment that fills every pattern planet except the one with missingPlanetId.
    /// </summary>
    public class CloseMatch
    {
        public PlanetPattern pattern;
        public Dictionary<int, ILoopElement> assignments;
        public int missingPlanetId;

        /// <summary>
        /// Looks up the open planet by id, not by position.
        /// </summary>
        public PatternPlanet MissingPlanet => pattern.planets.Find(pp => pp.id == missingPlanetId);
    }

    /// <summary>
    /// victim is the element chosen to fill the open planet, and planetKind is one of that planet's
    /// allowed kinds.
    /// </summary>
    public class LoopExtension
    {
        public CloseMatch match;
        public ILoopElement victim;
        public string planetKind;
    }

    public class PlanetPattern
    {
        public List<PatternPlanet> planets = new List<PatternPlanet>();

        /**
         * Expects to find this stuff
         * 1.) A PatternPlanet (actual patterns are also PatternPlanets)
         * 2.) A number of PatternPlanets
         */
        public PlanetPattern(params object[] elements)
        {
            // Nested patterns are flattened into their planets in argument order and share the
            // same PatternPlanet objects; arguments of any other type are ignored. So new
            // PlanetPattern(Settle(...), MiningFoodLoop) lists ids 0, 1, 2, 3.
            foreach (var element in elements)
            {
                if (element is PatternPlanet pp)
                {
                    planets.Add(pp);
                }

                if (element is PlanetPattern pattern)
                {
                    planets.AddRange(pattern.planets);
                }
            }
        }
    }

    /// <summary>
    /// options lists the allowed (planet kind, industry) pairs, and conns lists the ids of the
    /// pattern planets this one must connect to.
    /// </summary>
    public class PatternPlanet
    {
        public int id;
        public List<(string, string)> options = new List<(string, string)>();
        public List<int> conns = new List<int>();
    }

    public static class LoopPatterns
    {
        // Attempts to generate a version of the pattern where all negative id's are at the end
        private static PlanetPattern MinusPlusShuffled(PlanetPattern pattern)
        {
            // Patterns without negative ids yield null, and KnownPatternsWithReshuffles drops
            // those. The sort key keeps non-negative ids ascending and maps a negative id to 1000
            // minus it, so -1 becomes 1001 and sorts behind ids up to 999. For example, 0, -1, 1,
            // 2 becomes 0, 1, 2, -1.
            if (!pattern.planets.Any(p => p.id < 0))
                return null;
            else
                return new PlanetPattern(
                    pattern.planets
                        .OrderBy(pp => pp.id < 0 ? 1000 - pp.id : pp.id)
                        .ToArray()
                );
        }
        
        private static PlanetPattern Settle(string kind, string industry)
        {
            // A one-planet pattern with id 0 and no links, which the other planets link back to.
            return new PlanetPattern(
                new PatternPlanet
                {
                    id = 0,
                    options =
                    {
                        (kind, industry)
                    },
                }
            );
        }

        private static IEnumerable<PlanetPattern> GenerateLoops(ICollection<PlanetPattern> leftHandSides, IEnumerable<PlanetPattern> foodLoops)
        {
            // Combines every left-hand side with every food loop, with the food loop as the outer
            // loop; 6 left-hand sides and 3 food loops give 18 patterns.
            foreach (PlanetPattern foodLoop in foodLoops)
            {
                foreach (PlanetPattern lhs in leftHandSides)
                {
                    yield return new PlanetPattern(lhs, foodLoop);
                }
            }
        }

        /// <summary>
        /// The option lists are shared: pattern planets assigned one of these lists hold the same
        /// instance, as SupportedJungle and SupportedSwamp both do with PeopleTech.
        /// </summary>
        private static List<(string, string)> CleanFoodSources = new List<(string, string)>
        {
            ("earthlike", "earth_agro"),
            ("jungle", "jun_farm"),
            ("ocean", "ocean_algae"),
            ("swamp", "swamp_farm"),
        };

        private static List<(string, string)> PeopleOre = new List<(string, string)>
        {
            ("mining", "mining_mine"),
            ("remnant", "rem_scrap"),
        };
        private static List<(string, string)> PeopleOrganics = new List<(string, string)>
        {
            ("swamp", "swamp_breed"),
            ("primordial", "pri_hunt"),
            ("earthlike", "earth_pristine"),
        };
        private static List<(string, string)> PeopleDoubleOrganics = new List<(string, string)>
        {
            ("swamp", "swamp_breed"),
            ("primordial", "pri_hunt"),
        };
        private static List<(string, string)> PeopleWater = new List<(string, string)>
        {
            ("ocean", "ocean_water"),
            ("primordial", "pri_water"),
            ("earthlike", "earth_pristine"),
        };
        private static List<(string, string)> PeopleTech = new List<(string, string)>
        {
            ("remnant", "rem_dismantle"),
        };


        // Start with single planets settled

        // standard pattners
        private static readonly PlanetPattern SettleEarthlike = Settle("earthlike", "earth_hive");

        // Tricky, but fine
        private static readonly PlanetPattern SupportedArctic =
            new PlanetPattern(Settle("arctic", "arctic_colony"), new PatternPlanet
            {
                id = -1,
                options = PeopleOrganics,
                conns = { 0 },
            });

        /// <summary>
        /// Like the arctic side above, each supported side adds a planet with id -1 linked to the
        /// settled planet 0. The negative id is what skipSupporting and MinusPlusShuffled act on.
        /// </summary>
        private static readonly PlanetPattern SupportedOcean =
            new PlanetPattern(Settle("ocean", "ocean_colony"), new PatternPlanet
            {
                id = -1,
                options = PeopleOre,
                conns = { 0 },
            });

        private static readonly PlanetPattern SupportedArid =
            new PlanetPattern(Settle("arid", "arid_colony"), new PatternPlanet
            {
                id = -1,
                options = PeopleWater,
                conns = { 0 },
            });

        private static readonly PlanetPattern SupportedJungle =
            new PlanetPattern(Settle("jungle", "jun_colony"), new PatternPlanet
            {
                id = -1,
                options = PeopleTech,
                conns = { 0 },
            });

        private static readonly PlanetPattern SupportedSwamp =
            new PlanetPattern(Settle("swamp", "swamp_colony"), new PatternPlanet
            {
                id = -1,
                options = PeopleTech,
                conns = { 0 },
            });

        // these can be attached to a food loop
        private static readonly PlanetPattern[] LeftHandSides =
        {
            SettleEarthlike,
            SupportedArctic,
            SupportedOcean,
            SupportedArid,
            SupportedJungle,
            SupportedSwamp,
        };

        /// <summary>
        /// Food loops number their planets from 1 and link to the settled planet 0, so they can
        /// only be searched after a pattern part that holds id 0.
        /// </summary>
        private static readonly PlanetPattern RemnantFoodLoop =
            new PlanetPattern(
                new PatternPlanet
                {
                    id = 1,
                    options =
                    {
                        ("remnant", "remnant_bots"),
                    },
                    conns =
                    {
                        0,
                    },
                },
                new PatternPlanet
                {
                    id = 2,
                    options = CleanFoodSources,
                    conns = { 1, 0 },
                }
            );

        private static readonly PlanetPattern MiningFoodLoop =
            new PlanetPattern(
                new PatternPlanet
                {
                    id = 1,
                    options = PeopleOre,
                    conns =
                    {
                        0,
                    },
                },
                new PatternPlanet
                {
                    id = 2,
                    options =
                    {
                        ("factory", "fac_bots"),
                    },
                    conns =
                    {
                        1,
                    },
                },
                new PatternPlanet
                {
                    id = 3,
                    options = CleanFoodSources,
                    conns = { 2, 0 },
                }
            );

        private static readonly PlanetPattern PrimordialFoodLoop =
            new PlanetPattern(
                new PatternPlanet
                {
                    id = 1,
                    options = PeopleOrganics,
                    conns =
                    {
                        0,
                    },
                },
                new PatternPlanet
                {
                    id = 2,
                    options =
                    {
                        ("primordial", "pri_farm"),
                    },
                    conns =
                    {
                        1,
                        0,
                    },
                }
            );
        
        /// <summary>
        /// Same shape as PrimordialFoodLoop, but the first planet's options leave out the earthlike
        /// pair.
        /// </summary>
        private static readonly PlanetPattern PrimordialFoodLoopDoubleOrganics =
            new PlanetPattern(
                new PatternPlanet
                {
                    id = 1,
                    options = PeopleDoubleOrganics,
                    conns =
                    {
                        0,
                    },
                },
                new PatternPlanet
                {
                    id = 2,
                    options =
                    {
                        ("primordial", "pri_farm"),
                    },
                    conns =
                    {
                        1,
                        0,
                    },
                }
            );

        // these can be attached to our startup planet
        private static readonly PlanetPattern[] FoodLoops =
        {
            RemnantFoodLoop,
            PrimordialFoodLoop,
            MiningFoodLoop,
        };

        // Support your organics planet
        private static readonly PlanetPattern RemnantFoodLoopWithOrganicsHelp =
            new PlanetPattern(
                new PatternPlanet
                {
                    id = 1,
                    options =
                    {
                        ("remnant", "remnant_bots"),
                    },
                    conns =
                    {
                        0,
                    },
                },
                new PatternPlanet
                {
                    id = 2,
                    options = CleanFoodSources,
                    conns = { 1, 0 },
                },
                new PatternPlanet
                {
                    id = 3,
                    options =
                    {
                        ("jungle", "jun_plant"),
                    },
                    conns =
                    {
                        1,
                        0,
                    },
                }
            );
        
        // Support your Water planet
        private static readonly PlanetPattern RemnantFoodLoopWithWaterHelp =
            new PlanetPattern(
                new PatternPlanet
                {
                    id = 1,
                    options =
                    {
                        ("remnant", "remnant_bots"),
                    },
                    conns =
                    {
                        0,
                    },
                },
                new PatternPlanet
                {
                    id = 2,
                    options = CleanFoodSources,
                    conns = { 1, 0 },
                },
                new PatternPlanet
                {
                    id = 3,
                    options =
                    {
                        ("jungle", "jun_plant"),
                        ("arctic", "arctic_water"),
                    },
                    conns =
                    {
                        1,
                        0,
                    },
                }
            );

        /// <summary>
        /// None of these patterns has a negative id, so none of them gets a reshuffled copy.
        /// </summary>
        public static readonly PlanetPattern[] TrickyPatterns =
        {
            new PlanetPattern(
                Settle("ocean", "ocean_colony"),
                MiningFoodLoop
            ),
            new PlanetPattern(
                Settle("arctic", "arctic_colony"),
                PrimordialFoodLoopDoubleOrganics
            ),
            new PlanetPattern(
                Settle("arid", "arid_colony"),
                RemnantFoodLoopWithWaterHelp
            ),
            new PlanetPattern(
                Settle("arctic", "arctic_colony"),
                RemnantFoodLoopWithOrganicsHelp
            ),
        };

        /// <summary>
        /// 4 tricky patterns plus 18 generated patterns give 22 in all, in search order. Static
        /// fields initialize in textual order, so these last two fields must stay below every field
        /// they read.
        /// </summary>
        public static readonly PlanetPattern[] KnownPatterns = TrickyPatterns
            .Concat(GenerateLoops(LeftHandSides, FoodLoops))
            .ToArray();
        
        /// <summary>
        /// Adds a reshuffled copy of each pattern with a negative id. The 5 supported left-hand
        /// sides times 3 food loops give 15 copies, for 37 patterns in all.
        /// </summary>
        public static readonly PlanetPattern[] KnownPatternsWithReshuffles = KnownPatterns
            .Concat(KnownPatterns.Select(MinusPlusShuffled).NotNull())
            .ToArray();
    }
}
