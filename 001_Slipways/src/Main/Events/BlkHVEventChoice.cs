/*
 * Shows an event choice as a hover button whose cost group starts hidden on mount and fades to
 * fully visible over 0.1 seconds while hovered, then fades back out when hover ends.
 */
using DG.Tweening;
using Slipways.General.Animations;
using Slipways.General.UI.BlockLists.Blocks;
using UnityEngine;

namespace Slipways.Main.Events
{
    public class BlkHVEventChoice : BlkHVBaseButton
    {
        public CanvasGroup costGroup = null!;

        protected override void OnMount()
        {
            base.OnMount();
            if (costGroup != null)
                costGroup.alpha = 0;
        }


        protected override void WhenHoverChanges(bool hovered)
        {
            base.WhenHoverChanges(hovered);

            // The tween id is unique to this instance, so killing it stops only this button's
            // running cost fade before the new one starts.
            var id = "Cost" + GetHashCode();
            DOTween.Kill(id);

            costGroup?.DoAlpha(hovered ? 1 : 0, 0.1f)
                .SetId(id);
        }
    }
}
