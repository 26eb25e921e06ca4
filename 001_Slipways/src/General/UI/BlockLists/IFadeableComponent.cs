/*
 * Declares fade-out and fade-in as DOTween tweens, with fade-in optionally forced.
 */
using DG.Tweening;

namespace Slipways.General.UI.BlockLists
{
    public interface IFadeableComponent
    {
        Tween FadeOut();
        Tween FadeIn(bool forced = false);
    }
}
