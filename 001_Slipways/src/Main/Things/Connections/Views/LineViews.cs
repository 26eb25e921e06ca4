/*
 * Places a unit-length line at start and points it at end. Z is scaled to the segment's length and
 * X to width; equal endpoints give identity rotation and zero length.
 */
using Meve.Utilities;
using UnityEngine;

namespace Slipways.Main.Things.Connections.Views
{
    public static class LineViews
    {
        public static void TransformLineFromEndpoints(Transform transform, Vector3 start, Vector3 end, float width = 1f)
        {
            transform.localPosition = start;
            transform.localRotation = end != start ? Quaternions.SafeLook(end - start, Vector3.back) : Quaternion.identity;
            transform.localScale = new Vector3(width, 1f, (end - start).magnitude);
        }
    }
}
