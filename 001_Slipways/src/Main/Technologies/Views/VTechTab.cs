/*
 * Spawns the selector and the preview for the same tab model, binds them together, and closes the
 * tab when an undo starts.
 */
using Meve.Worlds.Attributes;
using Slipways.General.UI;
using Slipways.General.UI.Huds;
using Slipways.Main.Commands;
using UnityEngine;

namespace Slipways.Main.Technologies.Views;

[UsesPrefab("Tabs/VTechTab")]
public class VTechTab : VHUDTab<UIMTechnologyTab>
{
  public RectTransform mainContainer;
  public RectTransform selectorContainer;
  public RectTransform windowContainer;

  private VTechSelector _selector;
  private VTechPreview _preview;
  
  protected override void OnMount()
  {
    base.OnMount();
    _selector = ViewSystem.SpawnView<VTechSelector>(Target, container: selectorContainer);
    _preview = ViewSystem.SpawnView<VTechPreview>(Target, container: windowContainer);
    _selector.Bind(_preview);
    World.Only<CommandIssuer>().ListenTo(CommandIssuer.Events.UndoStarted, () => Target.Discard(), this);
  }

  private void Update()
  {
    // Each frame, shifts the main container left by half the preview's visible width, for example
    // -147.5 for 295, so the pair stays centred.
    var offset = -_preview.EffectiveWidth * 0.5f;
    mainContainer.anchoredPosition = new Vector2(offset, mainContainer.anchoredPosition.y);
  }
}
