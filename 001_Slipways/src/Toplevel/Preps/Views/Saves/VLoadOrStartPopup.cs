/*
 * Popup view for UIMLoadOrStartPopup, hosted on the dialogs canvas layer and placed next to the
 * anchor view that the mode supplies. Its content is a block list generated from the model's
 * saves, rebuilt from scratch together with the gamepad navigation whenever the model changes.
 * Each save row can slide sideways to reveal a delete confirmation. Activations arrive as SaveInfo
 * objects or strings such as "scroll:2", "delete:2" and "start_new", which React decodes. A modal
 * blocker discards the model when dismissed, and discarding the view waits for its fade-out.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DG.Tweening;
using Meve.Async;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.Main.Persistence;
using Slipways.Main.States.Interactions;
using Slipways.Main.Technologies.Views;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Preps.Views.Saves;

[UsesPrefab("Preparation/VLoadOrStartPopup")]
public class VLoadOrStartPopup : View<UIMLoadOrStartPopup>, IInteractionLayerMember, IUIAware
{
    public CanvasGroup canvasGroup;
    public RectTransform mainTransform;
    public RectTransform container;

    private HVBlockList _blockList;
    private HVModalBlocker _modalBlocker;
    /// <summary>
    /// Navigation for the delete confirmation of the row that is currently slid open; it is
    /// discarded when that row closes or a delete runs.
    /// </summary>
    private PadNavGroup _nestedPadGroup;
    /// <summary>
    /// Navigation group for the whole popup, replaced on every block list refresh.
    /// </summary>
    private PadNavGroup _png;

    public override Transform DetermineHost()
    {
        return Services.Get<CanvasService>()
            .Layer(CanvasLayer.Dialogs);
    }

    public InteractionLayer InteractionLayer => InteractionLayer.Dialogs;

    protected override void OnMount()
    {
        RefreshBlockList();
        // Every AfterChanged event on the model rebuilds the entire block list.
        Target.ListenTo(Meve.Worlds.Models.Model.Events.AfterChanged, RefreshBlockList, this);
        var hostView = Target.Mode.FindAnchorView(World);
        // With PopDirection above zero the popup sits at the point (0.5, 0.85) within the host
        // view, with the container pivot on its bottom edge so it extends upward. Otherwise it
        // sits at (0.5, 0.15) with the pivot on top, extending downward.
        var down = Target.Mode.PopDirection > 0f;
        var pos = Services.Get<CanvasService>()
            .CanvasPosWithin(hostView, new Vector2(0.5f, down ? 0.85f : 0.15f));
        mainTransform.anchoredPosition = pos;
        container.pivot = down ? new Vector2(0.5f, 0f) : new Vector2(0.5f, 1f);
        AnimateIn();
        RefreshGamepad();
    }

    private IEnumerable<IUIBlock> GenerateBlocks()
    {
        // More than five saves wrap all rows in a 220-high scroller; the matching Block.End is
        // emitted after the loop under the same condition.
        var scrollerNeeded = Target.Saves.Count > 5;
        yield return new BWindow(null, "variant", BWindow.Small);
        yield return new BText(
            Localization.LS("menus.loadsave.continue", 
                "Continue saved game:"), 
            style: TextStyle.Comment);
        if (scrollerNeeded)
        {
            yield return new BScroller(220,
                "reference", "scroller");
        }
        var index = 0;
        foreach (var save in Target.Saves)
        {
            // Each row is a 360-wide scrollable strip. Its visible part holds the load button,
            // whose action is the SaveInfo itself, and a trash button. The hidden container next
            // to it holds the delete prompt with yes and no buttons. The index in every reference
            // and action string is the save's position in Target.Saves, which stays in step
            // because the blocks are regenerated after each change.
            yield return new BScrollableUI("width", 360,
                "reference", $"scroll_ui:{index}");
            var saveName = save.LDescription;
            saveName += " " + TextStyle.Comment.Apply(
                Localization.LS("menus.loadsave.game.year", null, save.Year));
            yield return new BGenericAnimButton
            {
                Prefab = "BlkHVAccordionMainButton",
                Action = save,
                Text = saveName,
                Size = new Vector2(325, 36)
            };
            yield return IconButton("icon_trash", $"scroll:{index}");
            // skipPadScans keeps the hidden confirmation out of the main gamepad scan; React scans
            // it separately when the row opens.
            yield return new BGenericContainer(
                "prefab", "BlkContainerHorizontal",
                "skipPadScans", true,
                "reference", $"scroll_ui:{index}:hidden");
            yield return new BTextBox(
                Localization.LS("menus.loadsave.confirm_delete",
                    "Delete this game?"),
                "style", TextStyle.Light,
                "width", 289,
                "align", TextAlignmentOptions.MidlineLeft,
                "padding", new Vector4(0, 0, 0, 11));
            yield return IconButton("icon_yes_color", $"delete:{index}");
            yield return IconButton("icon_no_color", $"unscroll:{index}");
            // The two Ends close first the hidden container and then the row's scrollable strip.
            yield return Block.End();
            yield return Block.End();
            index++;
        }
        if (scrollerNeeded)
        {
            yield return Block.End();
        }
        yield return Block.Space(-2);
        yield return new BTechLevelSeparator();
        yield return BButtonPanel.Make("padding", new Vector4(0, 0, 1, 0))
            .ButtonHeight(0.7f)
            .TextSize(0.8f)
            .Button("start_new", -20,
                Localization.LS("menus.loadsave.start_new",
                    "Start new game"));
        
    }

    private void RefreshBlockList()
    {
        // The old list is discarded and rebuilt whole, so block state such as an open delete row
        // does not survive a refresh.
        _blockList?.Discard();
        _blockList = HVBlockList.Spawn(this, container, GenerateBlocks());
        _blockList.ListenToActivations(React, this);
        // The modal blocker is created only once and kept across refreshes; it is spawned in the
        // parent, placed under this popup, and dims at 0.8.
        if (_modalBlocker == null)
        {
            _modalBlocker = HVModalBlocker.Spawn(ViewSystem, transform.parent as RectTransform,
                new HVModalBlocker.Settings
                {
                    owner = this,
                    dimming = 0.8f,
                    blockHover = true,
                    whenDismissed = Dismiss,
                    moveUnder = transform as RectTransform
                });
        }
        // Scrolls to the bottom after each rebuild so the newest save, sorted last, is in view.
        StartCoroutine(CoScrollToBottom());
        RefreshGamepad();
    }

    private IEnumerator CoScrollToBottom()
    {
        var v = _blockList.transform as RectTransform;
        // The forced rebuild plus the end-of-frame wait give the scroller its final content size
        // before scrolling. With five or fewer saves there is no scroller, the lookup returns
        // null, and nothing scrolls.
        LayoutRebuilder.ForceRebuildLayoutImmediate(v);
        yield return new WaitForEndOfFrame();
        _blockList.FindBlock<BlkScroller>(
                "scroller",
                allowMissing: true)
            ?.ScrollToBottom();
    }

    private IUIBlock IconButton(string icon, object action)
    {
        return new BGenericButton()
        {
            Icon = icon,
            Action = action,
            Prefab = "BlkHVIconButton",
            Size = new Vector2(36, 36),
            MaxIconSize = new Vector2(28, 30)
        };
    }

    protected override Pollable OnDiscard()
    {
        // The returned pollable follows the 0.15 s fade, which ends before the 0.2 s move tween.
        return AnimateOut().WaitFor();
    }

    public UIResult Handle(UIEvent evt)
    {
        // Reports every event as handled, whatever its type.
        return UIResult.Handled;
    }

    private void React(object action)
    {
        if (action is SaveInfo info)
        {
            Target.LoadGame(info);
            return;
        }
        if (action is string str)
        {
            if (str == "start_new")
            {
                Target.StartNewGame();
                return;
            }
            if (str.StartsWith("scroll:"))
            {
                // For example, scroll:3 becomes scroll_ui:3. Every other row is slid back left
                // first, so at most one confirmation is open at a time.
                var scrollableId = str.Replace("scroll:", "scroll_ui:");
                for (var i = 0; i < Target.Saves.Count; i++)
                {
                    var other = $"scroll_ui:{i}";
                    if (other != scrollableId)
                    {
                        _blockList.FindBlock<BlkScrollableUI>(other).ScrollLeft();                        
                    }
                }
                _blockList.FindBlock<BlkScrollableUI>(scrollableId).ScrollRight();
                _nestedPadGroup?.Discard();
                // The nested group scans only the revealed container and defaults to its last
                // item; the no button is generated last there. Pad button 1 sends the same
                // unscroll action as that button.
                _nestedPadGroup = PadNavGroup.Setup(this, png =>
                {
                    var container2 = _blockList.FindBlock<BlkGenericContainer>(scrollableId + ":hidden");
                    png.ScanItemsFrom(container2.target, "main");
                    png.SetDefault(png.Children.LastOrDefault());
                    png.Button(1)
                        .Hint("back", HintPriority.Cancel)
                        .Do(() => React(scrollableId.Replace("scroll_ui:", "unscroll:")));
                });
                return;
            }
            if (str.StartsWith("unscroll:"))
            {
                _blockList.FindBlock<BlkScrollableUI>(str.Replace("unscroll:", "scroll_ui:")).ScrollLeft();
                _nestedPadGroup?.Discard();
                return;
            }
            if (str.StartsWith("delete:"))
            {
                // The index is parsed with the invariant culture to match the plain integer
                // written into the action string. The nested group is dropped before DeleteGame
                // can trigger a rebuild.
                var index = int.Parse(
                    str.Replace("delete:", ""),
                    NumberStyles.Any,
                    CultureInfo.InvariantCulture);
                _nestedPadGroup?.Discard();
                Target.DeleteGame(Target.Saves[index]);
            }
        }
    }

    private bool Dismiss(HVModalBlocker.EventTypes arg)
    {
        // Dismissing the blocker closes the popup by discarding the model.
        Target.Discard();
        return true;
    }

    private void RefreshGamepad()
    {
        _png?.Discard();
        _png = PadNavGroup.Setup(this, png =>
        {
            png.ScanItemsFrom(_blockList, "main", true);
            // The scroller lookup yields null when there are five or fewer saves; pad button 1
            // closes the popup.
            png.MoveInsideScroller(
                _blockList.FindBlock<BlkScroller>("scroller",
                    allowMissing: true),
                "main");
            png.Button(1)
                .Hint("back", HintPriority.Cancel)
                .Do(Target.Discard);
        });
    }


    private void AnimateIn()
    {
        var sign = Target.Mode.PopDirection;
        // Killing tweens with this id first stops an unfinished animation from fighting the new
        // one. The container slides to zero over 0.2 s from an offset of Vector2.down * 30 *
        // PopDirection, e.g. (0, -30) for a direction of 1, while the group fades in.
        DOTween.Kill(this);
        container
            .DoAnchoredMove(
                Vector2.zero, 
                0.2f,
                Vector2.down * 30 * sign)
            .SetId(this);
        canvasGroup.DoAlpha(1f, 0.2f);
    }

    private Tween AnimateOut()
    {
        // Slides 30 units back toward the side AnimateIn came from, measured from the container's
        // current position.
        var sign = Target.Mode.PopDirection;
        DOTween.Kill(this);
        container
            .DoAnchoredMove(
                container.anchoredPosition + Vector2.down * 30 * sign, 
                0.2f)
            .SetId(this);
        return canvasGroup.DoAlpha(0f, 0.15f);
    }

}
