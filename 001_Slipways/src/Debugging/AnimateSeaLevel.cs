/*
 * Tweens the _SeaLevel shader float on the target renderer's material from an inspector button:
 * after a pause it goes to -0.25, pauses again, then goes to 0.5.
 */
using DG.Tweening;
using UnityEngine;

namespace Slipways.Debugging
{
    public class AnimateSeaLevel : MonoBehaviour
    {
        public float animationDuration = 1.5f;
        public float pauseDuration = 0.5f;
        [NaughtyAttributes.Button("Animate")]
        public void Animate()
        {
            MeshRenderer target = this.target;
            Material mat = target.material;
            Tweener t1 = DOTween.To(() => mat.GetFloat("_SeaLevel"), v => mat.SetFloat("_SeaLevel", v), -0.25f, animationDuration).SetEase(Easing);
            Tweener t2 = DOTween.To(() => mat.GetFloat("_SeaLevel"), v => mat.SetFloat("_SeaLevel", v), 0.5f, animationDuration).SetEase(Easing);

            DOTween.Sequence().AppendInterval(pauseDuration).Append(t1).AppendInterval(pauseDuration).Append(t2);

        }

        private static float Easing(float time, float duration, float overshootOrAmplitude, float period)
        {
            // Maps the elapsed fraction f to 0.5 + 0.5·tan((f - 0.5)·π/2): f=0 gives 0, f=0.5
            // gives 0.5 and f=1 gives 1, moving fastest at both ends and slowest in the middle.
            return Mathf.Tan((time / duration - 0.5f) * Mathf.PI * 0.5f) * 0.5f + 0.5f;
        }
        public MeshRenderer target;
    }
}
