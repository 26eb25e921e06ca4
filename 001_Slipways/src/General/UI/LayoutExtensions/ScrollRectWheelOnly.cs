namespace Slipways.General.UI.LayoutExtensions;

using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A <see cref="ScrollRect"/> that can only be scrolled with the wheel/track pad,
/// not click and drag.
/// </summary>
public class ScrollRectWheelOnly : ScrollRect
{
    /// <summary>
    /// Using the drag events stops ScrollRect's drag handling and any parent drag handler; the
    /// scroll wheel still works.
    /// </summary>
    public override void OnBeginDrag(PointerEventData eventData) => eventData.Use();
    public override void OnEndDrag(PointerEventData eventData) => eventData.Use();
    public override void OnDrag(PointerEventData eventData) => eventData.Use();
}
