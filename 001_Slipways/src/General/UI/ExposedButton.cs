/*
 * Button subclass that makes the protected highlighted-state check public.
 */
namespace Slipways.General.UI;

public class ExposedButton: UnityEngine.UI.Button
{
    public bool IsHovered()
    {
        return IsHighlighted();
    }
}
