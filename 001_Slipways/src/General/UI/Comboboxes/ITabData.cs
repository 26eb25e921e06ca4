using System.Collections.Generic;
using Slipways.General.UI.BlockLists;

namespace Slipways.General.UI.Comboboxes
{
    /// <summary>
    /// A data map for a group of tabs.
    /// </summary>
    public interface ITabData : IComboboxData
    {
        /// <summary>
        /// Provides the <see cref="IUIBlock"/>(s) that form the content displayed when this tab is selected.
        /// </summary>
        /// <param name="selectedOption">The selected option. This will be the same as <see cref="IComboboxData.SelectedOption"/></param>
        /// <returns>An enumeration of the blocks requested.</returns>
        IEnumerable<IUIBlock> TabContentsFor(object selectedOption);
    }
}
