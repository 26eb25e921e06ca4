using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.LayoutExtensions
{
    /// <summary>
    /// Add CustomSpacing components as children to elements that you
    /// wish have custom spacing in a VerticalLayout or HorizontalLayout.
    /// </summary>
    public class CustomSpacing : MonoBehaviour
    {
        /// <summary>
        /// Read by layout code through GetCustomSpacingFor; negative values pull neighbouring
        /// elements closer.
        /// </summary>
        [Tooltip("Additional spacing to include before element. Can be negative.")]
        public float spacingBefore = 0.0f;

        [Tooltip("Additional spacing to include after element. Can be negative.")]
        public float spacingAfter = 0.0f;

        /// <summary>
        /// A null component or one without CustomSpacing gives 0 for both values, so callers need
        /// no check of their own.
        /// </summary>
        public static void GetCustomSpacingFor(Component c, out float before, out float after)
        {
            if (c == null)
            {
                before = after = 0.0f;
                return;
            }

            var csc = c.GetComponent<CustomSpacing>();

            before = (csc != null) ? csc.spacingBefore : 0.0f;
            after = (csc != null) ? csc.spacingAfter : 0.0f;
        }
    }
}
