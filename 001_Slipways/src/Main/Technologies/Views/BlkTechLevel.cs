/*
 * References that BTechLevel fills: the title text, the row holder, and the row template it
 * clones.
 */
using TMPro;
using UnityEngine;

namespace Slipways.Main.Technologies.Views
{
    public class BlkTechLevel : MonoBehaviour
    {
        public TMP_Text barText;
        public RectTransform holder;
        public GameObject rowTemplate;
    }
}
