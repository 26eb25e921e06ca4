/*
 * Asks the player to confirm publishing a mod to the Steam Workshop, then runs the upload and
 * swaps the dialog's contents to show progress, failure or success. Spawn sets the mod before
 * Setup, which loads the preview texture and opens a modal dialog built from the confirmation
 * blocks. The dialog reports button and link presses as string actions to ReactToAction, where
 * "confirm" starts ProceedWithUpload. That method updates or creates the Workshop item depending
 * on whether the mod already has a published id, and keeps the returned id for the "go_to_mod"
 * action. The preview texture is created here and destroyed when the view is discarded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Newtonsoft.Json.Linq;
using Slipways.General.Canvases;
using Slipways.General.Integrations;
using Slipways.General.Localizations;
using Slipways.General.Modding.Mods;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using TMPro;
using UnityEngine;

namespace Slipways.General.Modding.Views
{
    [NoPrefab]
    public class HVModSteamUploadWindow : HeadlessView
    {
        public class Settings { }

        private Settings _settings;

        private UnloadedMod _mod;

        private HVDialogWindow _dialog;

        /// <summary>
        /// Filled in only when the Steam call returns, and used to build the community page URL for
        /// "go_to_mod".
        /// </summary>
        private string _publishedId;

        private Texture2D _previewImage;

        /// <summary>
        /// True when the mod had no published id at confirm time, so SuccessBlocks adds the note
        /// that a new item starts out private.
        /// </summary>
        private bool _wasNew;

        public override Transform DetermineHost()
        {
            return base.Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
        }

        public static HVModSteamUploadWindow Spawn(ViewSystem views, UnloadedMod mod, Settings settings)
        {
            HVModSteamUploadWindow result = views.SpawnHeadless<HVModSteamUploadWindow>();
            // The mod must be assigned before Setup, because Setup reads its preview image path
            // right away.
            result._mod = mod;
            result.Setup(settings);
            return result;
        }

        private void Setup(Settings settings)
        {
            _settings = settings;
            // A 1x1 placeholder that LoadImage resizes to match the decoded image.
            _previewImage = new Texture2D(1, 1, TextureFormat.RGB24, mipChain: false);
            // Any exception from the mod's own preview, such as a missing file, switches to the
            // shared fallback image; an exception while reading the fallback is not caught and
            // leaves Setup.
            try
            {
                _previewImage.LoadImage(System.IO.File.ReadAllBytes(_mod.PreviewImagePath));
            }
            catch
            {
                _previewImage.LoadImage(System.IO.File.ReadAllBytes(UnloadedMod.FallbackPreviewImagePath));
            }

            _dialog = HVDialogWindow.Spawn(this, ConfirmationBlocks(), 800f, new HVDialogWindow.Settings
            {
                modal = new HVModalBlocker.Settings
                {
                    dimming = 0.8f,
                    blockHover = true
                }
            });
            // Every action the dialog raises, from buttons or from styled links, goes through
            // ReactToAction.
            _dialog.ListenToActions(ReactToAction, this);
        }

        protected override Pollable OnDiscard()
        {
            if (_previewImage != null)
            {
                UnityEngine.Object.Destroy(_previewImage);
            }
            return null;
        }

        private IEnumerable<IUIBlock> ConfirmationBlocks()
        {
            yield return WindowBlock();
            // Links in the localized agreement text are styled blue and raise "go_to_agreement",
            // which ReactToAction opens in Steam.
            string agreement = BLinkText.StyleLinksAndAddActions(Localization.L("mod.info.steam_agreement"), TextStyle.BlueLink, "go_to_agreement");
            yield return new BLinkText(agreement, null, null, null, TextStyle.Light, null, null, TextAlignmentOptions.Center);
            yield return Block.Space(5f);
            // The blocks form a nesting stream: the row, containers and scroller each open a
            // group, and each Block.End closes the most recent one, so the three Ends below close
            // the scroller, the sunken list and this row.
            yield return new BHorizontal("alignment", TextAnchor.UpperCenter, "spacing", 0f);

            yield return new BGenericContainer("width", 260f, "alignment", TextAnchor.UpperLeft, "padding", new Vector4(-4f, 0f, 0f, 0f));

            yield return new BThumbnail(_previewImage, "width", 240, "height", 180);

            yield return Block.End();

            yield return new BGenericContainer("prefab", "BlkSunkenList", "bg", Color.white, "width", 530f);

            yield return new BScroller(400f);

            yield return Block.Text("*Name*: " + _mod.Name + " [s:TooltipLightComment]" + _mod.Version + "[/s]", null, null, TextStyle.Light);

            yield return Block.Text("*Description*:\n" + _mod.Description, null, null, TextStyle.Light);

            yield return Block.End();

            yield return Block.End();

            yield return Block.End();

            // The ids "cancel" and "confirm" are the exact strings ReactToAction switches on.
            foreach (IUIBlock item in BButtonPanel.Make()
                .Button("cancel", -15, Localization.L("button.cancel"))
                .FullWidthSpacer()
                .Button("confirm", -15, Localization.L("mod.upload.button.confirm"))
                .WrapForWindowBottom())
            {
                yield return item;
            }
        }

        /// <summary>
        /// These blocks have no buttons, so the dialog offers no action until the upload ends and
        /// the blocks are replaced.
        /// </summary>
        private IEnumerable<IUIBlock> InProgressBlocks()
        {
            yield return WindowBlock();
            yield return Block.Space(20f);
            yield return Block.Text(Localization.L("mod.steam_workshop.uploading"), null, null, TextStyle.Light, TextAlignmentOptions.Center);
            yield return Block.Space(20f);
        }

        private IEnumerable<IUIBlock> FailureBlocks(string error)
        {
            yield return WindowBlock();
            yield return Block.Space(40f);
            // The exception message is passed as the argument of the localized failure text.
            yield return Block.Text(Localization.L("mod.upload_failed", null, error), null, null, TextStyle.BadLight, TextAlignmentOptions.Center);
            yield return Block.Space(40f);
            foreach (IUIBlock item in BButtonPanel.Make()
                .FullWidthSpacer()
                .Button("cancel", -15, Localization.L("button.okay"))
                .WrapForWindowBottom())
            {
                yield return item;
            }
        }

        private IEnumerable<IUIBlock> SuccessBlocks(string modId)
        {
            yield return WindowBlock();
            yield return Block.Space(40f);
            yield return Block.Text(Localization.L("mod.steam_workshop.upload_successful"), null, null, TextStyle.GoodLight, TextAlignmentOptions.Center);
            if (_wasNew)
            {
                string text = BLinkText.StyleLinksAndAddActions(Localization.L("mod.steam_workshop.private_by_default"), TextStyle.BlueLink, "go_to_mod");
                yield return new BLinkText(text, null, null, null, TextStyle.Light, null, null, TextAlignmentOptions.Center);
            }
            yield return Block.Space(40f);
            foreach (IUIBlock item in BButtonPanel.Make()
                .FullWidthSpacer()
                .Button("go_to_mod", -15, Localization.L("mod.steam_workshop.go_to_mod"))
                .Button("cancel", -15, Localization.L("button.close"))
                .WrapForWindowBottom())
            {
                yield return item;
            }
        }

        private IUIBlock WindowBlock()
        {
            return Block.Window(Localization.L("mod.upload.header"), BWindow.Big);
        }

        private void ReactToAction(object action)
        {
            // Actions that are not strings, or strings not listed below, are ignored.
            if (action is string actionString)
            {
                switch (actionString)
                {
                    case "cancel":
                        Discard();
                        return;
                    case "go_to_mod":
                        Services.Get<SteamService>().OpenURL("steam://url/CommunityFilePage/" + _publishedId);
                        return;
                    case "go_to_agreement":
                        Services.Get<SteamService>().OpenURL("http://steamcommunity.com/sharedfiles/workshoplegalagreement");
                        return;
                    case "confirm":
                        ProceedWithUpload();
                        return;
                }
            }
        }

        /// <summary>
        /// Nothing awaits this async void method, so all failures of the Steam calls are handled
        /// inside it. The confirmation blocks are replaced first, which removes the confirm button
        /// while the upload runs.
        /// </summary>
        private async void ProceedWithUpload()
        {
            string publishedId = _mod.PublishedId;
            // For example, a mod whose PublishedId is null goes to UploadNewMod and sets _wasNew
            // to true, while a mod that already has an id goes to UpdateMod.
            _wasNew = publishedId == null;
            SteamWorkshopService steam = SteamWorkshopService.Get();
            _dialog.ReplaceBlocks(InProgressBlocks());
            try
            {
                if (publishedId != null)
                {
                    _publishedId = await steam.UpdateMod(_mod);
                }
                else
                {
                    _publishedId = await steam.UploadNewMod(_mod);
                }
            }
            catch (Exception e)
            {
                // On failure the exception is logged, the message is shown, and the method returns
                // before the success blocks, so _publishedId keeps its earlier value.
                Debug.LogWarning(e);
                _dialog.ReplaceBlocks(FailureBlocks(e.Message));
                return;
            }
            _dialog.ReplaceBlocks(SuccessBlocks(_publishedId));
        }
    }
}
