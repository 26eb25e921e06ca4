/*
 * Places the alignment targets of a list of views in a fan. Items are split into tiers of at most
 * maxTierLength. Each tier is centred on centerAngle, with items spaced degreeSeparation apart,
 * less tierDegreeSqueeze for each tier above the first. Items sit on an arc around a pivot behind
 * centerOffset, and each tier is shifted by tierOffset. SetViewList replaces the targets and
 * positions them at once, and UpdateTargets repositions the current targets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Slipways.General.Alignments
{
    public class FanAligner : MonoBehaviour, IAligner
    {
        public float centerAngle;

        public int TierCount => Mathf.CeilToInt(_currentTargets.Count / (float)maxTierLength);
        public int TierWidth
        {
            get
            {
                int l = _currentTargets.Count;
                int nTiers = TierCount;
                int mWidth = maxTierLength;
                // The width shrinks while the items would still fit in the same tier count. For 5
                // items and max 4 there are 2 tiers: 5/3 ≤ 2 gives width 3, then 5/2 > 2 stops, so
                // the rows hold 3 and 2.
                while (l / (float)(mWidth - 1) <= nTiers)
                {
                    --mWidth;
                }
                return mWidth;
            }
        }


        public Vector3 centerOffset = Vector3.zero;
        public float radius = 2f;
        public float pivotLength = 2f;
        public float degreeSeparation = 15f;
        public float elementRotation = 5f;

        public int maxTierLength = 4;
        public Vector3 tierOffset = Vector3.up;
        public float tierDegreeSqueeze = 1f;

        private List<AlignmentTarget> _currentTargets = new List<AlignmentTarget>();


        public float horizontalSqueezeAroundZero = 1f;

        public IEnumerable<IAlignedView> Views => _currentTargets.Select(t => t.View);

        public void SetViewList(IEnumerable<IAlignedView> views)
        {
            _currentTargets.Clear();
            foreach (IAlignedView view in views)
            {
                _currentTargets.Add(view.AlignmentTarget);
            }
            UpdateTargets();
        }

        public void UpdateTargets()
        {
            int nItems = _currentTargets.Count;

            int currentItem = 0;
            int nTiers = TierCount;
            int tierWidth = TierWidth;

            foreach (AlignmentTarget target in _currentTargets)
            {
                int tier = currentItem / tierWidth;
                int column = currentItem - tier * tierWidth;
                // The offset from the row centre is column − (rowCount − 1)/2, where only the last
                // tier may hold fewer items (the remainder). Rows of 3 and 2 give offsets -1, 0, 1
                // and -0.5, 0.5.
                float dirInTier = (((tier < nTiers - 1) ? tierWidth : ((nItems % tierWidth == 0) ? tierWidth : nItems % tierWidth)) - 1) * -0.5f + column;

                float dGrad = degreeSeparation - tierDegreeSqueeze * tier;
                float angle = centerAngle + dGrad * dirInTier;

                // The exponent is applied to the angle in degrees while keeping its sign. A value
                // of 1 leaves it unchanged, and 0.9 turns 30° into about 21.3°.
                angle = Mathf.Sign(angle) * Mathf.Pow(Mathf.Abs(angle), horizontalSqueezeAroundZero);

                // Rotating up by −angle about Z makes positive angles lean toward +x.
                var v = Quaternion.Euler(0, 0, -angle) * Vector3.up;
                var center = Quaternion.Euler(0, 0, -centerAngle) * Vector3.up;

                // The pivot lies pivotLength behind centerOffset along the fan's centre direction,
                // and items sit radius + pivotLength from it. The middle item therefore lands at
                // centerOffset + radius·center, e.g. (0,2,0) with the defaults.
                target.Position = centerOffset - pivotLength * center + tier * (Quaternion.Euler(0, 0, -centerAngle) * tierOffset) + (radius + pivotLength) * v;
                // Each item tilts elementRotation degrees for each step away from its row's
                // centre, on top of the fan's own rotation.
                target.Rotation = Quaternion.Euler(0, 0, -centerAngle - dirInTier * elementRotation);

                currentItem += 1;
            }
        }
    }
}
