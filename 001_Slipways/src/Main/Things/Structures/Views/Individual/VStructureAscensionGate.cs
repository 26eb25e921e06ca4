/*
 * Animates the ascension gate. Each serialized ring spins about its local forward axis at its own
 * speed. After mount, each tunnel part circles its starting local position in the XY plane.
 * OnMount records each part's start pose and index, and Update moves the parts relative to that
 * pose.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Timing;
using Slipways.Rendering;
using System.Linq;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual;

public class VStructureAscensionGate : View<Structure>
{
    public float positionJitter = .05f;
    public float positionCircle = .05f;
    public float circleSpeed = 1;
    public Ring[] rings;
    public Transform[] tunnelParts;

    TunnelPart[] _parts;

    protected override void OnMount()
    {
        _parts = tunnelParts
            .Select((t, i) =>
                new TunnelPart { transform = t, initialPos = t.localPosition, initialScale = t.localScale, index = i })
            .ToArray();
    }

    void Update()
    {
        foreach (var r in rings)
            r.transform.Rotate(Vector3.forward, r.rotSpeed * Time.deltaTime, Space.Self);

        // _parts is null until OnMount runs, so Update skips the tunnel parts before then.
        if (_parts != null)
        {
            foreach (var p in _parts)
            {
                // Later parts circle slightly faster. With circleSpeed 1, part 0 turns at 1 radian
                // per second and part 3 at 1.3.
                var angle = Time.time * circleSpeed * (1 + (p.index * 0.1f));
                var pos = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * positionCircle;
                // Offsets are added to the recorded start position, so parts never drift away from
                // it.
                p.transform.localPosition = p.initialPos + (Vector3)pos;
            }
        }
    }

    [System.Serializable]
    public class Ring
    {
        public Transform transform;
        public float rotSpeed;
        public float rotOffset;
    }

    class TunnelPart
    {
        public Transform transform;
        public Vector3 initialPos;
        public Vector3 initialScale;
        public int index;
    }
}
