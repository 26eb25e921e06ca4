/*
 * Plays a short trail animation of a frame moving and resizing from one UI rectangle to another on
 * the messages canvas layer. Spawn creates the view and runs Setup, which measures both rectangles
 * in main-canvas space, clones three frames from the template, hides the template and starts a
 * tween. Each tween step moves only the next frame in rotation, so the other two stay at earlier
 * positions and form a fading trail. The destination can be re-measured every step.
 */
using DG.Tweening;
using Meve.BuiltinServices;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.Canvases;
using static Slipways.General.G;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Empires.Messages.Views
{
    [UsesPrefab("UI/HVMinifyingFrame")]
    public class HVMinifyingFrame : HeadlessView
    {
        public RectTransform container;
        public GameObject frameTemplate;

        private Settings _settings;
        private Vector2 _sourcePos;
        private Vector2 _sourceSize;
        private Vector2 _targetPos;
        private Vector2 _targetSize;

        /// <summary>
        /// The clones are used round-robin, and _frameIndex is the one the next tween step moves.
        /// </summary>
        private Frame[] _frames;
        private int _frameIndex;

        private Color _referenceColor;

        public class Settings
        {
            public RectTransform source;
            public RectTransform destination;
            public bool updateTargetOnTheFly;

            /// <summary>
            /// The peak frame opacity; time is the tween duration.
            /// </summary>
            public float alpha = 0.55f;
            public float time = 0.5f;
        }

        public static HVMinifyingFrame Spawn(ViewSystem views, Settings settings)
        {
            HVMinifyingFrame view = views.SpawnHeadless<HVMinifyingFrame>();
            view.Setup(settings);
            return view;
        }

        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>()
                .Layer(CanvasLayer.Messages);
        }

        private void Setup(Settings settings)
        {
            _settings = settings;

            Canvas canvas = Services.Get<CanvasService>().MainCanvas;
            (_sourcePos, _sourceSize) = TargetTransformToPositionSize(canvas, _settings.source);
            (_targetPos, _targetSize) = TargetTransformToPositionSize(canvas, _settings.destination);

            // Read before the template is deactivated below, and the clones are made while it is
            // still active, so they start active.
            _referenceColor = frameTemplate.GetComponentInChildren<Image>().color;

            _frames = SpawnFrames(3);
            _frameIndex = 0;

            frameTemplate.gameObject.SetActive(false);
            AnimateToTarget();
        }

        // These frames are reused in turn for every step of the animation.
        private Frame[] SpawnFrames(int count)
        {
            return Enumerable.Range(0, count).Select(_ =>
            {
                GameObject frame = Instantiate(frameTemplate, container, false);
                Frame f = new()
                {
                    rt = frame.GetComponent<RectTransform>(),
                    image = frame.GetComponentInChildren<Image>(),
                };

                f.rt.anchoredPosition = _sourcePos;
                f.rt.sizeDelta = _sourceSize;
                return f;
            }).ToArray();
        }

        private struct Frame
        {
            public RectTransform rt;
            public Image image;
        }

        private void AnimateToTarget()
        {
            float internalTransition = 0;
            float time = _settings.time;

            // Tweens a local value from 0 to 1 over the set time with cubic easing in and out, and
            // each update drives TransitionTo.
            DOTween.To(() => internalTransition, v =>
            {
                internalTransition = v;
                TransitionTo(v);
            }, 1.0f, time)
            .SetEase(Ease.InOutCubic);
        }

        private void TransitionTo(float transition)
        {
            if (_settings.updateTargetOnTheFly)
            {
                Canvas canvas = Services.Get<CanvasService>().MainCanvas;
                if (_settings.destination != null)
                {
                    (_targetPos, _targetSize) = TargetTransformToPositionSize(
                        canvas,
                        _settings.destination);
                }
            }

            Frame frame = _frames[_frameIndex];
            // Cycles 0, 1, 2, 0, so with three frames each frame moves on every third step.
            _frameIndex = (_frameIndex + 1) % _frames.Length;

            frame.rt.anchoredPosition = Vector2.Lerp(_sourcePos, _targetPos, transition);
            frame.rt.sizeDelta = Vector2.Lerp(_sourceSize, _targetSize, transition);

            // Full alpha up to two thirds of the way, then a linear fade to zero at the end; at
            // 0.83 the factor is 0.5, giving 0.275 with the default 0.55.
            float alpha = Mathf.InverseLerp(1.0f, 0.66f, transition) * _settings.alpha;
            frame.image.color = _referenceColor.MultiplyAlpha(alpha);
        }

        private (Vector2 pos, Vector2 size) TargetTransformToPositionSize(Canvas canvas, RectTransform rt)
        {
            Vector3[] corners = new Vector3[4];
            // Unity fills the corners bottom-left, top-left, top-right and bottom-right, so
            // corners 0 and 2 span the rectangle.
            rt.GetWorldCorners(corners);

            RectTransform canvasRT = canvas.GetComponent<RectTransform>();

            Vector2 position = canvasRT.InverseTransformPoint(corners[0]);
            // Example: corners (10, 20) and (110, 70) give position (10, 20) and size (100, 50).
            Vector2 size = (Vector2) canvasRT.InverseTransformPoint(corners[2]) - position;

            return (position, size);
        }
    }
}
