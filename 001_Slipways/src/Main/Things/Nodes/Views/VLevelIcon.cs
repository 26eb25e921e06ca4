/*
 * Shows an icon pinned above a node, chosen from the node's situation, level or industry rules.
 * UpdateView is called from outside and only acts when the chosen info differs from the latched
 * previous value. A new icon pops in with a scale tween. Info that asks for attention starts one
 * coroutine, which bumps the icon every 1.5 s until the latched info no longer asks for attention.
 * OnMount must run before any bump, because BumpIcon moves the rect it caches.
 */
using System.Collections;
using Slipways.General.Animations;
using UnityEngine;
using UnityEngine.UI;
using Slipways.General.Canvases;
using DG.Tweening;
using Slipways.General.UI;
using Slipways.General.UI.Views;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Models;
using Meve.Worlds.Views;

namespace Slipways.Main.Things.Nodes.Views
{
    public class VLevelIcon : View<INode>
    {
        public Image iconImage;
        public VCZoomAdapter zoom;
        private RectTransform imageRT;

        private Latch<DisplayedInfo?> _lastInfo = default(DisplayedInfo?);
        private bool _attentionAnimRunning = false;
        
        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Labels);
        }
        
        protected override void OnMount()
        {
            // Keeps the icon attached to the node's main view, raised by the object radius minus
            // 0.1 so it sits just inside the node's top edge.
            Services.Get<CanvasService>().StickTogether(GetComponent<RectTransform>(), 
                Target.MainView.transform, (Target.NodeView.ObjectRadius - 0.1f) * Vector3.up);
            imageRT = iconImage.GetComponent<RectTransform>();
        }
        
        public void UpdateView()
        {
            var info = DetermineWhatToDisplay(Target);
            if (_lastInfo.WasNot(info))
            {
                // Default info has a null icon, so a node with no situation and a negative level
                // hides the whole object.
                if (info.icon == null)
                {
                    gameObject.SetActive(false);
                    return;
                }
                gameObject.SetActive(true);
                iconImage.sprite = Services.Get<IconResolver>().Resolve(info.icon);
                // The image is disabled when the resolver returns no sprite.
                iconImage.enabled = iconImage.sprite != null;
                AnimateIn();

                // The flag stops a second coroutine from starting while one is still looping.
                if (info.grabAttention && !_attentionAnimRunning)
                {
                    StartCoroutine(CoAnimateAttention());
                }
            }
        }

        private struct DisplayedInfo
        {
            public string icon;
            public bool grabAttention;
        }
        
        private static DisplayedInfo DetermineWhatToDisplay(INode node)
        {
            if (node.Situation != null)
            {
                // A situation node with "event_complete" custom data shows the completed icon
                // without the attention bump.
                if (node.CustomData.Has("event_complete"))
                {
                    return new DisplayedInfo()
                    {
                        icon = "completed",
                        grabAttention = false
                    };
                }
                
                return new DisplayedInfo()
                {
                    icon = "situation",
                    grabAttention = true
                };
            }
            
            if (node.Level >= 0)
            {
                if (node.Industry?.Kind.Rules.infoLevelIcon != null)
                {
                    var result = node.Industry?.Kind.Rules.infoLevelIcon(node);
                    return new DisplayedInfo()
                    {
                        icon = result
                    };
                }
                
                // For example, level 2 gives "level_2".
                return new DisplayedInfo()
                {
                    icon = $"level_{node.Level}"
                };
            }

            return new DisplayedInfo();
        }
        
        private void AnimateIn()
        {
            zoom.LayeredScale = 0;
            DOTween.To(() => zoom.LayeredScale, v => zoom.LayeredScale = v, 1, 0.3f)
                .SetEase(General.Animations.Tweening.OutOvershoot(0.1f));
        }
        
        private Tween BumpIcon()
        {
            // The id mixes this instance's hash with a fixed string's hash, so Kill only cancels
            // this icon's previous bump.
            var id = GetHashCode()^"badge".GetHashCode();
            DOTween.Kill(id);

            float transition = 0;
            return DOTween.To(() => transition, v =>
            {
                transition = v;
                // The (1-v) factor makes the offset start and end at 0, and v*v speeds the bounces
                // up over time. For example, at v = 0.5 this gives sin(0.75π)·0.5 ≈ 0.354, a lift
                // of about 7 units.
                var offset = Mathf.Abs(Mathf.Sin(v * v * Mathf.PI * 3) * (1-v));
                imageRT.anchoredPosition = Vector2.up * offset * 20;
            }, 1, 0.6f)
            .SetId(id);
        }

        private IEnumerator CoAnimateAttention()
        {
            _attentionAnimRunning = true;
            while (true)
            {
                yield return new WaitForSeconds(1.5f);

                // Comparing with true also stops the loop when no info has been latched yet.
                if (_lastInfo.Value?.grabAttention != true)
                {
                    _attentionAnimRunning = false;
                    yield break;
                }
                BumpIcon();
            }
        }
    }
}
