/*
 * Each frame, centres its children in one horizontal row around the parent's origin, using each
 * child's LayoutElement preferred width and a fixed spacing. Only the x of each child's anchored
 * position changes, and every child needs a LayoutElement.
 */
#nullable enable
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.LayoutExtensions;

public class LerpHGroup : MonoBehaviour
{
    public float spacing = 30f;

    private void Update() {
        float total = 0f;
        var first = true;
        foreach (Transform child in transform) {
            var le = child.GetComponent<LayoutElement>();
            if (first) first = false;
            else total += spacing;
            total += le.preferredWidth;
        }

        // Example: widths 100 and 50 with spacing 30 give a total of 180 and a start of -90. With
        // pivot 0.5 the first child sits at -40, and the second at 40+25 = 65.
        float start = -total * 0.5f;
        
        foreach (Transform child in transform) {
            var le = child.GetComponent<LayoutElement>();
            var rt = (RectTransform) child;

            float width = le.preferredWidth;
            // start moves forward by each child's width plus spacing, so children form one row.
            float middle = start + (rt.pivot.x * width);
					
            rt.anchoredPosition = new Vector2(
                middle, 
                rt.anchoredPosition.y
            );
            start += width + spacing;
        }
    }
}
