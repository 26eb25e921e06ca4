using System;
using Meve.Enums;
using Slipways.General;
using Slipways.General.Localizations;

namespace Slipways.Rendering.DetailLevels {
    /// <summary>
    /// Each value names one selectable level. NumericLevel is the index used into the
    /// GraphicsDetailDefinition arrays.
    /// </summary>
    public abstract class GraphicsDetailEnum : RichEnum {
        public int NumericLevel { get; protected set; }

        protected GraphicsDetailEnum(string enumName, int numericLevel) : base(enumName) {
            NumericLevel = numericLevel;
        }

        /// <summary>
        /// Where is the root for the localized strings for description tips?
        /// It should be in the form "designer.locstrings.grafmenu.-desc.",
        /// </summary>
        public abstract string LocalizedRoot();

        /// <summary>
        /// The localized string for the tooltip for the button to select this level.
        /// </summary>
        public LocalizedString LLabel => Localization.LS(LocalizedRoot() + EnumName.ToLowerInvariant());

        /// <summary>
        /// Each level pushes itself into the service, so switching levels means calling Apply and
        /// nothing else.
        /// </summary>
        public abstract void Apply(GraphicsDetailService srv);
    }
}
