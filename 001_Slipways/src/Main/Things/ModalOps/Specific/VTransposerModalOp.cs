/*
 * Lets the player pick which eligible planet a transposer swaps with. On mount it spawns a node
 * selector over each eligible planet, where a click calls TransposeWith. It then scales in the
 * transposer model at the initial node. For gamepads, a map cursor limited to the same eligible
 * planets is added, with Cancel bound. That cursor is discarded when the view is about to be
 * discarded. OnDiscard returns a pollable that waits for the model's scale-out.
 */
using System.Linq;
using DG.Tweening;
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Relations;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Emulation;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Modding.API;
using Slipways.General.Modding;
using Slipways.Main.Things.ModalOps.Views;
using Slipways.Main.Things.Planets;

namespace Slipways.Main.Things.ModalOps.Specific
{
    [NoPrefab]
    public class VTransposerModalOp : View<TransposerModalOp>
    {
        private SWStructureVisual _structureVisual;
        
        protected override void OnMount()
        {
            // One settings object is shared by all selectors. The clicked node is cast to Planet,
            // relying on selectors being spawned only over eligible planets.
            var selectorSettings = new VNodeSelector.Settings
            {
                owner = this,
                whenClicked = (node, _) => Target.TransposeWith((Planet)node)
            };
            
            foreach (var planet in Target.EligiblePlanets)
            {
                VNodeSelector.Spawn(ViewSystem, planet, selectorSettings);
            }

            // Transposer appearance
            {
                var assets = Services.Get<AssetService>();
                _structureVisual = assets.InstantiateStructureVisual(null, "Transposer", transform);
                _structureVisual.transform.position = Target.InitialNode.Position;
                // Grows in over 0.2 seconds; OnDiscard shrinks it over the same time.
                _structureVisual.DoScaleIn(0.2f).SetEase(Ease.OutSine);
            }

            SetupGamepad();
        }

        protected override Pollable OnDiscard()
        {
            // Returning the scale-out as a pollable lets discarding wait until the model has
            // shrunk.
            return _structureVisual.DoScale(0f, 0.2f).SetEase(Ease.OutSine).WaitFor();
        }

        private void SetupGamepad()
        {
            var cursor = World.Add(new UniversalMapCursor(new UniversalMapCursor.Settings
            {
                topLevelStackMember = true,
                filterSelectables = m => Target.EligiblePlanets.Contains(m),
                resolveViewForModel = m => m.View<VNodeSelector>(),
                additionalPCCSetup = SetupInteractions,
            }));

            // The cursor is a separate world model, so it is discarded when this view is about to
            // go.
            ListenTo(Events.BeforeViewDiscarded, () => cursor.Discard());
        }

        private void SetupInteractions(PadCursorControl pcc)
        {
            pcc.Button(PadBtn.Cancel)
                .Hint("cancel", HintPriority.Cancel)
                .Do(() => Target.Cancel());
        }
    }
}
