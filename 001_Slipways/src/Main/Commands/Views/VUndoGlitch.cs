/*
 * Plays a short post-processing glitch when an undo is performed. The view is attached to the
 * command issuer and listens for UndoPerformed. Unless the undo was silent, it plays the undo
 * sound and fades a rendering volume's weight from full to zero. ShowGlitch runs the same fade
 * with a chosen length and strength but without sound, and Find returns this view from the world's
 * issuer.
 */
using DG.Tweening;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using UnityEngine;
using UnityEngine.Rendering;

namespace Slipways.Main.Commands.Views
{
    [UsesPrefab("Global/VUndoGlitch")]
    public class VUndoGlitch : View<CommandIssuer>
    {
        public float duration = 0.4f;
        
        public Volume volume;

        protected override void OnInitialize()
        {
            Target.ListenTo(CommandIssuer.Events.UndoPerformed, AnimateGlitch, this);
        }

        public static VUndoGlitch Find(World world)
        {
            return world.Only<CommandIssuer>().View<VUndoGlitch>();
        }
        
        public void ShowGlitch(float time, float heaviness)
        {
            Animate(time, heaviness);
        }
        
        private void AnimateGlitch(UndoType type)
        {
            if (type == UndoType.Silent)
            {
                return;
            }
            
            SoundCue.UndoPerformed.Play();
            
            Animate(duration, 1);
        }

        /// <summary>
        /// Sets the weight at once, then tweens it to zero with an out-cubic ease, so most of the
        /// drop happens early. Killing the tweens with this id first makes a new glitch restart the
        /// fade rather than compete with a running one.
        /// </summary>
        private DG.Tweening.Tween Animate(float time, float heaviness)
        {
            volume.weight = heaviness;

            DG.Tweening.DOTween.Kill(this);

            return DG.Tweening.DOTween.To(() => volume.weight, vw => volume.weight = vw, 0, time)
                .SetEase(DG.Tweening.Ease.OutCubic)
                .SetId(this);
        }
    }
}
