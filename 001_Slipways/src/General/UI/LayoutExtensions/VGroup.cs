using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.LayoutExtensions;

/// <summary>
/// A spiritual replacement for <see cref="VerticalLayoutGroup"/>, that also supports
/// specifying your own <see cref="CustomSpacing"/> per each child element.
/// </summary>
public class VGroup : ExtendedHOrVLayoutGroup
{
    /// <inheritdoc />
    public override void CalculateLayoutInputHorizontal()
    {
        // The base call fills rectChildren before any size is measured. Keep it first.
        base.CalculateLayoutInputHorizontal();
        // Axis 0 is the cross axis here, so width is the widest child plus padding.
        CalcAlongAxis(0, true);
    }

    /// <inheritdoc />
    public override void CalculateLayoutInputVertical() => CalcAlongAxis(1, true);

    /// <inheritdoc />
    public override void SetLayoutHorizontal() => SetChildrenAlongAxis(0, true);

    /// <inheritdoc />
    public override void SetLayoutVertical() => SetChildrenAlongAxis(1, true);
}
