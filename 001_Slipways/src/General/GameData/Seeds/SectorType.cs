/*
 * Describes a sector type as a disc in normalized map coordinates whose edge is roughened by
 * sampling a noise texture, plus the mutator that supplies its label and description. From fills
 * the properties from a Python dictionary and then reads the mutator separately. RandomPointInside
 * and Contains both apply the same noise check.
 */
using Meve.Randomizing;
using Slipways.Main.Empires.Mutators;
using Slipways.Main.Scripts;
using System.Collections.Generic;
using UnityEngine;

namespace Slipways.General.GameData.Seeds
{
    public class SectorType
    {
        public MutatorSpec MainMutator { get; set; }

        public Vector2 AreaCenter { get; set; }
        public float AreaRadius { get; set; }
        public int SeedIndex { get; set; }
        public int SeedVersion { get; set; }
        public Vector2 ShapingOffset { get; set; }
        public Permissions.Permission Permission { get; set; }

        public Localizations.LocalizedString Label => MainMutator.Label;
        public Localizations.LocalizedString Description => MainMutator.Description;

        public static SectorType From(IDictionary<object, object> dict) {
            var self = ScriptHelpers.FillFieldsFromPythonDict(
                new SectorType(), dict, true
            );
            self.MainMutator = MutatorSpec.From((IDictionary<object, object>)dict["mutator"]);
            return self;
        }

        /// <summary>
        /// Rejection sampling: draws uniform points in the disc until one passes the noise check,
        /// so it returns only if some part of the disc passes.
        /// </summary>
        public Vector2 RandomPointInside() {
            for (;;) {
                var point = Randomness.PointInsideUnitCircle();
                var asNormalizedPoint = AreaCenter + AreaRadius * point;

                if (NoiseCheckPasses(asNormalizedPoint)) return asNormalizedPoint;
            }
        }

        public bool Contains(Vector2 normalizedPoint) {
            if (!((normalizedPoint - AreaCenter).magnitude < AreaRadius)) return false;
            return NoiseCheckPasses(normalizedPoint);
        }

        public bool NoiseCheckPasses(Vector2 normalizedPoint) {
            float distanceFromCenter = (normalizedPoint - AreaCenter).magnitude / AreaRadius;
            // The threshold rises with distance, so the edge is harder to pass: 0.45 at the
            // center, 0.505 at half the radius, 0.56 at the rim; Mathf.Lerp clamps t, so points
            // beyond the radius also use 0.56.
            float thresholdForNoise  = Mathf.Lerp(0.45f, 0.56f, distanceFromCenter);

            // Adding 0.5 maps normalized point (0,0) to the texture middle; with a zero
            // ShapingOffset, (-0.5,-0.5) maps to uv (0,0).
            var uvFromNormalized =
                normalizedPoint +
                Vector2.one * 0.5f +
                ShapingOffset;
            // Only the green channel of the bilinear sample is compared.
            float noise = G.CommonAssets.perlinCompositeTexture.GetPixelBilinear(
                uvFromNormalized.x, uvFromNormalized.y
            ).g;

            return noise > thresholdForNoise;
        }
    }
}
