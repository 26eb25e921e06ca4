/*
 * Shows a glow image on the postprocessed canvas layer that tracks a given UI rectangle and fades
 * along a brightness curve. Setup records the start time, gives the image its own material copy
 * and places the holder over the target. Every frame after that re-places the holder, feeds the
 * curve value to the material's _Multiplier property, and discards the view once the time runs out
 * or the target is gone. On discard the altered material copy is handed to the collector.
 */
using DG.Tweening;
using Meve.Async;
using Meve.BuiltinServices;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using static Slipways.General.G;
using Slipways.General;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Empires.Messages.Views
{
    [UsesPrefab("UI/HVPostprocessedGlow")]
    public class HVPostprocessedGlow : HeadlessView
    {
        public class Settings
        {
            public RectTransform stickTo;
            public float time = 1.0f;
            /// <summary>
            /// Brightness over normalized time; the default falls linearly from 1 to 0.
            /// </summary>
            public AnimationCurve brightnessCurve = AnimationCurve.Linear(0, 1, 1, 0);
        }

        public RectTransform holderTransform;
        public Image image;

        private Settings _settings;
        private float _startTime;

        /// <summary>
        /// A reused buffer for GetWorldCorners, so no array is allocated each frame.
        /// </summary>
        private Vector3[] _corners = new Vector3[4];

        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Postprocessed);
        }

        public static HVPostprocessedGlow Spawn(ViewSystem views, Settings settings)
        {
            HVPostprocessedGlow view = views.SpawnHeadless<HVPostprocessedGlow>();
            view.Setup(settings);
            return view;
        }

        private void Setup(Settings settings)
        {
            _settings = settings;
            _startTime = UnityEngine.Time.time;

            // Make sure it's a new instance of the material.
            image.material = new Material(image.material);

            UpdateSticking();
        }

        protected override Pollable OnDiscard()
        {
            // This material has been altered by the brightness animation.
            // It's not safe to use it again.
            G.Collector.Collect(image.material, 300);
            return null;
        }

        private void Update()
        {
            // Unity's overloaded null check is also true once the target object has been
            // destroyed.
            if (_settings.stickTo == null)
            {
                Discard(false);
                return;
            }

            UpdateSticking();

            // Example with the default 1 second and curve: 0.25 seconds in, the transition is 0.25
            // and the multiplier 0.75.
            float transition = Mathf.Clamp01(
                (UnityEngine.Time.time - _startTime) / _settings.time);
            float multiplier = _settings.brightnessCurve.Evaluate(transition);

            // Clamped at zero in case a custom curve dips below it.
            image.material.SetFloat("_Multiplier", Mathf.Max(0, multiplier));
            if (transition >= 1)
            {
                Discard(false);
            }
        }

        private void UpdateSticking()
        {
            Camera camera = Services.Get<CameraService>().Camera;
            RectTransform canvasRT = Services.Get<CanvasService>().MainCanvas.GetComponent<RectTransform>();

            // Corners 0 and 2 are opposite corners of the target; the holder is placed at corner 0
            // and sized by their difference.
            _settings.stickTo.GetWorldCorners(_corners);
            Vector3 topLeft = _corners[0];
            Vector3 bottomRight = _corners[2];

            Vector3 ourTopLeft = PointToOurSpace(camera, canvasRT, topLeft);
            Vector3 ourBottomRight = PointToOurSpace(camera, canvasRT, bottomRight);

            holderTransform.anchoredPosition = ourTopLeft;
            holderTransform.sizeDelta = ourBottomRight - ourTopLeft;
        }

        /// <summary>
        /// Converts a world point into the canvas' local space.
        /// </summary>
        private Vector3 PointToOurSpace(Camera camera, RectTransform canvasRT, Vector3 worldPoint)
        {
            return canvasRT.InverseTransformPoint(worldPoint);
        }
    }
}
