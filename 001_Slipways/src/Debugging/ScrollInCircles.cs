/*
 * Pressing C toggles an automatic camera drift, and switching it on discards every Potential in
 * the world. While it runs, each real-time tick moves the game camera along a direction that turns
 * about 20° per second, with the horizontal part stretched by 1.5. The path is an ellipse of about
 * 25.8 by 17.2 units, completed every 18 s.
 */
using System.Linq;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Sources;
using Slipways.Main.Things.GameCameras;
using Slipways.Main.Things.Potentials;
using UnityEngine;
using Random = System.Random;

namespace Slipways.Debugging
{
    [Transient]
    public class ScrollInCircles : Model, IGlobalKeyHandler, IUIAware, General.Timing.IRealtimeDependent
    {
        private const float DistancePerSecond = 6;
        private const float TurnPerSecond = 0.34906587f;
        private const float Stretch = 1.5f;

        private GameCamera _camera;
        private float _time;
        private bool _running;

        protected override void OnInitialize()
        {
            _camera = World.Only<GameCamera>();
        }

        public UIResult Handle(UIEvent evt)
        {
            if (evt is UIEKeyDown ekd && ekd.Key == KeyCode.C)
            {
                _running = !_running;
                if (_running)
                {
                    // The Potentials are copied into a list before any is discarded.
                    World.All<Potential>().ToList().ForEach(p => p.Discard());
                }

                return UIResult.Handled;
            }

            return UIResult.Ignored;
        }

        public void RealtimePassed(float dt)
        {
            if (!_running)
                return;
            
            // _time advances only after the move, so the first tick heads along +x. It is not
            // reset when the drift is switched off, so turning it back on continues the same loop.
            float t = _time * TurnPerSecond;

            Vector2 move = new Vector2(Mathf.Cos(t) * Stretch, Mathf.Sin(t));

            _camera.MoveBy(dt * DistancePerSecond * move);
            _time += dt;
        }
    }
}
