using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Views;
using Slipways.General.Gamepads;
using Slipways.General.InputMethods;
using Slipways.General.UI.Views;
using Slipways.Main.States;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists.Blocks {
    // A board entry tailor-made for displaying Project Qualities
    public class BlkHVQualityEntry : BlkHVModular, ISupportsPad {

        /// <summary>
        /// Gamepad support is added after the base mount so the modular element setup is already
        /// done.
        /// </summary>
        protected override void OnMount() {
            base.OnMount();
            SetupGamepad();
        }

        public PadAware PadLogic { get; private set; }

        private void SetupGamepad() {
            PadLogic = PadAware.Setup(
                (IView)this,
                pa => {
                    pa.SupportsHover();
                    // Does not ask to be the default gamepad focus, so a close-up's first
                    // selection is not a quality row.
                    pa.WantsDefaultFocus(wantsIt: false);
                    // Gamepad navigation uses this block's own transform as its position.
                    pa.Transform(transform);
                }
            );
        }

    }
}
