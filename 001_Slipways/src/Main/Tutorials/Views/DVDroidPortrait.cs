/*
 * Droid portrait view that loads its prefab for each pose from Resources and can pulse a glow on
 * its body material.
 */
using DG.Tweening;
using Meve.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Tutorials.Views
{
    public class DVDroidPortrait : MonoBehaviour
    {
        public Image[] bodyParts;
        private static readonly string[] Poses = { "neutral", "unsure" };

        private static readonly int BiasP = Shader.PropertyToID("_Bias");

        public static void PreloadPoses()
        {
            foreach (var pose in Poses)
            {
                // The path is built by capitalizing the pose, so "neutral" loads
                // "Droid/DroidPortraitNeutral".
                Resources.Load<GameObject>($"Droid/DroidPortrait{pose.CapitalizeFirst()}");
            }
        }

        public static DVDroidPortrait Spawn(RectTransform target, string pose)
        {
            return Instantiate(Resources.Load<GameObject>($"Droid/DroidPortrait{pose.CapitalizeFirst()}"), target).GetComponent<DVDroidPortrait>();
        }

        public Tween Blink(float magnitude = 1.5f, float time = 0.3f)
        {
            float glow = 1;
            var mat = bodyParts[0].material;
            // Tweens glow from 1 to 0 over the given time and writes magnitude times glow into the
            // _Bias vector of the first body part's material; with the defaults, the bias starts
            // at 1.5 per channel and fades to 0 over 0.3 seconds.
            return DOTween.To(() => glow,
                v => {
                    glow = v;
                    var mag = magnitude * glow;
                    mat.SetVector(BiasP, new Vector4(mag, mag, mag));
                }, 0, time);
        }
    }
}
