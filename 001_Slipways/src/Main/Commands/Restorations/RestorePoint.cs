/*
 * Snapshots trade routes and lifetime quality ties so that a revert can recreate them. Callers
 * chain the Store methods and SetCorrespondingObject, and the command issuer calls
 * RestoreEverything after reverting the command that holds this point. Restoring reattaches
 * qualities to the models that replace removed objects and recreates each route that can still
 * exist. It also passes every recorded EstablishRoute command to its remembered route together
 * with the new route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Meve.Worlds.Models;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Things.Routes;

namespace Slipways.Main.Commands.Restorations
{
    /// <summary>
    /// Remembers trade routes and the qualities tied to the lifetime of objects,
    /// so that they can be brought back after a command is reverted.
    /// </summary>
    public class RestorePoint
    {
        private World World { get; }

        /// <summary>
        /// Routes to recreate; each RememberedRoute is also the key of its qualities in
        /// _qualityAttachments.
        /// </summary>
        private List<RememberedRoute> _routes = new();
        /// <summary>
        /// Quality ties per key, copied into lists at store time, because the live ties may be gone
        /// by restore time.
        /// </summary>
        private Dictionary<object, List<QualityLifecycleTie>> _qualityAttachments = new();
        /// <summary>
        /// Maps an object from before the command to the model that replaces it after restoring;
        /// only keys found here get their qualities reattached in the first pass.
        /// </summary>
        private Dictionary<object, IModel> _objectCorrespondence = new();

        private RestorePoint(World world)
        {
            World = world;
        }

        public static RestorePoint Create(World world)
        {
            return new(world);
        }

        public RestorePoint StoreTradeRoutes(INode owner)
        {
            StoreTradeRoutes(owner.ImportRoutes);
            StoreTradeRoutes(owner.ExportRoutes);

            return this;
        }
        public RestorePoint StoreTradeRoutes(IEnumerable<TradeRoute> routes)
        {
            foreach (var route in routes)
            {
                var restoreRoute = RememberedRoute.Store(route);
                _routes.Add(restoreRoute);
                
                StoreLifetimeQualities(restoreRoute, route);
            }
            
            return this;
        }

        /// <summary>
        /// Replaces any list stored earlier under the same key.
        /// </summary>
        public RestorePoint StoreLifetimeQualities(object key, IModel owner)
        {
            _qualityAttachments[key] = GetLifetimeQualities(owner).ToList();
            return this;
        }

        public void SetCorrespondingObject(object beforeCommand, IModel afterRestore)
        {
            _objectCorrespondence[beforeCommand] = afterRestore;
        }

        public IEnumerable<QualityLifecycleTie> GetLifetimeQualities(IModel model)
        {
            // Lazily selects every tie in the world whose targets include the model.
            return World.All<QualityLifecycleTie>().Where(qlt => qlt.TargetModels.Contains(model));
        }

        public void RestoreEverything()
        {
            var commands = World.Only<CommandIssuer>();
            var qualityRegistry = World.Only<QualityRegistry>();
            
            // Qualities stored under a key without a corresponding object are skipped here; route
            // keys are handled below.
            foreach (var fromObject in _objectCorrespondence.Keys)
            {
                if (_qualityAttachments.ContainsKey(fromObject))
                {
                    var restoredRemember = _objectCorrespondence[fromObject];

                    foreach (var qualityAttachment in _qualityAttachments[fromObject])
                    {
                        qualityRegistry.AttachForTheLifetimeOf(qualityAttachment.Quality.ScriptExpression, qualityAttachment.Node, restoredRemember);
                    }
                }
            }
            
            if (_routes.Count > 0)
            {
                // Snapshot of the recorded route commands, taken before any route is added back.
                var establishRouteCommands = commands.RecordedCommands.OfType<EstablishRoute>().ToList();
                
                foreach (var rememberedRoute in _routes)
                {
                    // Routes that can no longer be built are skipped, along with their qualities
                    // and command fix-ups.
                    PossibleRoute? possible = rememberedRoute.RestoreIfPossible();
                    if (possible is {} route)
                    {
                        var actual = World.Add(route.Realize());

                        if (_qualityAttachments.ContainsKey(rememberedRoute))
                        {
                            foreach (var qualityAttachment in _qualityAttachments[rememberedRoute])
                            {
                                qualityRegistry.AttachForTheLifetimeOf(qualityAttachment.Quality.ScriptExpression, qualityAttachment.Node, actual);
                            }
                        }
                        
                        foreach (var erc in establishRouteCommands)
                        {
                            rememberedRoute.FixUpCommand(erc, actual);
                        }
                    }
                }
            }
        }
    }
}
