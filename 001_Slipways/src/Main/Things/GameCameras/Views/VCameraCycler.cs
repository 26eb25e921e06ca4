/*
 * Draws a blip of shrinking rings at a node whenever the cycler raises JumpedTo. Each entry in
 * DelayPattern starts one ring, delayed in steps of about 1/60 second, and later rings are smaller
 * and fainter.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Timing;
using Slipways.Main.Things.Indicators;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Things.GameCameras.Views
{
    [UsesPrefab("Chrome/VCameraCycler")]
    public class VCameraCycler : View<CameraCycler>
    {
        private static readonly int[] DelayPattern = {0, 5, 10, 15};
        public Material blipMaterial;

        protected override void OnInitialize() {
            Target.ListenTo(CameraCycler.Events.JumpedTo, ShowBlip);
        }

        private void ShowBlip(INode node) {
            foreach (var delay in DelayPattern) {
                // The +2 delays even the first ring by two steps. A delay of 10 gives 0.0166 × 12
                // ≈ 0.2 s.
                Delayed.After(0.0166f * (delay+2), () => {
                    HVShrinkRing.Spawn(ViewSystem, new HVShrinkRing.Settings() {
                        Material = blipMaterial,
                        Position = node.Position,
                        Duration = 0.7f,
                        MaxRadius = 3f - delay * 0.135f,
                        MinRadius = 0.5f- delay *0.08f,
                        MaxWidth = 0.12f - delay * 0.0016f,
                        MinWidth = 0.2f,
                        Fade = 1 - delay * 0.03f,
                    });
                });
            }
        }
    }
}
