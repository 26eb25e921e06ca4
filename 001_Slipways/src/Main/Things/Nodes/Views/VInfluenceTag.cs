using Slipways.General.Canvases;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Views;
using TMPro;
using UnityEngine;
using static Slipways.General.G;

namespace Slipways.Main.Things.Nodes.Views
{
    /// <summary>
    /// Text label attached to a VNodeInfluences; it lives only as long as that owner.
    /// </summary>
    public class VInfluenceTag : HeadlessView
    {
        public TMP_Text textContent;

        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Labels);
        }

        public void Show(VNodeInfluences owner, string text)
        {
            textContent.text = text.ProcessString();
            
            // Tied to the owner's discard so tags never outlive the influence lines they annotate.
            owner.ListenTo(View.Events.AfterViewDiscarded, () =>
            {
                Discard();
            }, this);
        }
    }
}
