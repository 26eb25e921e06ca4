using System.Collections.Generic;
using Meve.Worlds.Models;

namespace Slipways.Main.Things.Nodes.Markers
{
    /// <summary>
    /// A model that is capable of generating markers. A marker is a little piece of
    /// game UI that represents another model. An example is the damn "X" marks on lostways,
    /// but there are many more. Datacons put these X-marks on the connections they target.
    /// Markers follow their target around, so the intent is that they stick with something.
    /// If you don't want this behavior, do something like asking for a copy of the model you
    /// want to mark, and mark the copy, the copy will fly off to who knows where.
    /// </summary>
    public interface IMarkable : IModel
    {
        /// <summary>
        /// Create a marker of for this type. The dictionary format is not documented, fully, but the gist is that
        /// a downcast of the creator's marker generation datastructures are added in. This way, an IMarkable type doesn't need a
        /// reference to the classes that generate markers.
        /// </summary>
        /// <param name="props">Generation parameter props.</param>
        IModel MakeMarker(IDictionary<object, object> props);
    }
}
