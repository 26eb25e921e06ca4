/*
 * Shows a node's NumericProgress as a "value/goal" label on the canvas label layer, pinned just
 * inside the top of the node's view. It redraws whenever the progress element or its node reports
 * a change, hides itself when the progress says it is not visible, and plays a short bounce when
 * the shown value rises.
 */
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Planets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Things.Nodes.Progresses {
    [UsesPrefab("UI/VProgressIndicator")]
    public class VProgressIndicator : View<NumericProgress> {
        
        public Image bgImage;
        public Color normalColor;
        public Color completedColor;
        public TMP_Text progressText;
        public RectTransform containerRT;
        private Latch<int> _lastProgress = 0;

        public override Transform DetermineHost() {
            return Services.Get<Slipways.General.Canvases.CanvasService>().Layer(Slipways.General.Canvases.CanvasLayer.Labels);
        }

        protected override void OnMount() {
            // The offset is the node view's radius minus 0.1 straight up; the cast requires the
            // node view to implement IViewWithRadius.
            Services.Get<Slipways.General.Canvases.CanvasService>().StickTogether(
                GetComponent<RectTransform>(),
                Target.Node.NodeView.transform,
                (((IViewWithRadius)Target.Node.NodeView).ObjectRadius - .1f) * Vector3.up
            );
            Target.ListenTo<Model>(Model.Events.AfterChanged, UpdateState, this);
            // The node is also listened to because its flows decide visibility even when this
            // element's own value is unchanged.
            Target.ParentModel.ListenTo<Model>(Model.Events.AfterChanged, UpdateState, this);
            UpdateState();
        }
		
        private void UpdateState() {
            bool isVisible = Target.IsVisible;
            containerRT.gameObject.SetActive(isVisible);
            if(!isVisible) { return; }
            
            var progress = $"{Target.ProgressValue}/{Target.Goal}";
            var completed = Target.IsCompleted;
            bgImage.color = completed ? completedColor : normalColor;
            if(progressText.text != progress) {
                // _lastProgress remembers each new value; the bump plays only when the value
                // changed and went up, e.g. 3 to 5, not on a drop to 0 after a reset.
                if(_lastProgress.WasNot(Target.ProgressValue) && _lastProgress.Value > _lastProgress.Previous) {
                    Bump();   
                }
                progressText.text = progress;
            }
        }

        private Tween Bump() {
            // Killing earlier tweens with this id first keeps overlapping bumps from fighting over
            // the position.
            DOTween.Kill(this);
            float transition = 0;
            return DOTween.To(() => transition, v => {
                transition = v;
                // |sin(3πv²)|·(1−v) gives bounces that come faster and shrink to zero as v runs
                // 0→1 over 0.6 seconds, scaled to at most 20 units upward.
                var bump = Mathf.Abs(Mathf.Sin(v * v * Mathf.PI * 3) * (1 - v));
                containerRT.anchoredPosition = Vector2.up * bump * 20;
            }, 1, .6f).SetId(this);
        }
		
    }
}
