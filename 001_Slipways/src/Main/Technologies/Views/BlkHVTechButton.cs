using Slipways.General.UI.BlockLists.Blocks;
using UnityEngine;

namespace Slipways.Main.Technologies.Views
{
  public class BlkHVTechButton : BlkHVBaseButton
  {
    // Main texts
    public const string Padlock = "Padlock";
    public const string Upgrade = "Upgrade";
    public const string MainText = "MainText";

    // Detail texts
    public const string Cost = "Cost";

    // Selection overrides
    public const string Greening = "Greening";    // Selector colors
    public const string Darkening = "Darkening";
    public const string Checkmark = "Checkmark";

    // Positions the upgrade marker depending on which other markers are shown.
    protected override void WhenElementSetChanges()
    {
      if (_elements.ContainsKey(Upgrade) && IsShown(Upgrade))
      {
        // The marker sits at 0 beside the padlock, shifts 6 further left when a checkmark shows,
        // and otherwise sits at -9.
        float x;

        // Complex checkmark positions.
        if (IsShown(Padlock))
             x = 0;
        else if (IsShown(Checkmark))
             x = -9 - 6;  // 6 is checkbox offset
        else x = -9;

        _elements[Upgrade].anchoredPosition = new Vector2(x, 0);
        _elements[Upgrade].offsetMax = new Vector2(0, -3);
      }
    }
  }
}
