/*
 * Attaches the tab HUD view to the HUD layer of the canvas service, so the tab buttons render on
 * that layer.
 */
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.UserConfiguration;
using Slipways.Main.Commands;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.States;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Empires.Views
{
  public class VTabHUD : View<UIMTabHUD>
  {
    public override Transform DetermineHost()
    {
      return Services.Get<CanvasService>().Layer(CanvasLayer.HUD);
    }
  }
}
