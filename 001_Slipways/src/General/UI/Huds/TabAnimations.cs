/*
 * Pops a tab window in with three tweens that share tweenId: a 0.3 s fade-in, a 0.4 s slide from
 * one rect height below up to anchored zero, and a 0.35 s scale-in.
 */
using DG.Tweening;
using Slipways.General.Animations;
using UnityEngine;

namespace Slipways.General.UI.Huds;

public static class TabAnimations
{
    public static Tween PopUpWindowIn(RectTransform rt, CanvasGroup group, object? tweenId = null) {
        var offset = rt.rect.height;
        group
            .DoAlpha(1f, 0.3f, 0f)
            .SetId(tweenId);
        
        rt
            .DoAnchoredMove(
                Vector2.zero,
                0.4f,
                Vector2.down * offset   // Initial offset to start at.
            )                                       
            .SetEase(Tweening.OutOvershoot(0.05f))
            .SetId(tweenId);
        
        // Only the scale tween is returned, so a caller waiting on it may finish while the 0.4 s
        // slide is still settling.
        return rt                   
            .DoScaleIn(               
                0.35f,
                0f
            )
            .SetEase(Tweening.OutOvershoot(0.02f))
            .SetId(tweenId);
    }
}
