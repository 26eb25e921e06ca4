/*
 * Shows a beta-build notice on the Messages canvas layer once mounted, giving the build date from
 * VersionString and telling players that F8 makes a bug report.
 */
using Slipways.General.Builds;
using Slipways.General.Canvases;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using TMPro;
using UnityEngine;

namespace Slipways.General.Betatesting
{
    [UsesPrefab("UI/HVAlphaOverlay")]
    public class HVAlphaOverlay : HeadlessView
    {
        public TMP_Text text;
        
        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Messages);
        }

        protected override void OnMount()
        {
            text.text = $"Beta version ({VersionString.Date}). Do not distribute. [F8] to make a bug report.";
        }
    }
}
