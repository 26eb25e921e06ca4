/*
 * Builds the developer console's autocomplete list: each method lazily yields labelled actions
 * that change or inspect the current game world when one is chosen. Every source resolves the
 * World from the service registry when enumeration starts, and most actions capture that world
 * plus a map position so the work happens only when the action runs. AllCompletions turns the
 * mouse's screen position into a map position once and concatenates the main sources in a fixed
 * order. Game content comes from the data-driven kind tables, and some actions hand work to the
 * scripting layer or issue commands through the command issuer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Enums;
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Models;
using Meve.Worlds.Services;
using Slipways.Debugging.Reports;
using Slipways.General.Canvases;
using Slipways.General.Features;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Empires.Scores;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Potentials;
using Slipways.Main.Things.Rips.N;
using Slipways.Main.Tutorials;
using Slipways.Main.Tutorials.LoopFinding;
using Slipways.Main.Empires.Quests;
using Slipways.Main.Scripts;
using Meve.Randomizing;
using Slipways.General;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Empires.Conds.Effects;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Technologies;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.Constants;
using Slipways.Main.Things.GameCameras;
using Slipways.Main.Things.GameCameras.Views;
using Slipways.Main.Things.Maps;
using Slipways.Main.Things.Nodes.Progresses;
using Slipways.Main.Things.Rips;
using Slipways.Main.Things.Structures;
using UnityEngine;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Debugging.Autocompletes
{

    /// <summary>
    /// Holds only static iterator methods, so nothing in the world is read until a caller
    /// enumerates a sequence, and nothing is changed until a yielded action is invoked.
    /// </summary>
    public static class Completions
    {

        /// <summary>
        /// Yields one "place" action per planet kind, then one per structure kind, each creating
        /// its object at the given map position.
        /// </summary>
        public static IEnumerable<AutocompleteAction> PlacingObjects(
            ServiceRegistry services,
            Vector2 mapPosition)
        {
            var world = services.Get<World>();

            // Planets
            foreach (var kind in StackedDataDriven<PlanetKind>.All.Values) {
                yield return new AutocompleteAction($"place: {kind.LName.ToLowerInvariant()}", () => {
                    // The planet seed is the current tick count narrowed to int, so two planets
                    // placed at different moments get different seeds.
                    var planet = world.Add(new Planet(mapPosition, kind, (int) DateTime.Now.Ticks));
                    // The discovery trigger fires with null potential and signal because the
                    // planet was placed directly rather than revealed from a signal; structures
                    // placed below fire no trigger.
                    world.Only<Triggering>().Activate(
                        Trigger.AfterNodeDiscovered,
                        "node", planet,
                        "potential", null,
                        "signal", null);
                });
            }

            foreach (var kind in StackedDataDriven<StructureKind>.All.Values) {
                yield return new AutocompleteAction($"place: {kind.LName.ToLowerInvariant()}", () => {
                    world.Add(new Structure(mapPosition, kind));
                });
            }
        }

        /// <summary>
        /// Yields one start action per quest kind and one completion action per quest that is
        /// active while the list is built.
        /// </summary>
        public static IEnumerable<AutocompleteAction> QuestOperations(ServiceRegistry services)
        {
            var world = services.Get<World>();

            var empire = world.Any<Empire>();
            // With no empire in the world the sequence ends here and is empty.
            if (empire == null) yield break;

            foreach (var questKind in StackedDataDriven<QuestKind>.All.Values) {
                yield return new AutocompleteAction($"quest: start: {questKind.ID}", () => {
                    // Uses the quest kind's first race, falling back to the first council member's
                    // race when no member has that race. First() throws on an empty council.
                    var race = questKind.Races[0];
                    if (!empire.Council.Members.Any(m => m.Race == race)) race = empire.Council.Members.First().Race;
                    // The quest is started through the scripting layer: a QuestOffer object is
                    // built from the race ID, quest ID and a default RNG, and its start_quest
                    // method is invoked.
                    var questOffer = Slipways.General.G.Scripting.InstantiateClass(
                        "QuestOffer", race.ID, questKind.ID, Randomness.DefaultRNG());
                    Slipways.General.G.Scripting.GetMethodOf<Action>(questOffer, "start_quest")();
                });
            }

            foreach (var quest in world.Only<NewStyleQuests>().ActiveQuests) {
                yield return new AutocompleteAction("quest: complete: " + quest.Info.FullDescription, () => {
                    var callbackTarget = quest.QuestCondition.PythonObject;
                    // Completion is faked by calling trigger_fake_advance on the script object
                    // behind the quest's condition.
                    world.Services.Get<ScriptingService>().GetMethodOf<Action>(callbackTarget, "trigger_fake_advance")();
                });
            }
        }

        public static IEnumerable<AutocompleteAction> PerkOperations(ServiceRegistry services)
        {
            var world = services.Get<World>();

            // Perks may be added again through these single-perk actions; each call adds a new
            // PerkActivation.
            foreach (var perkKind in StackedDataDriven<PerkKind>.All.Values) {
                yield return new AutocompleteAction($"perk: add: {perkKind.LName.ToLowerInvariant()}", () => {
                    world.Add(new PerkActivation(perkKind));
                });
            }

            // The set of perks already active is taken when the list is built, not when "every
            // perk" runs, and that action adds only kinds missing from it.
            var existing = world.All<PerkActivation>().Select(pa => pa.Perk).ToSet();
            yield return new AutocompleteAction($"perk: add: every perk", () => {
                foreach (var perk in StackedDataDriven<PerkKind>.AllList.Where(pk => !existing.Contains(pk))) {
                    world.Add(new PerkActivation(perk));
                }
            });
        }

        /// <summary>
        /// Yields unlock and invent actions per tech kind, an "invent everything" action, and one
        /// bulk unlock action for each of tiers 1 to 4.
        /// </summary>
        public static IEnumerable<AutocompleteAction> TechOperations(ServiceRegistry services)
        {
            var world = services.Get<World>();
            var techs = world.Only<TechSystem>();

            foreach (var techKind in StackedDataDriven<TechKind>.All.Values) {
                yield return new AutocompleteAction($"tech: unlock: {techKind.LName.ToLowerInvariant()}", () => {
                    var randomCouncilMember = world.Only<Council>().Members.Pick().Race;
                    // Unlocks only when the tech system has no entry for the kind yet, crediting a
                    // randomly picked council member's race.
                    if (techs.Tech(techKind) == null) techs.Unlock(techKind, UnlockSource.FromRace(randomCouncilMember));
                });
                yield return new AutocompleteAction($"tech: invent: {techKind.LName.ToLowerInvariant()}", () => {
                    var randomCouncilMember = world.Only<Council>().Members.Pick().Race;
                    var tech = techs.Tech(techKind);
                    // A tech that has no entry or is still Unknown is unlocked first, so the
                    // invent command below always has a tech object to act on.
                    if (tech == null || techs.Status(techKind) == TechStatus.Unknown) {
                        tech = techs.Unlock(techKind, UnlockSource.FromRace(randomCouncilMember));
                    }
                    // Grants exactly the tech's current science cost before issuing InventTech, so
                    // the empire can pay for it without changing its own balance.
                    world.Only<Empire>().Stock.Receive(Resource.Science, tech.CurrentCost.Amount);
                    world.Only<CommandIssuer>().Issue(new InventTech(world, tech));
                });
            }

            yield return new AutocompleteAction($"tech: invent everything", () => {
                // Root techs are processed before upgrade techs, so every root is handled before
                // any upgrade is reached; techs that are neither are skipped.
                foreach (var techKind in StackedDataDriven<TechKind>.AllList.Where(t => t.IsRoot).Concat(StackedDataDriven<TechKind>.AllList.Where(t => t.IsUpgrade))) {
                    var randomCouncilMember = world.Only<Council>().Members.Pick().Race;
                    var tech = techs.Tech(techKind);
                    if (tech == null || techs.Status(techKind) == TechStatus.Unknown) {
                        tech = techs.Unlock(techKind, UnlockSource.FromRace(randomCouncilMember));
                    }
                    // Already invented techs get no science and no command, so running this twice
                    // changes nothing the second time.
                    if (!tech.IsInvented) {
                        world.Only<Empire>().Stock.Receive(Resource.Science, tech.CurrentCost.Amount);
                        world.Only<CommandIssuer>().Issue(new InventTech(world, tech));
                    }
                }
            });

            for (var tier = 1; tier <= 4; tier += 1) {
                // The copy is needed because a for-loop variable is shared across iterations;
                // without it every lambda would read the final value 5 and match no tier.
                var unlockTier = tier;
                yield return new AutocompleteAction($"tech: unlock: all tier {tier}", () => {
                    foreach (var techKind in StackedDataDriven<TechKind>.AllList.Where(t => t.BaseTier == unlockTier)) {
                        // Only Unknown techs are unlocked, with a scenario source instead of a
                        // race.
                        if (techs.Status(techKind) == TechStatus.Unknown) {
                            techs.Unlock(techKind, UnlockSource.FromScenario());
                        }
                    }
                });
            }
        }
        public static IEnumerable<AutocompleteAction> SpawningEvents(ServiceRegistry services, Vector2 mapPosition)
        {
            var world = services.Get<World>();

            // With no GameEvents object the sequence is empty.
            var events = world.Any<GameEvents>();
            if (events == null) yield break;

            foreach (var eventId in events.GetEventsWithPrefix("event_")) {
                // Replace strips every occurrence of the prefix, e.g. "event_storm" is shown as
                // "event: add: storm", while the full ID is still passed to EnableSituation.
                var strippedId = eventId.Replace("event_", "");
                yield return new AutocompleteAction($"event: add: {strippedId}", () => {
                    // The target is the node nearest the map position, compared by squared
                    // distance, which ranks nodes the same as true distance without a square root.
                    var closest = world.All<INode>().MinBy(n => (n.Position - mapPosition).sqrMagnitude);
                    world
                        .Only<CommandIssuer>()
                        .Issue(new EnableSituation(world, closest, eventId));
                });
            }
        }

        public static IEnumerable<AutocompleteAction> Signals(ServiceRegistry services, Vector2 mapPosition)
        {
            var world = services.Get<World>();

            // Signals
            foreach (var size in RichEnum.AllValuesOfType<PotentialSize>()) {
                // Wrapping replaces the nearest node with a signal of this size that keeps its
                // node type and seed, so discovering it can rebuild the same node.
                yield return new AutocompleteAction($"signal: wrap in: {size.EnumName.ToLowerInvariant()}", () => {
                    var closest = world.All<INode>().MinBy(n => (n.Position - mapPosition).sqrMagnitude);
                    var contents = closest.NodeType;
                    var signal = new MapSignal(closest.Position) { Contents = contents, Seed = closest.Seed, Size = size };
                    // The node is discarded before the signal's potential is added at the node's
                    // position.
                    closest.Discard();
                    world.Add(new Potential(signal));
                });
                var sizeName = size.EnumName.ToLowerInvariant();
                yield return new AutocompleteAction($"signal: make empty: {sizeName}", () => {
                    // An empty signal uses the contents "nothing" and seed 0; the same "nothing"
                    // value is what PublicMisc filters on when exploring non-empty signals.
                    var signal = new MapSignal(mapPosition) { Contents = "nothing", Seed = 0, Size = size };
                    world.Add(new Potential(signal));
                });
            }
        }

        /// <summary>
        /// Always yields an empty sequence.
        /// </summary>
        public static IEnumerable<AutocompleteAction> SensitiveCompletions(ServiceRegistry services, Vector2 mousePos)
        {
            var world = services.Get<World>();

            yield break;
        }

        public static IEnumerable<AutocompleteAction> LocalizationCompletions(ServiceRegistry services, Vector2 mousePos)
        {
            var world = services.Get<World>();

            // The data and code exports need no world; the events export works on the node nearest
            // the mouse.
            yield return new AutocompleteAction("localization: data", () => { LocalizationExports.ExportAllDataDriven(); });
            yield return new AutocompleteAction("localization: code", () => { LocalizationExports.ExportFromCode(); });
            yield return new AutocompleteAction("localization: events", () => {
                var closest = world.All<INode>().MinBy(n => (n.Position - mousePos).sqrMagnitude);
                LocalizationExports.ExportEventText(closest);
            });
            // Passes Localization.ReportStats as the action directly, as a method group.
            yield return new AutocompleteAction("localization: report", Localization.ReportStats);
        }

        public static IEnumerable<AutocompleteAction> PublicMisc(ServiceRegistry services, Vector2 mapPos)
        {
            var world = services.Get<World>();
            // Any may return no issuer, and the two explore actions call it without a check.
            var commands = world.Any<CommandIssuer>();

            // The nearest node is picked once, when the list is built, so the node actions act on
            // that node even if the mouse moves before one runs.
            var closest = world.All<INode>().MinByOrDefault(n => (n.Position - mapPos).sqrMagnitude);
            // The null-conditional call makes the action do nothing when that node has no
            // industry.
            yield return new AutocompleteAction("node: upgrade immediately", () => closest.Industry?.Upgrade());

            // Two actions per resource attach a CheatProduction quality with amounts 1 or 10,
            // built as a script expression such as CheatProduction("ID",10).
            foreach (var r in StackedDataDriven<Resource>.AllList) {
                yield return new AutocompleteAction("node: add product: " + r.LName,
                    () => world.Only<QualityRegistry>().Attach($"CheatProduction(\"{r.ID}\",1)", closest));
                yield return new AutocompleteAction("node: add product x10: " + r.LName,
                    () => world.Only<QualityRegistry>().Attach($"CheatProduction(\"{r.ID}\",10)", closest));
            }

            yield return new AutocompleteAction("map: reveal all signals", () => world.Only<Map>().DiscoverAll());

            yield return new AutocompleteAction("map: explore all visible signals", () => {
                // ToList takes a snapshot first, so iteration covers a fixed set even if the
                // issued commands alter the world's potentials.
                world.All<Potential>().ToList().ForEach(p => {
                    commands.Issue(new DiscoverNode(world, p));
                });
            });

            yield return new AutocompleteAction("map: explore all non-empty signals", () => {
                // Keeps only signals whose contents are not "nothing", the empty marker used by
                // the signal actions.
                world.All<Potential>().ToList().Where(p => p.Signal.Contents != "nothing").ForEach(p => {
                    commands.Issue(new DiscoverNode(world, p));
                });
            });

            yield return new AutocompleteAction("map: remove fow", () => {
                // The remover is added at most once, and the camera zoom is set to 2.5 only on
                // that first addition.
                if (world.Any<CompleteFogRemover>() == null) {
                    world.Add(new CompleteFogRemover());
                    world.Only<GameCamera>().View<VGameCamera>().zoomFactor = 2.5f;
                }
            });
        }
        /// <summary>
        /// Holds the remaining developer tools; AllCompletions does not include this method,
        /// Reports or the localization and sensitive sources.
        /// </summary>
        public static IEnumerable<AutocompleteAction> Misc(ServiceRegistry services, Vector2 mapPos)
        {
            var world = services.Get<World>();
            var commands = world.Any<CommandIssuer>();

            yield return new AutocompleteAction("mouse: position", () => {
                Debug.Log(mapPos);
            });

            yield return new AutocompleteAction("screen: size", () => {
                Debug.Log($"{Screen.width} x {Screen.height}");
            });

            yield return new AutocompleteAction("progress: 95%", () => {
                var node = world.All<INode>().MinBy(n => (n.Position - mapPos).sqrMagnitude);
                // Sets the nearest node's stored progress to 95% of its goal, truncated to int: a
                // goal of 10 gives 9.5 and stores 9. TriggerChange then tells the progress element
                // the value moved.
                var progress = ((IModel)node).Element<NumericProgress>();
                ((IModel)node).CustomData.Set("current_progress", (int)(progress.Goal * 0.95f));
                progress.TriggerChange();
            });

            yield return new AutocompleteAction("map: clear", () => world.Only<Map>().Clear());

            yield return new AutocompleteAction("events: enable all races", () => {
                var council = world.Only<Council>();
                var constants = world.Only<ConstantRegistry>();
                foreach (var race in Race.AllPlayable) {
                    // Adds each playable race to the council if absent, then applies a flat +1
                    // bonus to that race's event-options property.
                    if (!council.HasActiveMember(race)) council.Add(race);
                    var propName = GlobalBonus.PropEventOptionsUnlocked(race);
                    constants.ApplyBonus(propName, BonusType.Flat, 1f);
                }
            });

            yield return new AutocompleteAction("tutorials: reset", () => world.Only<TutorialManager>().Reset());

            yield return new AutocompleteAction("banners: disable", () => FeatureFlags.BannersDisabled = true);
            yield return new AutocompleteAction("banners: enable", () => FeatureFlags.BannersDisabled = false);

            yield return new AutocompleteAction("hud: 0", () => {
                var hud = services.Get<CanvasService>().Layer(CanvasLayer.HUD);
                hud.offsetMin = new Vector2(0, 0);
            });

            yield return new AutocompleteAction("hud: 120", () => {
                var hud = services.Get<CanvasService>().Layer(CanvasLayer.HUD);
                hud.offsetMin = new Vector2(0, 120);
            });

            // Runs for 2000 to 24000 in steps of 2000, twelve passes; score is copied so each
            // lambda keeps its own value.
            for (var i = 2000; i < 26000; i += 2000) {
                var score = i;
                // Labels use integer division, e.g. 6000 shows as "6k".
                yield return new AutocompleteAction($"score add: {score / 1000}k", () => {
                    var scoringCheat = G.Scripting.RunCommand($"ScoringCheat({score})");
                    world.Only<Scoring>().AddRule(scoringCheat);
                });
                // The small variant is score/2000, running 1 to 12, so 6000 yields a rule worth 3
                // shown as "3p".
                var smallScore = score / 2000;
                yield return new AutocompleteAction($"score add: {smallScore}p", () => {
                    var scoringCheat = G.Scripting.RunCommand($"ScoringCheat({smallScore})");
                    world.Only<Scoring>().AddRule(scoringCheat);
                });
            }
            yield return new AutocompleteAction($"score add: 5M", () => {
                var scoringCheat = G.Scripting.RunCommand($"ScoringCheat(5000000)");
                world.Only<Scoring>().AddRule(scoringCheat);
            });

            yield return new AutocompleteAction("loop: find", () => {
                var connections = world.Only<ConnectionKinds>().Slipway;
                // All planets are offered as loop elements for slipway connections; a found loop
                // pins its suggestions and logs each assignment joined by " // ".
                var elements = world.All<Planet>().Cast<ILoopElement>().ToList();
                var loop = world.Only<LoopFinder>().LookForLoop(connections, elements);
                if (loop != null) {
                    loop.PinSuggestions(world, false);
                    Debug.Log(String.Join(" // ", loop.assignments.Select(kvp => $"{kvp.Key} => {kvp.Value}")));
                } else {
                    Debug.Log("Loop not found.");
                }
            });

            yield return new AutocompleteAction("loop: close matches", () => {
                var connections = world.Only<ConnectionKinds>().Slipway;
                var elements = world.All<Planet>().Cast<ILoopElement>().ToList();
                var matches = world.Only<LoopFinder>().LookForCloseMatches(connections, elements);
                Debug.Log($"Close matches found: {matches.Count}");
                if (matches.Count > 0) {
                    // Only the first close match's assignments are logged, after the total count.
                    Debug.Log(String.Join(" // ", matches[0].assignments.Select(kvp => $"{kvp.Key} => {kvp.Value}")));
                }
            });

            yield return new AutocompleteAction("rips: determine zone", () => {
                Debug.Log(world.Only<RipManager>().Zones.ZoneForPoint(mapPos).Name);
            });

            yield return new AutocompleteAction("rips: delete joints", () => {
                // ToArray copies the joint segments before discarding them, so discarding does not
                // alter the sequence being walked.
                world
                    .All<RipSegment>()
                    .Where(rs => rs.Joint != null).ToArray()
                    .ForEach(td => td.Discard());
            });

            foreach (var race in Race.AllPlayable) {
                yield return new AutocompleteAction("hubworld: get " + race.ID, () => {
                    // Builds a script command that looks the race up by ID and applies its hub
                    // reward.
                    G.Scripting.RunCommand("RewardHub(Race.All['" + race.ID + "']).apply()");
                });
            }

            yield return new AutocompleteAction("fow: fog at mouse", () => {
                Debug.Log(world.Only<FogOfWar>().LevelAt(mapPos));
            });
        }

        public static IEnumerable<AutocompleteAction> Reports(ServiceRegistry services)
        {
            var world = services.Get<World>();

            // Yields one action per report function, labelled with the dictionary key; each call
            // receives the world.
            foreach (var kvp in DataReports.ReportFunctions) {
                yield return new AutocompleteAction(kvp.Key, () => kvp.Value(world));
            }
        }

        public static IEnumerable<AutocompleteAction> AllCompletions(
            ServiceRegistry services, Vector2 mousePosition)
        {
            // AllCompletions is not an iterator, so this screen-to-world conversion at depth 0
            // runs immediately; each source's body runs only when the flattened sequence reaches
            // it.
            var worldPosition = (Vector2) services.Get<Meve.BuiltinServices.CameraService>()
                .WorldPositionFromScreenAtZ(mousePosition, 0f);

            // SelectMany flattens the sources lazily in the listed order, so placement actions
            // come first and script-defined ones last.
            return new[] {
                PlacingObjects(services, mapPosition: worldPosition),
                TechOperations(services),
                PerkOperations(services),
                QuestOperations(services),
                SpawningEvents(services, mapPosition: worldPosition),
                Signals(services, mapPosition: worldPosition),
                PublicMisc(services, mapPos: worldPosition),
                CustomCompletions(services, worldPosition)
            }.SelectMany(c => c);
        }

        /// <summary>
        /// Collects actions defined by global conditions that support "debug_commands"; with no
        /// GlobalConditions the sequence is empty.
        /// </summary>
        public static IEnumerable<AutocompleteAction> CustomCompletions(ServiceRegistry services, Vector2 mapPosition)
        {
            var world = services.Get<World>();
            var conditions = world.Any<GlobalConditions>();
            if (conditions == null) yield break;
            foreach (var cond in conditions.Supporting("debug_commands")) {
                // Each condition's debug_commands method is called with the map position; items
                // that are not object-keyed dictionaries are dropped by OfType and the rest become
                // actions through AutocompleteAction.From.
                var completions = cond
                    .GetMethod<Func<Vector2, System.Collections.IEnumerable>>("debug_commands")(mapPosition)
                    .OfType<IDictionary<object, object>>()
                    .Select(AutocompleteAction.From);
                foreach (var completion in completions) yield return completion;
            }
        }

    }

}
