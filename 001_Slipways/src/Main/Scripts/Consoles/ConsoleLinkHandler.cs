/*
 * Makes links in console text clickable: a click finds the TextMeshPro link under the mouse and
 * triggers the console's SentCommand event with that link's ID as the command text.
 */
using Slipways.General.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Slipways.Main.Scripts.Consoles
{
    public class ConsoleLinkHandler : MonoBehaviour, IPointerClickHandler
    {
        public HVScriptConsole console;

        public TMP_Text text;

        public void OnPointerClick(PointerEventData eventData)
        {
            int intersectingLink = TMP_TextUtilities.FindIntersectingLink(text, Input.mousePosition, Camera.current);
            // -1 means no link lies under the pointer.
            if (intersectingLink != -1)
            {
                var linkInfo = text.textInfo.linkInfo[intersectingLink];
                string content = linkInfo.GetLinkID();
                console.Trigger(HVScriptConsole.Events.SentCommand, content);
            }
        }
    }
}
