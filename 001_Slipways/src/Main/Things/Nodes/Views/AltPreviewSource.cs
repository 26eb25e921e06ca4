/*
 * Delegate type that yields a sequence of preview node pairs on demand.
 */
using System.Collections.Generic;

namespace Slipways.Main.Things.Nodes.Views
{
    public delegate IEnumerable<PreviewNodePair> AltPreviewSource();
}
