/*
 * Declares a model that exposes an enumerable sequence of UI blocks.
 */
using System.Collections.Generic;
using Meve.Worlds.Models;

namespace Slipways.General.UI.BlockLists
{
    public interface IBlockList : IModel
    {
        IEnumerable<IUIBlock> Blocks { get; }
    }
}
