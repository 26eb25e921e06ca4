using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.LayoutExtensions;

/// <summary>
/// A spiritual replacement for <see cref="HorizontalLayoutGroup"/>, that also supports
/// specifying your own <see cref="CustomSpacing"/> per each child element.
/// </summary>
public class HGroup : ExtendedHOrVLayoutGroup
{
    /// <inheritdoc />
    public override void CalculateLayoutInputHorizontal()
    {
        // The base call gathers rectChildren, which CalcAlongAxis reads. It must run first.
        base.CalculateLayoutInputHorizontal();
        // Axis 0 is the stacking axis in a horizontal group.
        this.CalcAlongAxis(0, false);
    }

    /// <inheritdoc />
    public override void CalculateLayoutInputVertical() => this.CalcAlongAxis(1, false);

    /// <inheritdoc />
    public override void SetLayoutHorizontal() => this.SetChildrenAlongAxis(0, false);

    /// <inheritdoc />
    public override void SetLayoutVertical() => this.SetChildrenAlongAxis(1, false);
}
