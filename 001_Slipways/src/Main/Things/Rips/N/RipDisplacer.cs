/*
 * Perturbs rip points with seeded noise. The constructor derives a root point and a pair of
 * perpendicular unit axes from the game seed, so the same point in the same game is always
 * adjusted the same way. Adjust samples the noise service three times at different offsets of that
 * root point: twice to push the position and once to change the width. Every other field is copied
 * through unchanged.
 */
using Meve.Randomizing;
using Meve.Worlds;
using Meve.Worlds.Services;
using Slipways.General.Noises;
using Slipways.Main.Things.Constants;
using Slipways.Toplevel.Governing;
using UnityEngine;

namespace Slipways.Main.Things.Rips.N
{
    public class RipDisplacer
    {
        NoiseService _noise;

        private Vector2 _rootPoint;
        private Vector2 _up;
        private Vector2 _right;

        private float _noiseDisplacement;
        private float _widthFluctuation;

        private const float PositionNoiseScale = 0.001f;
        private const float WidthNoiseScale  = 0.007f;

        public RipDisplacer(World world, ServiceRegistry services)
        {
            _noise = services.Get<NoiseService>();

            // Seeding with the game seed plus a fixed tag keeps rip shapes reproducible for a
            // given game.
            var rng = Randomness.SeededRNG(world.Only<IGameGovernor>().GameSeed, "rips");
            _rootPoint = Randomness.PointIn(rng, new Rect(0, 0, 1, 1));
            _up = Randomness.PointOnUnitCircle(rng);
            // _right is _up turned a quarter turn clockwise, e.g. _up (0,1) gives _right (1,0), so
            // the two form a rotated frame for the noise lookups.
            _right = new(_up.y, -_up.x);

            var constants = world.Only<ConstantRegistry>();
            _noiseDisplacement = constants.Float("rips.noise_displacement");
            _widthFluctuation = constants.Float("rips.width_fluctuations");
        }

        public RipPoint Adjust(RipPoint p)
        {
            // Calculate two similar noises: for X and Y.
            var posNoiseUVX = _rootPoint + (p.position.x * _right + p.position.y * _up) * PositionNoiseScale;
            // Scaling the root by 3 here (and by 2 for width) samples other regions of the noise
            // field, and the swapped axes further decorrelate this sample, so the X and Y
            // displacements differ.
            var posNoiseUVY = _rootPoint * 3 + (p.position.x * _up + p.position.y * _right) * PositionNoiseScale;

            var posNoise = new Vector2(GetNoise(posNoiseUVX), GetNoise(posNoiseUVY));
            var newPos   = p.position + _noiseDisplacement * posNoise;

            // Calculate noise for width.
            var widthNoiseUV = _rootPoint * 2 + (p.position.x * _up + p.position.y * _right) * WidthNoiseScale;
            var widthNoise = GetNoise(widthNoiseUV);

            return new RipPoint()
            {
                position = newPos,
                direction = p.direction,
                width = Mathf.Max(0.06f, p.width + _widthFluctuation * widthNoise),
                depth = p.depth,
                index = p.index,
                rip = p.rip,
                joint = p.joint,
                t = p.t,
            };
        }

        private float GetNoise(Vector2 uv)
        {
            return _noise.GetNoise(uv);
        }
    }
}
