using Meve.Worlds.Models;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.Main.Costs;
using Slipways.Main.States;

namespace Slipways.Main.Commands
{
    /// <summary>
    /// Represents an action to being planned. If a planner needs to be implemented, it should use this interface.
    /// </summary>
    public interface IPlannedOperation : IStateSource, IReportsCost
    {
        /// <summary>
        /// The command that will be applied when this operation is completed.
        /// </summary>
        ICommand PlannedCommand { get; }

        /// <summary>
        /// If the operation can be completed so far.
        /// </summary>
        /// <returns>A permission that must pass to allow planning to complete.</returns>
        Permission OperationValid();

        /// <summary>
        /// If there's a warning (that isn't a real reason to stop), get it. Otherwise, returns an empty localized string.
        /// </summary>
        /// <returns>A warning to display, if any.</returns>
        LocalizedString GetWarning();

        /// <summary>
        /// If the operation adds(/removes) any additional display info tags, they go here.
        /// </summary>
        /// <returns>Additional info tags (displayed as multiple lines)</returns>
        string GetAdditionalDisplayInfo();
    }
}
