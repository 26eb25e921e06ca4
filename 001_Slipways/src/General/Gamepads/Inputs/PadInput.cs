using System;
using System.Numerics;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Localizations;

namespace Slipways.General.Gamepads.Inputs {
    /// <summary>
    /// An input that recognizes, with a Matches function, when a given pad event matches it
    /// and it then gets handled with those args and a mandatory response code.
    /// </summary>
    public abstract class PadInput {
        /// <summary>
        /// Set through Bind by the PadAware that owns this input. Hover support and hints read it.
        /// </summary>
        public PadAware? Owner { get; private set; }
        public bool IsShortcut { get; set; }
        public bool IsGlobal { get; set; }
        public void Bind(PadAware owner) => Owner = owner;
        public abstract bool Matches(UIEvent padEvent);
        public abstract UIResult Handle(UIEvent padEvent);
        
        private InputHint? _hint;
        private Action<PadInput>? _smartHint; // will be called before resolving the actual InputHint

        // Each input can have a hint displayed for it. The hint simply states state, the actual
        // rendering logic is done elsewhere.
        public abstract string? Icon { get; }
        /// <summary>
        /// A smart hint is rerun on every read; it clears the old hint first and is expected to
        /// call SetHint(InputHint). If it doesn't, the result is null.
        /// </summary>
        public InputHint? InputHint {
            get {
                if (_smartHint is not null) {
                    _hint = null;
                    _smartHint(this);
                }
                return _hint;
            }
        }
        
        #region --- QUICK CREATORS BEGIN ---
        
        public static PadButton Button(params int[] buttonNumbers) => new(buttonNumbers);
        public static PadStick Stick(params int[] stickNumbers) => new(stickNumbers);
        public static PadNavigation Navigation() => new();
        
        #endregion --- QUICK CREATORS END ---
        #region --- HINT SUPPORT BEGIN ---
        
        /// <summary>
        /// Binds the hint back to this input so it can fall back to this input's icon.
        /// </summary>
        public void SetHint(InputHint hint) {
            _hint = hint;
            hint.Bind(this);
        }
        
        /// <summary>
        /// Use this callback when you do not have enough information when creating an input,
        /// and cannot have one of the permanent SetHint() overloads. This happens especially
        /// with PadNavGroup.
        ///
        /// The callback will be called once before an input is considered for display.
        /// The InputHint will then use the set values in the result.
        /// </summary>
        public void SetHint(Action<PadInput> smartHint) {
            // The smart hint stays in place, so a later fixed SetHint is still overridden on the
            // next read.
            _hint = null;
            _smartHint = smartHint;
        }
        
        #endregion --- HINT SUPPORT END ---
    }
}
