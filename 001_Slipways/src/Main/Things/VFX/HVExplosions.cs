/*
 * Fires a short burst of small HVExplosion effects around one point and then discards itself.
 * Settings.Spawn calls Setup, which starts the DoExplosions coroutine. The coroutine waits for the
 * delay, then spawns explosionCount explosions one interval apart. Each explosion gets a random
 * offset, a color taken along the gradient in spawn order, and an outward push.
 */
using System;
using System.Collections;
using System.Linq;
using Meve.Randomizing;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Things.Explosions;
using UnityEngine;

namespace Slipways.Main.Things.VFX;

[NoPrefab]
public class HVExplosions : HeadlessView
{
    [Serializable]
    public class Settings
    {
        public float delay;
        public int explosionCount = 6;
        public float explosionInterval = 0.05f;
        public float explosionSpeed = 2f;
        public float explosionSize = 0.5f;
        public float explosionDisplacement = 0.1f;
        public float explosionSpread = 2f;
        public float explosionDrag = 0.95f;
        public float brightness = 2f;
        public Gradient explosionColors = null!;

        public HVExplosions Spawn(ViewSystem views, Vector3 position) =>
            views.SpawnHeadless<HVExplosions>()!.Setup(position, this);
    }

    private Settings _settings = null!;

    public HVExplosions Setup(Vector3 position, Settings settings)
    {
        _settings = settings;
        transform.position = position;
        StartCoroutine(DoExplosions());
        return this;
    }

    private IEnumerator DoExplosions()
    {
        yield return new WaitForSeconds(_settings.delay);

        // Spreads the gradient evenly over the spawn order. With 6 explosions the factors are 0,
        // 0.2, 0.4, 0.6, 0.8 and 1.
        var colorFactors = Enumerable.Range(0, _settings.explosionCount)
            .Select(i => (float)i / (_settings.explosionCount - 1))
            .ToArray();

        for (var i = 0; i < _settings.explosionCount; i++)
        {
            var displacement = Randomness.PointInsideUnitSphere() * _settings.explosionDisplacement;
            var position = transform.position + displacement;
            var t = colorFactors[i];
            var color = _settings.explosionColors.Evaluate(t);
            var spawned = HVExplosion.Spawn(ViewSystem, position, color, _settings.explosionSize, _settings.explosionSpeed, _settings.brightness);
            // Dividing by explosionDisplacement recovers the random unit-sphere point, so each
            // explosion moves away from the center at up to explosionSpread, with the same
            // direction as its offset.
            spawned.Move(_settings.explosionSpread * displacement / _settings.explosionDisplacement, _settings.explosionDrag);
            yield return new WaitForSeconds(_settings.explosionInterval);
        }

        // Runs only after the last interval, so the view outlives every spawn it makes.
        Discard();
    }
}
