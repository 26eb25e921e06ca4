/*
 * Holds the container RectTransform that BSelectorSubpane drills into.
 */
using UnityEngine;

namespace Slipways.Main.Technologies.Views
{
    public class BlkSelectorSubpane : MonoBehaviour
    {
        public RectTransform container;
    }
}
