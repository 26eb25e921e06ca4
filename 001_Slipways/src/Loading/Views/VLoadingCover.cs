/*
 * Shows a LoadingCover model. It polls each frame until the model reports loading finished, then
 * discards the model. On discard it fades the cover out and hands back that fade for the discard
 * to wait on. The label text is refreshed through templating whenever the model changes.
 */
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General;
using System.Collections;

namespace Slipways.Loading.Views
{
    /// <summary>
    /// View representing a loading cover.
    /// </summary>
    public class VLoadingCover : View<LoadingCover>
    {
        public DVLoadingCover dumbView;

        protected override void OnMount()
        {
            StartCoroutine(CoWait());
            Target.ListenTo<Model>(Model.Events.AfterChanged, UpdateView, this);
        }

        protected override Pollable OnDiscard()
        {
            return General.Animations.Tweening.WaitFor(dumbView.Reveal());
        }

        private IEnumerator CoWait()
        {
            while (!Target.CheckIfLoaded())
            {
                yield return null;
            }

            // One frame runs at a time scale of 100 before normal speed returns, all while the
            // cover still hides the scene.
            UnityEngine.Time.timeScale = 100f;
            yield return null;
            UnityEngine.Time.timeScale = 1f;
            yield return null;

            Target.Discard();
        }

        private void UpdateView()
        {
            // The current label passes through templating before it is displayed.
            dumbView.loadingLabel.text = G.Templating.ProcessString(Target.CurrentLabel);
        }
    }
}
