using System.Collections.Generic;
using Meve.Worlds.Models;

namespace Slipways.General.UI.Accordions
{
    /// <summary>
    /// Model for an accordion (only one of a given set of things can be Selected at once)
    /// </summary>
    public interface IAccordionModel : IModel
    {
        /// <summary>
        /// Gets a collection of all the available sections for this accordion.
        /// </summary>
        IEnumerable<AccordionSection> Sections { get; }

        /// <summary>
        /// Gets the currently selected accordion section.
        /// </summary>
        AccordionSection Selected { get; }

        /// <summary>
        /// Requests a selection change to the desired section.
        /// </summary>
        /// <param name="section">The section to select.</param>
        void ChangeSelection(AccordionSection section);
    }
}
