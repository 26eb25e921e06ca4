/*
 * Shows the mission end banner. The text is set on mount behind a leading TextMeshPro alpha tag
 * that makes it fully transparent, and the group fades in over 0.3 s. Then, 0.2 s later, a typing
 * coroutine starts on the text unless the view is gone.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.Timing;
using Slipways.Main.Empires.Races.NewViews;
using TMPro;
using UnityEngine;

namespace Slipways.Main.Endgame;

[UsesPrefab("End/VMissionEndBanner")]
public class VMissionEndBanner : View<GameEnd>
{
    public TMP_Text text;
    public CanvasGroup canvasGroup;

    public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);

    protected override void OnMount()
    {
        text.text = "<alpha=#00>" + (string)Target.Result.BannerContents;
        AnimateIn();
    }

    private void AnimateIn()
    {
        canvasGroup.alpha = 0f;
        canvasGroup.DoAlpha(1f, 0.3f);
        Delayed.After(.2f, () =>
        {
            if (WasDestroyed || WasDiscarded)
            {
                return;
            }

            StartCoroutine(TextAnimation.TypeTextIn(text, 100f, 30, 0.08f));
        });
    }
}
