/*
 * Runs the on-screen tutorial panel for a UIMTutorialBox model. On mount it builds a fixed outer
 * block list, then on every model change it re-poses the character, swaps the header, explanation
 * and buttons, and clears any error. The explanation text lives in a second block list inside the
 * "explanation" container and is replaced with a fade on each update, while a coroutine measures
 * that inner list every frame and animates the container to fit. Error, checklist and
 * "step_complete" events drive shake, glitch, blink and pose effects. The advance and reset
 * buttons and the gamepad tertiary button all go through React.
 */
using System.Collections.Generic;
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Commands.Views;
using Slipways.Main.States.Interactions;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Tutorials.Views;

[UsesPrefab("Tutorials/VTutorialBox")]
public class VTutorialBox : View<UIMTutorialBox>, IUIAware, IHoverableView, IInteractionLayerMember
{
    public RectTransform shakeBox;

    public RectTransform contentBox;

    public RectTransform droidHost;

    public Image bgImage;

    public Color blinkColor;

    /// <summary>
    /// Last explanation height seen by CoAnimateExplanationSize; starting at 0 means the first
    /// nonzero measurement starts a resize.
    /// </summary>
    private Latch<float> _lastExplanationHeight = new Latch<float>(0f);

    private HVBlockList _blockList;

    private HVBlockList _explanationList;

    /// <summary>
    /// Created on the first UpdateContents from the contents' Character ("droid" or anything else
    /// for the alien) and never replaced, so a later Character change keeps the first portrait.
    /// </summary>
    private ITutorialCharacterView _characterView;
    private Material                _blinkMaterial;

    public InteractionLayer InteractionLayer => InteractionLayer.Tutorials;

    public override Transform DetermineHost()
        => Services.Get<CanvasService>().Layer(CanvasLayer.Messages);

    protected override void OnMount()
    {
        // Copying the material keeps Blink's _Bias writes on this box instead of on a material
        // other images may share; CreateContents points the explanation background at the same
        // copy, so both flash together.
        _blinkMaterial    = new Material(bgImage.material);
        bgImage.material = _blinkMaterial;
        // Blocks must exist before listeners and the coroutine start, because UpdateContents,
        // ShowError and CoAnimateExplanationSize all look blocks up in _blockList.
        CreateContents();

        Target.ListenTo(Model.Events.AfterChanged, UpdateContents, this);
        Target.ListenTo<string>(UIMTutorialBox.Events.ErrorAppeared,
                                ShowError,
                                this);

        Target.ListenTo<(string pieceId, bool done)>(UIMTutorialBox.Events.ChecklistChange,
                                                    UpdateChecklistItem,
                                                    this);

        AnimationEvents.Animate(this, "step_complete", Blink);

        StartCoroutine(CoAnimateExplanationSize());

        SetupGamepad();
    }

    private System.Collections.IEnumerator CoAnimateExplanationSize()
    {
        BlkGenericContainer expl =
            _blockList.FindBlock<BlkGenericContainer>("explanation");

        // Starts collapsed; the loop grows it once the inner list reports a height.
        expl.layoutElement.preferredHeight = 0f;

        while (!Target.WasDiscarded)
        {
            // Until SwapExplanationBlocks' delayed callback first spawns _explanationList, this
            // measures 0 and the container stays collapsed.
            float newHeight = _explanationList?.transform is RectTransform rt
                                  ? LayoutUtility.GetPreferredHeight(rt)
                                  : 0f;

            // A tween starts only when the measured height changes, with 50 added: a 120 px inner
            // list animates the container to 170.
            if (_lastExplanationHeight.WasNot(newHeight))
                expl.AnimateHeight(newHeight + 50f, 25, 25, 0.2f)
                    .SetEase(Ease.OutCirc);

            yield return null;
        }
    }

    private void CreateContents()
    {
        _blockList = HVBlockList.Spawn(this, contentBox, GenerateBlocks());

        BlkGenericContainer expl =
            _blockList.FindBlock<BlkGenericContainer>("explanation");
        expl.background.material = _blinkMaterial;

        _blockList.ListenToActivations(React, this);

        // Collapses the error container immediately, without HideError's fade, so the box opens
        // with no error shown.
        RemoveError();
    }

    private void UpdateContents()
    {
        UIMTutorialBox.TutorialBoxContents contents = Target.Contents;

        if (_characterView == null)
        {
            if (Target.Contents?.Character == "droid")
                _characterView =
                    ViewSystem.SpawnView<VTutorialDroid>(Target, false, true, droidHost);
            else
                _characterView =
                    ViewSystem.SpawnView<VTutorialAlien>(Target, false, true, droidHost);
        }

        BlkText headerText = _blockList.FindBlock<BlkText>("headerText");
        BlkHVBaseButton advanceButton =
            _blockList.FindBlock<BlkHVBaseButton>("advance");
        BlkHVBaseButton resetButton = _blockList.FindBlock<BlkHVBaseButton>("reset");
        BlkButtonPanel buttonPanel =
            _blockList.FindBlock<BlkButtonPanel>("panel");

        // Kills any running kick and completes it first (the true flag), so rapid updates don't
        // stack offsets on shakeBox.
        DOTween.Kill("tutorialKick", true);

        shakeBox.DoAnchoredKick(Vector2.down * 20f, 0.3f)
                .SetDelay(0.1f)
                .SetEase(Tweening.OutOvershoot(0.1f))
                .SetId("tutorialKick");

        _characterView.Pose(contents.Pose);

        if (contents.Header != null)
        {
            string newHeader = TextStyle.TutorialHeader.Apply(contents.Header);
            // Compared in styled form, so an unchanged header is not faded out and back in.
            if (newHeader != headerText.contents.text)
                DOTween.Sequence()
                       .Append(headerText.FadeOut())
                       .AppendCallback(() => headerText.ChangeText(newHeader))
                       .Append(headerText.FadeIn(false));
        }

        SwapExplanationBlocks();

        bool hasButton = contents.Button != null || contents.ResetButton != null;

        // A preferredHeight of 0 marks the panel as collapsed: it grows to 50 when a button
        // appears and collapses once neither button is set.
        if (buttonPanel.layoutElement.preferredHeight == 0f && hasButton)
            buttonPanel.AnimateHeight(50f, 5, 5, 0.2f)
                       .SetEase(Ease.OutCirc)
                       .SetDelay(0.1f);
        else if (buttonPanel.layoutElement.preferredHeight != 0f && !hasButton)
        {
            // Sets the full 50 height first so the collapse animates from the open size.
            buttonPanel.layoutElement.preferredHeight = 50f;
            buttonPanel.AnimateOut(0.2f)
                       .SetEase(Ease.OutCirc)
                       .SetDelay(0.1f);
        }

        if (contents.Button != null)
            advanceButton.SetText("MainText", contents.Button ?? "");

        if (contents.ResetButton != null)
            resetButton.SetText("MainText", contents.ResetButton ?? "");

        // Each button is shown only while its label is non-null, so a step can offer advance,
        // reset, both or neither.
        resetButton.gameObject.SetActive(contents.ResetButton != null);
        resetButton.FixUp();

        advanceButton.gameObject.SetActive(contents.Button != null);
        advanceButton.FixUp();

        // Every update clears any leftover error and restores the pose set above.
        HideError();
    }

    private void SwapExplanationBlocks()
    {
        BlkGenericContainer expl =
            _blockList.FindBlock<BlkGenericContainer>("explanation");

        var explRT = expl.GetComponent<RectTransform>();

        // Children are captured now, before the sequence runs, so the fade-out targets the old
        // list even though the next callback replaces _explanationList.
        var oldComponents = new List<Transform>();
        if (_explanationList != null)
            foreach (Transform child in _explanationList.transform)
                oldComponents.Add(child);

        var seq = DOTween.Sequence();

        seq.AppendCallback(() =>
        {
            foreach (Transform child in oldComponents)
                child.GetComponent<IFadeableComponent>()?.FadeOut();
        });

        // The 0.15 s gap lets the old blocks fade before they are discarded and the new ones fade
        // in.
        seq.AppendInterval(0.15f);

        seq.AppendCallback(() =>
        {
            _explanationList?.Discard(false);
            _explanationList = HVBlockList.Spawn(this,
                                                 explRT,
                                                 GenerateExplanationBlocks());

            foreach (Transform child in _explanationList.transform)
                child.GetComponent<IFadeableComponent>()?.FadeIn(true);
        });
    }

    /// <summary>
    /// Yields the fixed outer layout; later code finds blocks by their reference strings
    /// ("headerText", "explanation", "error", "errorText", "panel", "reset", "advance"), so
    /// renaming one breaks those lookups.
    /// </summary>
    private IEnumerable<IUIBlock> GenerateBlocks()
    {
        // Empty at first; UpdateContents fades the real header in.
        string headerText = "";

        // First row
        yield return new BText(
            headerText,
            margins: 0,
            style: TextStyle.TutorialHeader,
            reference: "headerText");

        yield return Block.Space(10f);

        // Explanation block
        yield return new BEventDescription(
            "padding",
            new Vector4(25f, 15f, 25f, 15f),
            "bg", Color.white,
            "reference", "explanation");

        // Closes the explanation container, left empty here for SwapExplanationBlocks to fill.
        yield return Block.End();

        yield return Block.Space(4f);

        // Error block
        yield return new BEventDescription(
            "padding",
            new Vector4(15f, 15f, 15f, 15f),
            "bg", Color.white,
            "bgStyle", "error",
            "reference", "error");

        // Empty until ShowError sets the message and expands the container.
        string errorText = "";

        yield return new BText(errorText,
                               margins: 0,
                               style: TextStyle.TutorialError,
                               reference: "errorText");

        yield return Block.End();


        var undoSprite = Services.Get<IconResolver>()
                                 .Resolve("icon_undo");

        // Reset (120 wide, with the undo icon) sits left, and the spacer pushes advance (50 wide)
        // to the right edge.
        var buttonPanel =
            BButtonPanel.Make()
                        .Reference("panel")
                        .ButtonHeight(0.8f)
                        .Align(TextAnchor.MiddleRight)
                        .TextSize(0.8f)
                        .Button("reset", 120, icon: undoSprite)
                        .FullWidthSpacer()
                        .Button("advance", 50);

        yield return buttonPanel;
    }

    /// <summary>
    /// Reads Target.Contents when enumerated. Checklist items always start unchecked and are later
    /// ticked by UpdateChecklistItem through their ids.
    /// </summary>
    private IEnumerable<IUIBlock> GenerateExplanationBlocks()
    {
        UIMTutorialBox.TutorialBoxContents contents = Target.Contents;

        string explanationText = AdaptText(contents.Text);

        yield return new BText(
            explanationText,
            margins: 0,
            reference: "explanationText");

        if (contents.Checklist != null)
        {
            var checklist = new BChecklist(
                "padding",
                new Vector4(20, 40, 10, 40));

            foreach ((string id, string text) in contents.Checklist)
                checklist.AddItem(
                    id,
                    text,
                    isChecked: false);

            yield return checklist;
        }
    }

    private string AdaptText(string tutorialText)
    {
        tutorialText    = tutorialText.SpaceParagraphs(0.4f);
        tutorialText = TextStyle.TutorialText.Apply(tutorialText);
        return tutorialText;
    }

    private void UpdateChecklistItem((string pieceId, bool done) eventData)
    {
        (string pieceId, bool done) = eventData;

        // A null inner list or an unknown id leaves item null, and the event is ignored.
        var item =
            _explanationList?.FindBlock<BlkChecklistItem>(pieceId, true);

        if (item != null)
        {
            // Returning when the state already matches keeps a repeated "done" event from blinking
            // again.
            if (item.IsChecked == done) return;

            item.SetChecked(done);

            if (done)
                Blink();
        }
    }

    /// <summary>
    /// Tweens a factor from 1 to 0 over 0.2 s and writes blinkColor scaled by it into the shared
    /// material's _Bias. With red (1,0,0) at factor 0.5 the bias is (0.5,0,0,0), so the backgrounds
    /// flash the color and fade back. Killing the previous tween by id restarts the flash instead
    /// of running two at once.
    /// </summary>
    public void Blink()
    {
        float blink = 1f;

        DOTween.Kill("tutorial_blink");

        DOTween.To(()=>blink, //
                   v =>
                   {
                       blink = v;
                       _blinkMaterial.SetVector("_Bias",
                                                new Vector4(blink * blinkColor.r,
                                                            blink * blinkColor.g,
                                                            blink * blinkColor.b, 0f));
                   }, 0f, 0.2f)
               .SetEase(Ease.OutCirc)
               .SetId("tutorial_blink");
    }


    public void RemoveError()
    {
        var errorContainer =
            _blockList.FindBlock<BlkGenericContainer>("error");

        errorContainer.SetHeightToZero();
    }

    public void HideError()
    {
        var errorContainer =
            _blockList.FindBlock<BlkGenericContainer>("error");

        // Height 0 means no error is showing, so there is nothing to fade and the pose is left
        // alone.
        if (errorContainer.layoutElement.preferredHeight == 0f) return;

        var errorText = _blockList.FindBlock<BlkText>("errorText");

        DOTween.Sequence()
               .Append(errorText.FadeOut())
               .Append(errorContainer.AnimateOut(0.2f)
                                     .SetEase(Ease.OutCirc));

        // Restores the step's pose after ShowError switched it to "unsure".
        _characterView.Pose(Target.Contents.Pose);
    }

    public void ShowError(string errorText)
    {
        BlkText errorTextBlock = _blockList.FindBlock<BlkText>("errorText");
        errorTextBlock.ChangeText(TextStyle.TutorialError.Apply(errorText));
        errorTextBlock.FadeIn(false);
        // Measured after the text change, and 30 is added for the container's 15 px top and bottom
        // padding: 40 px of text gives a height of 70.
        float textHeight =
            LayoutUtility.GetPreferredHeight(errorTextBlock
                                                 .GetComponent<RectTransform>());

        _blockList.FindBlock<BlkGenericContainer>("error")
                  .AnimateHeight(textHeight + 30f, 15, 15, 0.35f)
                  .SetEase(Ease.OutCirc);


        VUndoGlitch.Find(World)
                   .ShowGlitch(0.32f, 0.6f);


        AnimateShake(75f, 0.5f)
           .SetEase(Ease.OutCubic);

        _characterView.Pose("unsure");
    }

    /// <summary>
    /// t runs 0 to 1 over time, and x is sin(20t) times an amplitude that falls linearly from
    /// magnitude to 0 (37.5 at t=0.5 for magnitude 75). At t=1 the amplitude is 0, so shakeBox ends
    /// at x 0; y is held at 0 throughout.
    /// </summary>
    public Tween AnimateShake(float magnitude, float time)
    {
        var t = 0f;

        return DOTween.To(() => t, //
                          v =>
                          {
                              t = v;
                              float shakeValue = Mathf.Sin(t * 20f);
                              float mag        = Mathf.Lerp(magnitude, 0f, t);

                              shakeBox.anchoredPosition =
                                  new Vector2(shakeValue * mag, 0f);
                          }, 1f, time);
    }

    private void React(object action)
    {
        switch (action)
        {
            case "advance":
                // A step with no advance action ignores the button.
                if (Target.Contents.WhenAdvanced == null)
                    return;

                Slipways.General.G.Scripting.RunGuarded(() => Target.Contents.WhenAdvanced(),
                                                        null);

                break;

            case "reset":
                Target.Reset();
                break;
        }
    }

    /// <summary>
    /// Consumes mouse-down on the box and lets every other event pass.
    /// </summary>
    public UIResult Handle(UIEvent evt)
    {
        if (evt is UIEMouseDown)
            return UIResult.Handled;

        return UIResult.Ignored;
    }

    private void SetupGamepad()
    {
        PadNavGroup.Setup(this, png =>
        {
            png.ScanItemsFrom(_blockList, "main", true);

            // The tertiary pad button is hinted as "close" but runs the same advance path as the
            // advance button.
            png.Button(PadBtn.Tertiary)
               .Hint("close", priority: Slipways.General.Gamepads.Hints.HintPriority.Cancel)
               .Do(() => React("advance"));
        });
    }
}
