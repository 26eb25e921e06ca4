/*
 * Shows the two-panel detail dialog for a zoomed node. It rebuilds its content on mount and again
 * whenever the world-state-changed trigger fires. Each rebuild stops running tweens and lets
 * subclasses register extra transitions. It then replaces the block lists in both panels, pads the
 * shorter panel, plays the in-animation and re-creates gamepad navigation. One tween drives all
 * registered transitions together, starting from the first transition's current value. A
 * game-state limiter suppresses tooltips and gamepad navigation until that animation finishes or
 * the view is discarded. The "Out" hook runs a fade to zero, and OnDiscard returns a wait on it so
 * removal waits for the fade.
 */
using System.Collections.Generic;
using DG.Tweening;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.DumbElements;
using Slipways.General.UserConfiguration;
using Meve.Async;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using UnityEngine;
using UnityEngine.UI;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.States;
using Slipways.Main.Zooms.Information;

namespace Slipways.Main.Things.Nodes.Views
{
    public abstract class VDetailedNodeInfo : View<INodeZoom>, ISupportsPad
    {
        public float transitionInTime = 0.4f;
        public float transitionInDelay = 0.15f;
        public float transitionOutTime = 0.15f;
        
        public RectTransform leftPanel;
        public RectTransform rightPanel;
        public DVUITransition[] transitionReferences;
        
        /// <summary>
        /// Non-null only while the out-animation runs; its OnComplete clears it.
        /// </summary>
        private DG.Tweening.Tween _outTween;
        
        private List<DVUITransition> _transitions = new List<DVUITransition>();
        /// <summary>
        /// Starts empty so the first UpdateView has no old lists to discard.
        /// </summary>
        private HVBlockList[] _lists = new HVBlockList[0];

        protected IReadOnlyList<DVUITransition> Transitions => _transitions;

        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
        }
        
        protected override void OnMount()
        {
            UpdateView(true);
            // Later rebuilds pass initial false, which shortens the in-animation and skips its
            // delay; the subscription is owned by this view.
            World.Only<Triggering>().RespondTo(global::Slipways.Main.Empires.Triggers.Trigger.WorldStateChanged, _ =>
            {
                UpdateView(false);
            }, this);
            
            this.Animate("Out", AnimateOut);
        }
        
        protected virtual void SpawnSubviews(bool initial)
        {
        }

        /// <summary>
        /// Layout is rebuilt first so the rect heights reflect the newly spawned lists. A spacer
        /// equal to the height difference then goes into the shorter panel. For example, left 300
        /// and right 420 give a 120-high spacer in the left panel. With equal heights, a
        /// zero-height spacer is added to the right panel.
        /// </summary>
        private void BalancePanels()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(leftPanel);
            LayoutRebuilder.ForceRebuildLayoutImmediate(rightPanel);
            
            var leftHeight = leftPanel.rect.height;
            var rightHeight = rightPanel.rect.height;

            var diff = Mathf.Abs(rightHeight - leftHeight);
            var offset = leftHeight < rightHeight ? leftPanel : rightPanel;
            var spacer = new GameObject("Spacer");
            spacer.AddComponent<LayoutElement>().preferredHeight = diff;
            spacer.transform.SetParent(offset, false);
        }

        protected override Pollable OnDiscard()
        {
            if (_outTween != null)
            {
                return _outTween.WaitFor();
            }
            return null;
        }

        private void UpdateView(bool initial = true)
        {
            // Stops tweens from the previous build before their transitions list is cleared and
            // refilled.
            DOTween.Kill(this);
            
            _transitions.Clear();
            // Order matters: subclasses add transitions through AddTransition during
            // SpawnSubviews, and the serialized references are appended afterwards. The first
            // entry, which sets the tween's start value, may therefore come from a subclass.
            SpawnSubviews(initial);
            _transitions.AddRange(transitionReferences);
            
            foreach (var list in _lists)
            {
                list.Discard();
            }
            
            // Clearing the panels also removes the spacer left by the previous BalancePanels call.
            foreach (var tr in new [] { leftPanel, rightPanel })
            {
                tr.DestroyAllChildrenSafely();
            }

            var nzSource = World.Only<NodeInfoSources>();
            
            _lists = new []
            {
                HVBlockList.Spawn(this, leftPanel, nzSource.InfoFor(Target.Node, NodeInfoContext.LeftPanel)),
                HVBlockList.Spawn(this, rightPanel, nzSource.InfoFor(Target.Node, NodeInfoContext.RightPanel))
            };
            foreach (var list in _lists)
            {
                list.ListenToActivations(Target.RespondToActions, this);
            }

            BalancePanels();

            // Minimize-motion is read on every build, so rebuild animations follow it as well.
            bool limitMotion = SettingKinds.MinimizeMotion.Grab(World);
            // The setting is read on every build, so a rebuild also honours a changed setting.
            AnimateIn(!initial, limitMotion);
            
            RefreshGamepadSupport();
        }

        public void AddTransition(DVUITransition transition)
        {
            _transitions.Add(transition);
        }
        
        private void AnimateIn(bool repeated = false, bool limitMotion = false)
        {
            DOTween.Kill(this);

            // Example with the defaults: the first build takes 0.4 s after a 0.15 s delay, and a
            // rebuild takes 0.32 s with no delay. With limited motion the first build takes 0.08 s
            // after 0.25 s, and a rebuild takes 0.064 s after 0.1 s.
            var time = transitionInTime * (repeated ? 0.8f : 1f);
            var delay = repeated ? 0 : transitionInDelay;

            var motionLimit = 0f;
            if (limitMotion)
            {
                delay += 0.1f;
                time *= 0.2f;
                motionLimit = 0.8f;
            }
            
            _transitions.ForEach(t => t.Setup(0, motionLimit));
            
            // Requires at least one transition, since indexing an empty list throws.
            var uiTween = DOTween.To(() => _transitions[0].Transition, v =>
            {
                _transitions.ForEach(t => t.ApplyTransition(v, motionLimit));
            }, 1, time)
            .SetEase(Ease.InOutSine)
            .SetId(this);

            // NOTE: This is not great, but prevents the player from doing too much too fast.
            var suppressor = new GameStateLimiter(GameStateOverrides.Make(GameStatePriority.ZoomedWithToplevelView)
                .SuppressTooltips().HideGamepadNavigation(), true);
            World.Add(suppressor);
            // Killing the sequence with DOTween.Kill(this) skips OnComplete, so this listener is
            // what removes a limiter whose animation was cut short. The WasDiscarded check
            // prevents a second discard.
            ListenTo(View.Events.AfterViewDiscarded, () =>
            {
                if (!suppressor.WasDiscarded)
                {
                    suppressor.Discard();
                }
            }, this);

            // Tagging the sequence with this as its id lets the next rebuild's Kill stop both the
            // delay and the UI tween.
            DOTween.Sequence()
                .AppendInterval(delay).SetId(this)
                .Append(uiTween)
                .OnComplete(suppressor.Discard);

        }
        
        public PadAware PadLogic { get; private set; } = null;

        /// <summary>
        /// The old navigation group is discarded first so the new one scans only the current lists;
        /// button 1 quits the zoom.
        /// </summary>
        private void RefreshGamepadSupport()
        {
            PadLogic?.Discard();
            PadLogic = PadNavGroup.Setup(this, g =>
            {
                foreach (var list in _lists)
                {
                    g.ScanItemsFrom(list);
                }
                g.Button(1)
                    .Hint("exit", HintPriority.Cancel)
                    .Do(Target.Quit);
            });
        }
        
        private void AnimateOut()
        {
            PadLogic?.Discard();

            var limitMotion = SettingKinds.MinimizeMotion.Grab(World);
            var motionLimit = limitMotion ? 0.8f : 0f;
            
            DOTween.Kill(this);
            
            // Tweens from the current value down to 0, so an interrupted in-animation reverses
            // from where it stopped. This tween has no id, so later Kill(this) calls don't cancel
            // it.
            _outTween = DOTween.To(() => _transitions[0].Transition, v =>
            {
                _transitions.ForEach(t => t.ApplyTransition(v, motionLimit));
            }, 0, transitionOutTime)
            .SetEase(Ease.OutSine)
            .OnComplete(() => _outTween = null);
        }
    }
}
