using System.Collections.Generic;
using Meve.Worlds.Models;
using Dorsadex.DataDrivens;
using Slipways.General.Localizations;

namespace Slipways.Main.Things.Nodes.Qualities
{
    /// <summary>
    /// A node quality. It might represent an outcome of a script or a dynamically-generated effect.
    /// </summary>
    public interface INodeQuality : IModel
    {
        /// <summary>
        /// The localized name of the quality.
        /// </summary>
        LocalizedString LName { get; }

        /// <summary>
        /// The general localized description of the quality.
        /// </summary>
        LocalizedString LDescription { get; }
        
        /// <summary>
        /// The description as worded for a particular node.
        /// </summary>
        LocalizedString DescriptionForNode(INode node);

        /// <summary>
        /// The script expression that defines this quality.
        /// </summary>
        string ScriptExpression { get; }

        /// <summary>
        /// The effects this quality produces on the given node.
        /// </summary>
        IEnumerable<INodeEffect> GetEffects(INode node);
        
        /// <summary>
        /// Whether the quality is hidden from the player on this node.
        /// </summary>
        bool IsHidden(INode node);

        /// <summary>
        /// Whether this quality applies to the given node.
        /// </summary>
        bool AppliesTo(INode node);

        /// <summary>
        /// Negates this node quality. Do not implement.
        /// </summary>
        void Negate(bool negated);

        /// <summary>
        /// The data-driven definition this quality came from.
        /// </summary>
        DataDriven Source { get; set; }

        /// <summary>
        /// How visible the quality is on the given node.
        /// </summary>
        int Visibility(INode node);

        /// <summary>
        /// The icon data for the quality on the given node.
        /// </summary>
        QualityIconData Icon(INode node);
    }
}
