/*
 * Checklist row component. Setup stores the lookup reference and the templated text. The checked
 * state lives only in the active flag of the check image, which IsChecked reads back, so the two
 * cannot disagree.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkChecklistItem : MonoBehaviour, IFindableComponent
    {
        public TMP_Text textBox;
        public Image checkImage;

        private string _reference;

        public object ReferenceId => _reference;

        public void Setup(string reference, string text)
        {
            _reference = reference;
            textBox.text = G.Templating.ProcessString(text, null);
        }

        public void SetChecked(bool isChecked)
        {
            checkImage.gameObject.SetActive(isChecked);
        }

        public bool IsChecked => checkImage.gameObject.activeSelf;
    }
}
