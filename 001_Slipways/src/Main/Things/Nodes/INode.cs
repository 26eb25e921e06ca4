using System;
using System.Collections.Generic;
using Meve.Randomizing;
using Meve.Worlds.Models;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.Main.Empires.Dates;
using Slipways.Main.Empires.Flows;
using Slipways.Main.GameActions;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes.Markers;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Nodes.Projects;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Routes;
using Slipways.Main.Things.Situations;

namespace Slipways.Main.Things.Nodes
{
    /// <summary>
    /// A node in a trading network. It can produce or consume goods, or do nothing if it's part of
    /// a slipway highway only.
    /// </summary>
    public interface INode : IModel, IPositionedModel, IFlowSource, IMarkable
    {
        /// <summary>
        /// Get the nodetype identifier of this node. One of "Primary", "Minor".
        /// </summary>
        string NodeType { get; }
        
        /// <summary>
        /// Unique (typically user-readable) string identifier for this node.
        /// </summary>
        string NodeIdentifier { get; }
        
        /// <summary>
        /// Localized display name for the node.
        /// </summary>
        string LDisplayName { get; }

        /// <summary>
        /// Localized header name for the node (may be shouty).
        /// </summary>
        string LHeaderName { get; }

        /// <summary>
        /// Generation seed of this node.
        /// </summary>
        int Seed { get; }

        /// <summary>
        /// Get an <see cref="IRNG"/> initialized with the name of the planet instantiator.
        /// </summary>
        /// <param name="id">Name to initiate RNG with.</param>
        IRNG RNG(string id);

        /// <summary>
        /// The industry currently operating on this site.
        /// </summary>
        Industry Industry { get; }

        /// <summary>
        /// The date of establishment of this industry.
        /// </summary>
        GameDate EstablishedOn { get; }

        /// <summary>
        /// The level of the node.
        /// </summary>
        int Level { get; }

        /// <summary>
        /// The list of needs this node has.
        /// </summary>
        IReadOnlyList<Need> Needs { get; }

        /// <summary>
        /// The list of products this node has.
        /// </summary>
        IReadOnlyList<Product> Products { get; }

        /// <summary>
        /// The connections connected to this node.
        /// </summary>
        IReadOnlyList<IConnection> Connections { get; }

        /// <summary>
        /// If this node allows others to relay traffic through them.
        /// </summary>
        bool RelaysConnections { get; }

        /// <summary>
        /// Returns a buffered body elements that represents the current difference in traffic if a
        /// list of routes is given. Used for displaying the preview window.
        /// </summary>
        RouteChanges GetRouteChanges(IList<PossibleRoute> routes);

        /// <summary>
        /// Whether this node can have probes connected to it,
        /// </summary>
        bool CanHostProbes { get; }

        /// <summary>
        /// Gets the connectivity status of the node with the other given node.
        /// </summary>
        /// <param name="other">The potential other end of the connection.</param>
        /// <returns>The connectivity status of this node, some nodes have rules as to validity to connections.</returns>
        NodeConnectivity GetConnectivity(INode other = null);

        /// <summary>
        /// Determines if a connection from this node to some other node is possible.
        /// </summary>
        Permission CheckSpecificConnection(PlannedConnection connection);

        /// <summary>
        /// Initiates a refresh of the state.
        /// </summary>
        void RefreshState();

        /// <summary>
        /// Gets a lazily generated list of potentially affected nodes.
        /// </summary>
        IEnumerable<INode> GetNodesAffectedByChanges();

        /// <summary>
        /// The price multiplier for this node's industrial output. (Resources exported out of here
        /// are multiplied by this number)
        /// </summary>
        float PriceMultiplier { get; }

        /// <summary>
        /// The view that currently shows this node.
        /// </summary>
        INodeView NodeView { get; }

        /// <summary>
        /// Whether actions can be taken on this node.
        /// </summary>
        bool SupportsActions { get; }

        /// <summary>
        /// Gets a collection of all the industries that can be established at this node.
        /// </summary>
        IEnumerable<IndustryKind> AvailableIndustries();

        /// <summary>
        /// Retrieves any additional scripted actions that may be available at this node.
        /// The availability is handled internal to this method, so don't bother checking.
        /// </summary>
        IEnumerable<NodeAction> ScriptedActions();

        /// <summary>
        /// Retrieves any qualities which this node has.
        /// </summary>
        IEnumerable<INodeQuality> GetQualities();

        /// <summary>
        /// Retrieves the cached effects from the last tick on this node.
        /// </summary>
        IReadOnlyList<INodeEffect> GetCachedEffects();

        /// <summary>
        /// Starts an industry of the given kind on this node.
        /// </summary>
        void EstablishIndustry(IndustryKind kind);

        /// <summary>
        /// Removes the existing industry on this node, if any.
        /// </summary>
        void AbandonIndustry();

        /// <summary>
        /// Changes the industry operating on this node.
        /// </summary>
        /// <param name="kind">Industry kind to change the site to.</param>
        /// <param name="level">The level to set the new site to.</param>
        void ChangeIndustry(IndustryKind kind, int level);

        /// <summary>
        /// The situation, if any, actively affecting this node.
        /// </summary>
        ScriptedSituation Situation { get; }

        /// <summary>
        /// Whether projects can be built on this node.
        /// </summary>
        bool SupportsProjects { get; }

        /// <summary>
        /// The projects built on this node.
        /// </summary>
        IEnumerable<BuiltProject> Projects { get; }

        /// <summary>
        /// True when at least one project is built here.
        /// </summary>
        bool HasAnyProject { get; }

        /// <summary>
        /// Whether a project of the given kind is built here.
        /// </summary>
        bool HasProject(ProjectKind kind);

        /// <summary>
        /// The radius that other nodes can connect to this node. For an asteroid or planet, this is often
        /// close to the radius of the body. For something like a space station, this should be smaller than
        /// it's circumscribing radius.
        /// </summary>
        float EffectiveSlipwayRadius { get; }

        /// <summary>
        /// The radius of the object. For an asteroid or planet, it's the same as it's extents radius. For another
        /// object, like a space station, it should be the circumscribing radius.
        /// </summary>
        float ObjectRadius { get; }

        /// <summary>
        /// The destination, import, or export nodes with which this node has exported routes.
        /// </summary>
        IEnumerable<TradeRoute> ExportRoutes { get; }

        /// <summary>
        /// A shortcut to <c>this.ExportRoutes.Count</c>
        /// Shockingly enough, this is not the number of routes in ExportRoutes and will not equal it.
        /// </summary>
        int ExportCount { get; }

        /// <summary>
        /// A list of imported routes from the connectome owner.
        /// </summary>
        IEnumerable<TradeRoute> ImportRoutes { get; }

        /// <summary>
        /// A shortcut to <c>this.ImportRoutes.Count</c>
        /// Shockingly enough, this is not the number of routes in ImportRoutes.
        /// </summary>
        int ImportCount { get; }

        /// <summary>
        /// Determines whether this node has any unmet needs.
        /// </summary>
        bool HasUnmetNeeds { get; }

        /// <summary>
        /// Determines whether the specified resource is among the node's needs.
        /// </summary>
        /// <param name="resource">Resource to check.</param>
        /// <returns>Whether the specified resource can be imported by this node</returns>
        bool HasNeedFor(Resource resource);

        /// <summary>
        /// Determines whether the specified resource is both among the node's needs, and is unfulfilled.
        /// </summary>
        /// <param name="resource">Resource to check.</param>
        /// <returns>Whether the specified resource is still needed by this node</returns>
        bool HasUnmetNeedFor(Resource resource);

        /// <summary>
        /// Determines whether the specified resource is among the node's products.
        /// </summary>
        /// <param name="resource">Resource to query.</param>
        /// <returns>Whether this node has this resource available for route planning</returns>
        bool Receives(Resource resource);

        /// <summary>
        /// Returns this node's need for the given resource.
        /// </summary>
        Need Need(Resource resource);

        /// <summary>
        /// Returns this node's product for the given resource.
        /// </summary>
        Product Product(Resource resource);

        /// <summary>
        /// Determines whether this node has the specified resource as a product.
        /// </summary>
        /// <param name="resource">Resource to query.</param>
        /// <returns>Whether this node has the resource as a product</returns>
        bool IsProducerOf(Resource resource);

        /// <summary>
        /// -1 if nothing, or <0.
        /// </summary>
        int AmountAvailable(Resource resource);

        /// <summary>
        /// -1 if nothing
        /// </summary>
        int AmountProduced(Resource resource);

        /// <summary>
        /// -1 if nothing, 0 or >0.
        /// </summary>
        int AmountReceived(Resource resource);

        /// <summary>
        /// -1 if nothing, 0 or more.
        /// </summary>
        int AmountExported(Resource resource);

        /// <summary>
        /// Does the node have any resources that can be exported to any other node?
        /// </summary>
        bool HasAvailable(Resource resource);
        
        /// <summary>
        /// Determines whether this node truly produces a resource, determined by having a given resource available and not being
        /// a probe. This can only be checked after routes are established, otherwise false.
        /// </summary>
        bool ActuallyProduces(Resource resource);

        /// <summary>
        /// Whether this node is connected to a project of the given kind.
        /// </summary>
        bool IsConnectedToProject(ProjectKind kind);

        /// <summary>
        /// Does this node historically have this situation as one it's had before?
        /// </summary>
        bool DidHaveSituation(string name);
        
        /// <summary>
        /// Does this / did this industry produce this resource?
        /// Can be true even on sites without active industries.
        /// </summary>
        bool IndustryProduces(Resource resource);

        /// <summary>
        /// Gets the connection to the other node. Returns null if not connected to the given node.
        /// </summary>
        IConnection ConnectionTo(INode other);
    }
}
