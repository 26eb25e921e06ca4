/*
 * Represents a planet node whose kind, name and seeds are saved, and whose generated appearance
 * comes asynchronously from the world's GenerationQueue. On creation it names itself if no root
 * was preset, starts generation, adds a transient circular obstruction and starts an animated fog
 * discovery. On restore it adds the obstruction again and regenerates. Generation reuses the saved
 * GenerationSeed when one exists and otherwise takes the queue's next result. It then stores the
 * returned seed and raises GeneratedPlanetAvailable for listeners such as view components.
 * ChangeKind and PlanetState let a kind change be undone by snapshotting kind and seed and
 * regenerating from them.
 */
using Meve.Randomizing;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Localizations;
using Slipways.Main.Generation;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.Things.Planets.Views;
using Slipways.Main.Tutorials.LoopFinding;
using UnityEngine;

namespace Slipways.Main.Things.Planets
{
    [SpawnsView(typeof(VPlanet))]
    public class Planet : Node, ILoopElement
    {
        public static class Events
        {
            public static readonly Event<GeneratedPlanet> GeneratedPlanetAvailable =
                new Event<GeneratedPlanet>("GeneratedPlanetAvailable");
        }

        /// <summary>
        /// Sentinel meaning no generation seed has been chosen yet; Generate compares against it to
        /// choose between a fixed seed and the queue's next one.
        /// </summary>
        public static readonly Vector3 UninitializedSeed = new Vector3(-10000, -10000, -10000);
        
        [Saved]
        public string Name { get; set; }

        [Saved]
        public PlanetName NameRoot { get; set; }
        
        [Saved]
        public PlanetKind Kind { get; private set; } // Needed for generation.
        
        /// <summary>
        /// Integer seed set only by the constructor and exposed through the Seed override; it is
        /// separate from GenerationSeed, which changes with every regeneration.
        /// </summary>
        [Saved]
        private int _seed; // Needed for testing connections (which depend on positions), pretty early on.
        
        [Saved]
        public Vector3 GenerationSeed { get; private set; } = UninitializedSeed;

        public override int Seed => _seed;

        public GeneratedPlanet GenerationInfo { get; private set; }


        private Planet() { }

        public Planet(Vector2 position, PlanetKind kind, int seed)
        {
            Position = position;
            Kind     = kind;
            _seed    = seed;
        }

        protected override void OnCreate()
        {
            if (NameRoot == null) // Can be set beforehand for procedural importance.
            {
                (NameRoot, Name) = World.Only<PlanetNameDeck>().NameFor(NodeIdentifier);
            }

            // Generate is async void, so OnCreate carries on before GenerationInfo is set;
            // GenerationInfo stays null until the queue answers and GeneratedPlanetAvailable
            // fires.
            Generate();
            AddElement(CircularObstruction.Transient(ObstructionRadius));
            
            World.Only<FogOfWar>().AnimatedDiscover(this);
        }
        
        protected override void OnRestore()
        {
            AddElement(CircularObstruction.Transient(ObstructionRadius));
            Generate();
        }

        /// <summary>
        /// Callers cannot await this method; the only sign of completion is the
        /// GeneratedPlanetAvailable event.
        /// </summary>
        private async void Generate()
        {
            if (GenerationSeed != UninitializedSeed)
            {
                GenerationInfo = await World.Only<GenerationQueue>().WithSpecificSeed(Kind, GenerationSeed);
            }
            else
            {
                GenerationInfo = await World.Only<GenerationQueue>().Next(Kind);
            }

            // Keeping the returned seed means a later save and restore goes through
            // WithSpecificSeed and reproduces the same generated planet.
            GenerationSeed = GenerationInfo.seed;
            Trigger(Events.GeneratedPlanetAvailable, GenerationInfo);
        }

        /// <summary>
        /// Returns a snapshot of the previous kind and seed so the caller can undo the change with
        /// PlanetState.RestoreOn.
        /// </summary>
        public PlanetState ChangeKind(PlanetKind newKind)
        {
            AnimationEvents.TriggerAnimation(this, "ChangeKind");

            var oldState = new PlanetState(this);
            
            Kind = newKind;
            GenerationSeed = UninitializedSeed; // We ignore previous seed.
            
            Generate();

            return oldState;
        }

        /// <summary>
        /// Snapshot of only the kind and generation seed; restoring it regenerates the planet
        /// rather than reusing the old GenerationInfo.
        /// </summary>
        public class PlanetState
        {
            private PlanetKind _kind;
            private Vector3 _seed;

            internal PlanetState(Planet planet)
            {
                _kind = planet.Kind;
                _seed = planet.GenerationSeed;
            }

            public void RestoreOn(Planet planet)
            {
                planet.Kind = _kind;
                // If the snapshot held UninitializedSeed, Generate falls back to the queue's next
                // result instead of a fixed seed.
                planet.GenerationSeed = _seed;
                
                planet.Generate();
            }
        }
        public override string LDisplayName => Name;
        public override string LHeaderName => Kind.LName;
        public override string NodeType => $"planet.{Kind.ID}";
        /// <summary>
        /// The obstruction term sets a floor. For example, with an obstruction radius of 2 the
        /// discovery radius is never below 3, whatever the scaled base value is.
        /// </summary>
        public override float DiscoveryRadius => 
            Mathf.Max(base.DiscoveryRadius * G.Constants.Float("planet.discovery"), ObstructionRadius * 1.5f); // Technically we get into the proper zone while inside the obstruction, but fog unveils while zooming. 
        
        public static float ObstructionRadius => G.Constants.Distance("planet.obstruction.radius");
        public override float EffectiveSlipwayRadius => 0.65f;
        public override bool SupportsProjects => HasIndustry && Industry.SupportsProjects;
        /// <summary>
        /// Includes the kind ID, so the identifier, and the name derived from it, differ for
        /// different kinds at the same position.
        /// </summary>
        public override string NodeIdentifier => $"planet:{Kind.ID}-{Positioned.PositionHash(this)}";
        /// <summary>
        /// Planets reject connections by default with a localized "not colonized" reason.
        /// </summary>
        public override NodeConnectivity DefaultConnectivity => NodeConnectivity.Rejects(Localization.LS("node.not_colonized", "not colonized"));

        PlanetKind ILoopElement.GetPlanetKind() => Kind;
        /// <summary>
        /// Null when the planet has no industry.
        /// </summary>
        IndustryKind ILoopElement.GetPlanetIndustry() => Industry?.Kind;

        bool ILoopElement.ConnectsTo(IConnectionKind kind, ILoopElement other) => 
            ConnectionKinds.IsConnectionPossible(kind, this, (INode)other);

        public override string ToString()
        {
            // Fallback text keeps ToString usable while kind or industry are still missing.
            var planetID = Kind?.ID ?? "<no kind>";
            var industryID = Industry?.Kind.TypedID ?? "<no industry>";
            
            return $"[{Name}/{ID}]({planetID}, {industryID})";
        }
    }
}
