/*
 * Lays children out in one row or column like Unity's horizontal and vertical layout groups,
 * adding extra space before and after each child as read through CustomSpacing. Subclasses call
 * CalcAlongAxis in the calculation pass to publish min, preferred and flexible totals. They then
 * call SetChildrenAlongAxis in the set pass, which sizes and places children from those totals, so
 * each axis must be calculated before it is set. Axis 0 is width and 1 is height; isVertical picks
 * which axis children stack along.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.LayoutExtensions;

/// <summary>
/// Reimplementation of the <see cref="HorizontalOrVerticalLayoutGroup"/> layout logic that also honours
/// the <see cref="CustomSpacing"/> set on each child.
/// </summary>
[ExecuteAlways]
public abstract class ExtendedHOrVLayoutGroup : LayoutGroup
{
    /// <summary>
    /// Gap between consecutive children on the stacking axis, added on top of each child's custom
    /// spacing.
    /// </summary>
    [SerializeField]
    protected float m_Spacing;

    [SerializeField]
    protected bool m_ChildForceExpandWidth;

    [SerializeField]
    protected bool m_ChildForceExpandHeight;

    [SerializeField]
    protected bool m_ChildScaleWidth = false;

    [SerializeField]
    protected bool m_ChildScaleHeight = false;

    [SerializeField]
    protected bool m_ChildControlWidth = true;

    [SerializeField]
    protected bool m_ChildControlHeight = true;

    /// <summary>
    /// SetProperty only marks the layout dirty when the value actually changes; the same holds for
    /// every setter below.
    /// </summary>
    public float spacing
    {
        get => m_Spacing;
        set => SetProperty(ref m_Spacing, value);
    }

    public bool childForceExpandWidth
    {
        get => m_ChildForceExpandWidth;
        set => SetProperty(ref m_ChildForceExpandWidth, value);
    }

    public bool childForceExpandHeight
    {
        get => m_ChildForceExpandHeight;
        set => SetProperty(ref m_ChildForceExpandHeight, value);
    }

    public bool childControlWidth {
        get => m_ChildControlWidth; 
        set => SetProperty(ref m_ChildControlWidth, value);
    }
    public bool childControlHeight {
        get => m_ChildControlHeight;
        set => SetProperty(ref m_ChildControlHeight, value);
    }

    public bool childScaleWidth {
        get => m_ChildScaleWidth; 
        set => SetProperty(ref m_ChildScaleWidth, value);
    }
    public bool childScaleHeight {
        get => m_ChildScaleHeight; 
        set => SetProperty(ref m_ChildScaleHeight, value);
    }

    protected void CalcAlongAxis(int axis, bool isVertical)
    {
        float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
        bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
        bool scaleSize = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
        // Holds the force-expand flag, passed to GetChildSizes as childForceExpand.
        bool useScale = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
        float totalMin = combinedPadding;
        float totalPreferred = combinedPadding;
        float totalFlexible = 0.0f;
        // C# binds == tighter than ^. The result is true on the cross axis: axis 0 of a vertical
        // group or axis 1 of a horizontal one.
        bool alongOtherAxis = isVertical ^ axis == 1;
        for (int index = 0; index < rectChildren.Count; ++index)
        {
            RectTransform rectChild = rectChildren[index];
            GetChildSizes(rectChild, axis, controlSize, useScale, out float min, out float preferred, out float flexible);
            // Custom Spacing
            CustomSpacing.GetCustomSpacingFor(rectChild, out float spacingBefore, out float spacingAfter);
            
            // Scaling is applied before summing, so a child with preferred 100 at scale 0.5
            // contributes 50.
            if (scaleSize)
            {
                float scaleFactor = rectChild.localScale[axis];
                min *= scaleFactor;
                preferred *= scaleFactor;
                flexible *= scaleFactor;
            }

            if (alongOtherAxis)
            {
                // On the cross axis the group needs only its largest child plus padding, not a
                // sum.
                totalMin = Mathf.Max(min + combinedPadding, totalMin);
                totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                totalFlexible = Mathf.Max(flexible, totalFlexible);
            }
            else
            {
                // Example: padding 10, children preferred 40 and 60, spacing 5, second child
                // spacingBefore 3 gives 10+45+68 = 123, and 118 after the trailing spacing is
                // removed.
                totalMin += min + spacing + spacingAfter + spacingBefore;
                totalPreferred += preferred + spacing + spacingAfter + spacingBefore;
                totalFlexible += flexible;
            }
        }

        // Removes the spacing added after the last child; that child's own spacingAfter stays in
        // the total.
        if (!alongOtherAxis && rectChildren.Count > 0)
        {
            totalMin -= spacing;
            totalPreferred -= spacing;
        }
        
        // Keeps preferred from ever falling below min, which SetChildrenAlongAxis relies on for
        // its min-to-preferred interpolation.
        totalPreferred = Mathf.Max(totalMin, totalPreferred);
        SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
    }

    protected void SetChildrenAlongAxis(int axis, bool isVertical)
    {
        Rect rect = this.rectTransform.rect;
        float size = rect.size[axis];
        bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
        bool scaleSize = axis == 0 ? m_ChildScaleWidth : m_ChildScaleHeight;
        bool useScale = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
        float alignmentOnAxis = this.GetAlignmentOnAxis(axis);
        if (isVertical ^ axis == 1)
        {
            float innerSize = size - (axis == 0 ? this.padding.horizontal : this.padding.vertical);
            for (int index = 0; index < rectChildren.Count; ++index)
            {
                RectTransform child = rectChildren[index];
                GetChildSizes(child, axis, controlSize, useScale, out float min, out float preferred, out float flexible);
                float scaleFactor = !scaleSize ? 1f : child.localScale[axis];
                // Example: innerSize 80, min 20, preferred 50 gives 50 when flexible is 0. It
                // gives 80 when flexible is above 0, since the upper bound becomes the full size.
                float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0f ? size : preferred);
                float startOffset = this.GetStartOffset(axis, requiredSpace * scaleFactor);
                if (controlSize)
                {
                    this.SetChildAlongAxisWithScale(child, axis, startOffset, requiredSpace, scaleFactor);
                }
                else
                {
                    // When size is not controlled, the child keeps its own size and is aligned
                    // inside the cell instead.
                    float offsetInCell = (requiredSpace - child.sizeDelta[axis]) * alignmentOnAxis;
                    this.SetChildAlongAxisWithScale(child, axis, startOffset + offsetInCell, scaleFactor);
                }
            }
        }
        else
        {
            float offset = axis == 0 ? this.padding.left : this.padding.top;
            float itemFlexibleMultiplier = 0.0f;
            // Surplus is measured against totals that already include padding, spacing and custom
            // spacing from CalcAlongAxis.
            float surplusSpace = size - this.GetTotalPreferredSize(axis);
            if (surplusSpace > 0f)
            {
                if (this.GetTotalFlexibleSize(axis) == 0f)
                {
                    // With no flexible children, the whole preferred block is aligned by
                    // childAlignment instead of starting at the padding.
                    offset = this.GetStartOffset(axis, this.GetTotalPreferredSize(axis) - (axis == 0 ? this.padding.horizontal : this.padding.vertical));
                }
                else if (this.GetTotalFlexibleSize(axis) > 0f)
                {
                    // Example: 60 surplus over a flexible total of 3 gives each flexible unit 20.
                    itemFlexibleMultiplier = surplusSpace / this.GetTotalFlexibleSize(axis);
                }
            }
            float minMaxLerp = 0.0f;
            // The guard avoids dividing by zero when min and preferred totals match. The lerp is 0
            // at the min total and 1 at or above the preferred total.
            if (this.GetTotalMinSize(axis) != this.GetTotalPreferredSize(axis))
            {
                minMaxLerp = Mathf.Clamp01((size - this.GetTotalMinSize(axis)) / (this.GetTotalPreferredSize(axis) - this.GetTotalMinSize(axis)));
            }

            for (int index = 0; index < rectChildren.Count; ++index)
            {
                RectTransform child = rectChildren[index];
                
                // Custom Spacing
                CustomSpacing.GetCustomSpacingFor(child, out float spacingBefore, out float spacingAfter);
                // spacingBefore moves the child itself; the next child's spacingBefore is added on
                // its own iteration.
                offset += spacingBefore;
                
                
                this.GetChildSizes(child, axis, controlSize, useScale, out float min, out float preferred, out float flexible);
                float scaleFactor = !scaleSize ? 1f : child.localScale[axis];
                float childSize = Mathf.Lerp(min, preferred, minMaxLerp);
                childSize += flexible * itemFlexibleMultiplier;
                if (controlSize)
                {
                    SetChildAlongAxisWithScale(child, axis, offset, childSize, scaleFactor);
                }
                else
                {
                    float offsetInCell = (childSize - child.sizeDelta[axis]) * alignmentOnAxis;
                    SetChildAlongAxisWithScale(child, axis, offset + offsetInCell, scaleFactor);
                }
                // Advances by the child's scaled size plus shared spacing and this child's
                // spacingAfter.
                offset += childSize * scaleFactor + spacing + spacingAfter;
            }
        }
    }

    /// <summary>
    /// Without size control, the child's sizeDelta serves as a fixed min and preferred size.
    /// Force-expand raises flexible to at least 1, so those children take part in sharing surplus.
    /// </summary>
    private void GetChildSizes(RectTransform child, int axis, bool controlSize, bool childForceExpand, out float min, out float preferred, out float flexible)
    {
        if (!controlSize)
        {
            min = child.sizeDelta[axis];
            preferred = min;
            flexible = 0.0f;
        }
        else
        {
            min = LayoutUtility.GetMinSize(child, axis);
            preferred = LayoutUtility.GetPreferredSize(child, axis);
            flexible = LayoutUtility.GetFlexibleSize(child, axis);
        }
        if (!childForceExpand)
            return;
        flexible = Mathf.Max(flexible, 1f);
    }
}
