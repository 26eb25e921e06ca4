/*
 * Shows the how-to-play window as a modal dialog on the messages canvas layer. OnMount spawns the
 * dialog from two blocks, a titled window and a video switcher bound to the model. It then hooks
 * block activations to React, attaches an accordion to the window block, and sets up gamepad
 * navigation. Previous and next actions step the model's videos, and any dismissal discards the
 * model.
 */
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Localizations;
using Slipways.General.UI.Accordions;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.General.Video;
using Slipways.Main.States.Interactions;
using UnityEngine;

namespace Slipways.Main.Tutorials.HowTo;

[NoPrefab]
public class VHowToPlay : View<UIMHowToPlay>, IUIAware, IInteractionLayerMember
{
    private HVDialogWindow _dialog = null!;
    private VWindowAccordion _accordionView = null!;

    /// <summary>
    /// The messages canvas layer hosts the window, and its interaction layer stays available at all
    /// times.
    /// </summary>
    public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Messages);
    public InteractionLayer InteractionLayer => InteractionLayer.AlwaysAvailable;

    protected override void OnMount()
    {
        // The dialog is 970 wide, centered with a 75 offset to the right, and dims the background
        // to 0.85. Dismissal goes through Dismiss, and the dialog's own gamepad handling is off
        // because SetupGamepad provides it.
        _dialog = HVDialogWindow.Spawn(this, GenerateBlocks(), 970, new()
        {
            anchor = Vector2.one * 0.5f,
            offset = Vector2.right * 75f,
            modal = new()
            {
                dismissalEvents = HVModalBlocker.EventTypes.DefaultDismissal,
                whenDismissed = Dismiss,
                dimming = 0.85f
            },
            handleGamepad = false
        });
        _dialog.BlockList.ListenToActivations(React, this);

        // The accordion needs the window block found by its "window" id, so GenerateBlocks must
        // keep that id.
        var window = _dialog.BlockList.FindBlock<BlkWindow>("window");

        _accordionView = VWindowAccordion.Spawn(ViewSystem, Target, window);

        SetupGamepad();
    }

    /// <summary>
    /// Actions other than the two video strings are ignored.
    /// </summary>
    private void React(object action)
    {
        switch (action)
        {
            case "video_previous":
                Target.Previous();
                break;
            case "video_next":
                Target.Next();
                break;
        }
    }

    private bool Dismiss(HVModalBlocker.EventTypes arg)
    {
        // Dismissal can follow a discard made elsewhere, for example by the gamepad close button,
        // so the model is discarded only once.
        if (!Target.WasDiscarded) Target.Discard();
        return true;
    }

    private IEnumerable<IUIBlock> GenerateBlocks()
    {
        yield return new BWindow((string)Localization.LS("how_to.title"), "variant", BWindow.Big, "padding", new Vector4(1f, 6f, 6f, 6f));

        yield return new BVideoSwitcher(new BlkHVVideoSwitcher.Settings
        {
            model = Target
        });
    }

    /// <summary>
    /// Every event is reported as not handled and blocks further handling.
    /// </summary>
    public UIResult Handle(UIEvent evt) => UIResult.NotHandledPreventFurther;

    private void SetupGamepad() => PadNavGroup.Setup(this, png =>
    {
        png.ScanItemsFrom(_dialog.BlockList, "main");
        png.ScanItemsFrom(_accordionView.mainContainer!, "main", false);

        // Button 1 closes the window, while buttons 4 and 5 reuse React so the gamepad and the
        // on-screen buttons step videos the same way.
        png.Button(1).Hint("close", HintPriority.Cancel).Do(() => Target.Discard());
        png.Button(4).Hint("previous", HintPriority.Previous).Do(() => React("video_previous"));
        png.Button(5).Hint("next", HintPriority.Next).Do(() => React("video_next"));
    });
}

/// <summary>
/// Adapts the video switcher settings to the block list. AddTo spawns the switcher, links it back
/// to the list and registers it under this block.
/// </summary>
public class BVideoSwitcher(BlkHVVideoSwitcher.Settings settings) : IUIBlock
{
    public void AddTo(HVBlockList list)
    {
        var switcher = BlkHVVideoSwitcher.Spawn(list.ViewSystem, settings);
        switcher.blockList = list;
        list.Add(this, switcher);
    }
}
