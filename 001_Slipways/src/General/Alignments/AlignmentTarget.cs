/*
 * Holds a desired local position, rotation and scale for a view, plus an additive nudge, and
 * applies them either at once or eased step by step. Snap writes to the plain Transform. SnapRect
 * and LerpRect write to the RectTransform through anchoredPosition.
 */
using System;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.General.Alignments
{
    using Maths;

    public class AlignmentTarget
    {
        public IAlignedView View { get; }
        public Vector3 Position { get; set; } = Vector3.zero;
        public Quaternion Rotation { get; set; } = Quaternion.identity;
        public Vector3 Scale { get; set; } = Vector3.one;
        /// <summary>
        /// Added to Position in every apply path, so a temporary offset can be tweened without
        /// touching the base position.
        /// </summary>
        public Vector3 Nudge { get; set; } = Vector3.zero;
        public float Delay { get; set; }

        public AlignmentTarget(IAlignedView view)
        {
            View = view;
        }

        public void Snap()
        {
            var tr = View.transform;
            tr.localPosition = Position + Nudge;
            tr.localRotation = Rotation;
            tr.localScale = Scale;
        }
        
        public void SnapRect()
        {
            var tr = View.gameObject.GetComponent<RectTransform>();
            // anchoredPosition is a Vector2, so the z of Position + Nudge is dropped here and in
            // LerpRect.
            tr.anchoredPosition = Position + Nudge;
            tr.localRotation = Rotation;
            tr.localScale = Scale;
        }
        
        public void LerpRect(float resistance, float? rotResistance = null)
        {
            if (Delay > 0)
            {
                // Clamped at zero so the delay never goes negative. The call that uses up the last
                // of it still returns, so easing begins on the next call.
                Delay = Math.Max(0, Delay - UnityEngine.Time.deltaTime);
                return;
            }

            // When no rotation resistance is given, rotation eases with the same resistance as
            // position and scale.
            var trueRotResistance = rotResistance ?? resistance;
            var tr = View.gameObject.GetComponent<RectTransform>();
            tr.anchoredPosition = Lerps.DtLerpAndSnap(tr.anchoredPosition, (Vector2)(Position + Nudge), resistance);
            tr.localRotation = Lerps.DtSlerpAndSnap(tr.localRotation, Rotation, trueRotResistance);
            tr.localScale = Lerps.DtLerpAndSnap(tr.localScale, Scale, resistance);
        }
    }
}
