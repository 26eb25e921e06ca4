using Meve.Worlds.Events;
using Meve.Worlds.UI;

namespace Slipways.General.UI.Tooltips
{
    /// <summary>
    /// IUIAware that is capable of generating <see cref="Tooltip">Tooltips</see>.
    /// </summary>
    public interface ITooltipped : IUIAware
    {
        /// <summary>
        /// Generate a tooltip. Or not. Return null if you don't want your thing to tooltip.
        /// </summary>
        /// <returns>A tooltip, or null.</returns>
        Tooltip GenerateTooltip();
    }
}
