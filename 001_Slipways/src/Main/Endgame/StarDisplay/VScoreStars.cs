/*
 * Shows a row of score stars in 3D, pinned in front of a UI anchor rectangle, and animates them as
 * the displayed star count changes. Setup builds one headless star per character of the star
 * pattern, all starting blank, then follows GameEnd score display changes. Update re-pins the
 * container each frame. The anchor's screen position is tracked until it stays still; after that,
 * the container stays at the captured screen point, a fixed distance along the camera ray.
 */
using System;
using System.Linq;
using Meve.BuiltinServices;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.Main.Empires.Scores;
using UnityEngine;

namespace Slipways.Main.Endgame.StarDisplay
{
    [UsesPrefab("End/VScoreStars")]
    public class VScoreStars : View<GameEnd>
    {
        public Transform starContainer;
        public float starSpacing = 1f;
        public float displayDistance = 10f;

        private Vector3[] _anchorCorners = new Vector3[4];
        public class Settings
        {
            public RectTransform canvasAnchor;
            public int starCount;
        }

        private Settings _settings;
        /// <summary>
        /// Holds the last whole star count whose pattern was applied; it starts at 0.
        /// </summary>
        private Meve.Utilities.Latch<int> _displayedPattern = 0;
        private string _pattern;
        private HVScoringStar[] _stars;
        private Vector2 _screenSpaceCenter;
        private bool _ssCaptured;
        private int _ssFrames;

        public void Setup(Settings settings)
        {
            _settings = settings;

            var camera = Services.Get<CameraService>().Camera;
            // Tilts the stars 10 degrees about the X axis relative to the camera's own
            // orientation.
            starContainer.localRotation = Quaternion.Euler(-10, 0, 0) * camera.transform.localRotation;
            starContainer.position = FindAnchorPoint();
            
            var gameMode = World.Only<Scoring>().ScoringGameMode;
            _pattern = ScoreRanks.StarPattern(_settings.starCount, gameMode);

            var count = _pattern.Length;
            _stars = _pattern
                .Select((starType, index) =>
                {
                    // Centers the row and lifts the middle: with 5 stars and spacing 1, x runs
                    // from -2 to 2, and y, applied along Vector3.back, is 0, 1, 2, 1, 0.
                    var x = (-(count - 1) * 0.5f + index) * starSpacing;
                    var y = 2 - Math.Abs(index - 2);
                    var star = ViewSystem.SpawnHeadless<HVScoringStar>(starContainer);
                    star.Setup(new HVScoringStar.Settings
                    {
                        position = Vector3.right * x + Vector3.back * y,
                        variant = '-',
                    });
                    return star;
                })
                .ToArray();

            StarCountReached(_settings.starCount);
            
            Target.ListenTo<GameEnd.DisplayedScore>(GameEnd.Events.ScoreDisplayChanged,
                ds =>
                {
                    StarCountReached(ds.stars);
                }, this);
        }

        private Vector3 FindAnchorPoint()
        {
            var camera = Services.Get<CanvasService>().postprocessedCanvas.worldCamera;

            _settings.canvasAnchor.GetLocalCorners(_anchorCorners);
            // Corners 0 and 2 are bottom-left and top-right, so their midpoint is the rect's
            // center.
            var localCenter = (_anchorCorners[0] + _anchorCorners[2]) * 0.5f;
            var worldCenter = _settings.canvasAnchor.TransformPoint(localCenter);
            Vector2 screenPoint = camera.WorldToScreenPoint(worldCenter);
            
            
            // Settles the anchor: a move of more than 0.5 pixels resets a 5-call countdown. After
            // five calls in a row with smaller moves, the screen point is frozen and not updated
            // again.
            if (!_ssCaptured)
            {
                if ((screenPoint - _screenSpaceCenter).magnitude > 0.5f)
                {
                    _ssFrames = 5;
                }
                else
                {
                    _ssFrames--;
                    
                    if (_ssFrames == 0)
                        _ssCaptured = true;
                }
                
                _screenSpaceCenter = screenPoint;
            }

            
            // The container is placed displayDistance units along the ray through the settled
            // screen point.
            var ray = camera.ScreenPointToRay(_screenSpaceCenter);
            var point = ray.GetPoint(displayDistance);
            return point;
        }

        private void Update()
        {
            starContainer.position = FindAnchorPoint();
        }
        

        public void StarCountReached(float displayedCount)
        {
            var delay = 0f;
            // Only a change in the whole-star count rebuilds the pattern from the latch's current
            // value; the count is floored, so 2.7 counts as 2.
            if (_displayedPattern.WasNot(Mathf.FloorToInt(displayedCount)))
            {
                var newPattern = ScoreRanks.StarPattern(_displayedPattern.Value, World.Only<Scoring>().ScoringGameMode);
                for (int i = 0; i < _stars.Length; i++)
                {
                    var star = _stars[i];
                    var newVariant = newPattern[i];
                    // Only stars whose variant differs animate, each 0.1 seconds after the
                    // previous changed star. For example, changes at stars 1 and 3 get delays of 0
                    // and 0.1.
                    if (star.CurrentSettings.variant != newVariant)
                    {
                        star.AnimateTo(newVariant, delay);
                        delay += 0.1f;
                    }
                }
            }
        }
    }
}
