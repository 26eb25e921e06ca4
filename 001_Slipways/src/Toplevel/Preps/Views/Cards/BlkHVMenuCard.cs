/*
 * Menu card button that swaps the material on every element image whenever its button state
 * changes, and binds gamepad hover and button-0 presses to the card's transform. SemiLocked only
 * matters while the button is disabled.
 */
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.UI.BlockLists.Blocks;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Preps.Views.Cards
{
    public class BlkHVMenuCard : BlkHVAnimButton
    {
        #region Fields
        public RectTransform cardTransform;
        public Material normalImageMaterial;
        public Material semiLockedImageMaterial;
        public Material disabledImageMaterial;
        #endregion

        #region Props
        /// <summary>
        /// Only read when the state is Disabled, where it picks the semi-locked material instead of
        /// the disabled one.
        /// </summary>
        public bool SemiLocked { get; set; }
        #endregion

        #region Customization

        protected override void WhenButtonStateChanges(ButtonState state)
        {
            // Example: Disabled with SemiLocked true gives semiLockedImageMaterial, Disabled with
            // SemiLocked false gives disabledImageMaterial, and any other state gives
            // normalImageMaterial.
            var mat = state == ButtonState.Disabled ? (SemiLocked ? semiLockedImageMaterial : disabledImageMaterial) : normalImageMaterial;
            foreach (var elg in _elementImages.Values)
            {
                // Null entries in the image map are skipped rather than throwing.
                if (elg != null)
                    elg.material = mat;
            }
        }
        #endregion

        #region Pad Logic
        protected override void SetupGamepad()
        {
            PadLogic = PadAware.Setup(this, pa =>
            {
                pa.Transform(cardTransform);
                pa.SupportsHover();
                // Gamepad button 0 runs the same click path as the mouse; the hint is attached
                // only when a label exists.
                var buttonLogic = pa.Button(0).Do(SimulateClick);
                if (GamepadLabel != null)
                    buttonLogic.Hint(GamepadLabel);
            });
        }
        #endregion
    }
}
