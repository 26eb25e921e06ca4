/*
 * MonoBehaviour holding one RectTransform reference named the highlighted area.
 */
namespace Slipways.General.Gamepads.Emulation
{
    using UnityEngine;

    public class PadHighlightArea : MonoBehaviour
    {
        public RectTransform highlightedArea;
    }
}
