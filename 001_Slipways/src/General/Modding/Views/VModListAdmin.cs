/*
 * Shows the mod administration dialog: a scrollable list of available mods, a description pane
 * with optional upload or update buttons, and a bottom button panel. Create shows a one-time
 * warning first, recorded by an empty marker file, and then spawns the view on the world's
 * ModList. Clicks arrive as string actions in ReactToAction, which selects, toggles or reorders
 * mods through ModList and redraws the entries in place. On save it compares the active and order
 * strings taken at mount, persists if anything changed, and reloads the environment only when the
 * active set differs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Meve.Async;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Scenes;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Features;
using Slipways.General.Integrations;
using Slipways.General.Localizations;
using Slipways.General.Modding.Mods;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.Main;
using Slipways.Main.Scripts;
using Slipways.Toplevel.Ranked.API;
using TMPro;
using UnityEngine;
using Meve.Worlds;
using Meve.Utilities;
using Slipways.General.Platforms;
using Slipways.General.GameData;
using Slipways.Loading;
using Slipways.General.Bugs;
using Slipways.General.UI.BlockLists;
using static Slipways.General.Localizations.Localization;

namespace Slipways.General.Modding.Views
{
    [NoPrefab]
    public class VModListAdmin : View<ModList>
    {
        private HVDialogWindow _dialog;
        private UnloadedMod _selected;
        /// <summary>
        /// Active ids in order, joined with a slash and captured at mount. Comparing the strings
        /// detects both a toggled mod and a reordering among active mods.
        /// </summary>
        private string _initialActive;
        /// <summary>
        /// Full order captured at mount; it decides whether a save is needed when the active set is
        /// unchanged.
        /// </summary>
        private string _initialOrder;
        /// <summary>
        /// Child block list holding the upload button for the current selection; it is rebuilt on
        /// every description refresh.
        /// </summary>
        private HVBlockList _uploadButtonBlockList;

        /// <summary>
        /// Only the file's presence counts; its contents are never read.
        /// </summary>
        public static bool ModDisclaimerSeen => File.Exists(ModDisclaimerFile);
        public static string ModDisclaimerFile => Path.Combine(PlatformDependent.PersistentDataPath, "mod_disclaimer_seen");

        public static void Create(World world)
        {
            if (ModDisclaimerSeen)
            {
                ShowWindow(world);
                return;
            }
            
            ShowDisclaimerFirst(world);
        }

        private static void ShowDisclaimerFirst(World world)
        {
            var buttons = new List<string>() { "sure", };
            HVMessageBox.Spawn(world.Services.Get<ViewSystem>(),
                new HVMessageBox.Settings()
                {
                    Buttons = buttons,
                    Header = Localization.L("mod.warning.header"),
                    Message = Localization.L("mod.warning.text"),
                    Callback = (string btn) => {
                        // Any button press marks the warning as seen, so it is not shown again.
                        File.WriteAllText(ModDisclaimerFile, "");
                        ShowWindow(world);
                    },
                    Width = 600f,
                    Padding = 15f,
                });
        }

        private static void ShowWindow(World world)
        {
            ModList list = world.Only<ModList>();
            world.Services.Get<ViewSystem>().SpawnView<VModListAdmin>(list);
        }


        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>()
                .Layer(CanvasLayer.Dialogs);
        }

        protected override void OnMount()
        {
            // Captured before the dialog is built, so the save check compares against the state
            // when the window opened.
            _initialActive = Target.ActiveIdsInOrder.JoinToString("/");
            _initialOrder = Target.AvailableIds.JoinToString("/");
            _dialog = HVDialogWindow.Spawn(this, GenerateBlocks(), 1024,
                new HVDialogWindow.Settings()
                {
                    modal = new HVModalBlocker.Settings()
                    {
                        dimming = 0.8f,
                        blockHover = true,
                    }
                });
            _dialog.ListenToActions(ReactToAction, this);
        }

        protected override Pollable OnDiscard()
        {
            // Discards the upload button list unless a description refresh has already discarded
            // it.
            if (_uploadButtonBlockList != null && !_uploadButtonBlockList.WasDiscarded)
                _uploadButtonBlockList.Discard();
            return null;
        }

        /// <summary>
        /// The extra braces are plain C# blocks for readability; nesting is expressed only by each
        /// yielded container and its matching Block.End.
        /// </summary>
        private IEnumerable<IUIBlock> GenerateBlocks()
        {
            var workshop = SteamWorkshopService.Get();

            yield return Block.Window(L("mods.admin_window.title"), BWindow.Big);

            yield return new BHorizontal();
            {
                yield return new BGenericContainer(
                    "prefab", "BlkSunkenList",
                    "bg", Color.white,
                    "width", -0.66f
                );
                {
                    yield return new BScroller(500f, "spacing", 0f, "padding", new Vector4(2f, 2f, 2f, 2f));
                    {
                        yield return new BRowDivider("prefab", "BlkSimpleRowDivider");
                        // One entry per available mod, separated by dividers. RefreshInNewOrder
                        // relies on these entries appearing in the same order as GetAvailableMods.
                        foreach (UnloadedMod mod in Target.GetAvailableMods())
                        {
                            yield return new BModListEntry(mod, this);
                            yield return new BRowDivider("prefab", "BlkSimpleRowDivider");
                        }
                    }
                    yield return Block.End();
                }
                yield return Block.End();

                yield return new BGenericContainer(
                    "prefab", "BlkSunkenList",
                    "bg", Color.white,
                    "width", -0.32f
                );
                {
                    yield return new BScroller(500f);
                    {
                        // The named references let RefreshDescription find the description text
                        // and the upload container later.
                        yield return new BText("", align: TextAlignmentOptions.TopLeft,
                            reference: "description");
                        yield return new BGenericContainer("reference", "uploadButtons");
                        yield return Block.End();
                    }
                    yield return Block.End();
                }
                yield return Block.End();
            }
            yield return Block.End();

            foreach (var block in BButtonPanel.Make()
                .Button(workshop == null ? null : "find_more", width: -15,
                    label: L("mods.button.find_more_mods"))
                .Button("refresh", width: -15,
                    label: L("mods.button.refresh_mod_list"))
                .FullWidthSpacer()
                .Button("dismiss", width: -15,
                    label: L("mods.button.save_changes"))
                .WrapForWindowBottom())
            {
                yield return block;
            }
            
            yield return Block.End();

            // Turns the link markup in the localized text into styled links that fire the
            // go_to_docs action.
            string docLink = BLinkText.StyleLinksAndAddActions(L("mod.info.developing_mods"),
                TextStyle.BlueLink, "go_to_docs");
            string localFolder = L("mod.info.local_folder", null,
                TextStyle.Comment.Apply(FeatureFlags.ModPath));

            yield return new BGenericContainer("prefab", "BlkGradientContainer",
                "padding", new Vector4(3, 0, 5, 0));
            yield return new BLinkText(docLink, align: TextAlignmentOptions.Center,
                style: TextStyle.LightComment);
            yield return new BLinkText(localFolder, align: TextAlignmentOptions.Center,
                style: TextStyle.LightComment);
            yield return Block.End();
        }


        public bool IsSelected(UnloadedMod mod)
        {
            return _selected == mod;
        }

        public bool IsActive(UnloadedMod mod)
        {
            // Checks the model's current active set, so it reflects toggles made since the window
            // opened.
            return Target.ActiveIdsInOrder.Contains(mod.Id);
        }

        private void ReactToAction(object action)
        {
            if (action is string str)
            {
                if (str == "refresh")
                {
                    // A null result means there is no remote refresh, so the local rescan runs at
                    // once; otherwise it waits until the remote refresh model is discarded.
                    var remoteRefresh = RemoteModRefresh.Start(World, new RemoteModRefresh.Settings());
                    if (remoteRefresh == null)
                    {
                        FinalizeListRefresh();
                        return;
                    }
                    remoteRefresh.ListenTo(Meve.Worlds.Models.Model.Events.AfterDiscarded, FinalizeListRefresh, this);
                    return;
                }
                
                if (str == "find_more")
                {
                    var steam = Services.Get<SteamService>();
                    steam.OpenURL(String.Format("https://steamcommunity.com/workshop/browse/?appid={0}&browsesort=trend&section=readytouseitems", steam.GetAppID()));
                    return;
                }

                if (str == "go_to_docs")
                {
                    PlatformDependent.OpenInBrowser("https://docs.modding.example");
                    return;
                }

                // Requires a selection. When the upload window closes, the description is rebuilt
                // so it picks up any change in the mod's stored publish details.
                if (str == "upload" && _selected != null)
                {
                    ((View)HVModSteamUploadWindow.Spawn(ViewSystem, _selected, new HVModSteamUploadWindow.Settings())).ListenTo(View.Events.AfterViewDiscarded, RefreshDescription, this);
                    return;
                }
                
                if (str == "dismiss")
                {
                    var activeIds = Target.ActiveIdsInOrder.JoinToString("/");
                    var orderChanged = Target.AvailableIds.JoinToString("/") != _initialOrder;
                    var activeSetChanged = activeIds != _initialActive;
                    // Recorded loading errors alone also count as a change, so saving clears them
                    // from the file.
                    var changesToSave = orderChanged || activeSetChanged || Target.WereLoadingErrorsCaptured();
                    // A changed active set or a changed order among active mods needs a reload;
                    // reordering only inactive mods is just saved.
                    var reloadNeeded = activeSetChanged;
                    if (changesToSave)
                    {
                        Target.ClearAllLoadingErrors();
                        Target.SaveToDisk();
                    }

                    if (reloadNeeded)
                    {
                        Target.ReloadEnvironment();
                        return;
                    }

                    // Closes without a reload. Execution then falls through, but dismiss contains
                    // no colon, so the check below returns.
                    Discard();
                }

                if (!str.Contains(":")) return;

                // The remaining actions have the form key:modId, e.g. toggle:mods/foo/mod. For
                // every key the looked-up mod becomes the selection.
                var tokens = str.Split(':');
                string key = tokens[0];
                string modId = tokens[1];
                _selected = Target.ModWithId(modId);

                if (key == "select")
                {
                    RefreshInPlace();
                    return;
                }
                
                if (key == "toggle")
                {
                    // The toggle flips whatever the selected mod's current active state is.
                    bool active = IsActive(_selected);
                    Target.SetEnabled(modId, !active);
                    RefreshInPlace();
                    return;
                }

                if (key == "down" || key == "up")
                {
                    var movement = key == "down" ? (Action<string>) Target.MoveLater : Target.MoveEarlier;
                    movement(modId);
                    RefreshInNewOrder();
                }
            }
        }

        private void FinalizeListRefresh()
        {
            // The selection is dropped because Refresh clears the cached objects and IsSelected
            // compares by reference, so the old object would match no entry. All blocks are
            // rebuilt because the number of entries can change.
            Target.Refresh();
            _selected = null;
            RefreshDescription();
            _dialog.ReplaceBlocks(GenerateBlocks());
        }

        private void RefreshInNewOrder()
        {
            var newMods = Target.GetAvailableMods().ToArray();
            // Entries are matched by position. A move only reorders the list, so the count is
            // unchanged and entry i is updated to show the mod now at index i.
            foreach (var (i, entry) in _dialog.BlockList.FindAllBlocks<BlkHVModListEntry>().Enumerate())
            {
                entry.UpdateFrom(newMods[i]);
            }

            RefreshDescription();
        }

        private void RefreshInPlace()
        {
            foreach (var entry in _dialog.BlockList.FindAllBlocks<BlkHVModListEntry>())
            {
                // Each entry re-reads its own mod, so selection and toggle changes show without
                // rebuilding the dialog.
                entry.UpdateFrom(entry.Mod);
            }

            RefreshDescription();
        }

        private void RefreshDescription()
        {
            var descriptionBlk = _dialog.BlockList.FindBlock<BlkText>("description", allowMissing: true);
            var uploadButtonContainer = _dialog.BlockList.FindBlock<BlkGenericContainer>("uploadButtons", allowMissing: true);

            // The previous button list is discarded on every refresh, and a new one is spawned
            // below only when a mod is selected.
            if (_uploadButtonBlockList != null && !_uploadButtonBlockList.WasDiscarded)
                _uploadButtonBlockList?.Discard();
            _uploadButtonBlockList = null;

            if (_selected == null)
            {
                descriptionBlk.ChangeText("");
                return;
            }

            var mod = _selected;
            // The title combines the name and the version using inline style markup.
            string title = $"*{_selected.Name}* [s:TooltipLightComment]{_selected.Version}[/s]";
            title = TextStyle.TooltipText.Apply(title);

            var contents = title;
            if (IsActive(mod))
            {
                string str = L("mods.mod_activated.desc");
                str = RichText.WithColor(str, UIColors.PositiveValue);
                contents += $"\n{TextStyle.TooltipLight.Apply(str)}";
            }
            contents += RichText.ParagraphSpacer(0.4f);

            // Only one of these is shown: a parse error first, otherwise a recorded load error,
            // otherwise the description.
            if (mod.LoadingError != null)
            {
                contents += TextStyle.TooltipWarning.Apply((string)LS("mods.failed_to_load.desc"));
                contents += RichText.ParagraphSpacer(0.4f);
                contents += TextStyle.TooltipLightWarning.Apply(mod.LoadingError.Message);
            }
            else if (Target.ErrorFor(mod.Id) != null)
            {
                var err = Target.ErrorFor(mod.Id);
                contents += TextStyle.TooltipWarning.Apply((string)LS("mods.failed_to_load.desc"));
                contents += RichText.ParagraphSpacer(0.4f);
                contents += TextStyle.TooltipLightWarning.Apply(err.ExceptionMessage);
            }
            else if (!string.IsNullOrEmpty(mod.Description))
            {
                contents += TextStyle.TooltipLight.Apply(mod.Description);
            }

            contents = G.Templating.ProcessString(contents);
            descriptionBlk.ChangeText(contents);

            // The buttons are spawned into the container as their own block list. Their actions
            // are forwarded to the dialog, so an upload click reaches ReactToAction.
            _uploadButtonBlockList = HVBlockList.Spawn(this, ((Component)uploadButtonContainer).transform as RectTransform,
                ModUploadButtons(_selected));
            _uploadButtonBlockList.ListenToActivations(action => _dialog.BlockList.TriggerAction(action), this);
        }

        private IEnumerable<IUIBlock> ModUploadButtons(UnloadedMod selected)
        {
            // No button is shown for a mod that failed to parse or has a recorded error, or when
            // the workshop service is unavailable.
            if (selected.LoadingError != null || Target.ErrorFor(selected.Id) != null)
                yield break;
            if (SteamWorkshopService.Get() == null)
                yield break;

            bool isInFolder = selected.InFolder;
            string existingAuthorId = selected.OwnerPlayerId;
            string existingPublishedId = selected.PublishedId;
            string loggedInPlayerId = Services.Get<APIService>().GetModderID();
            // With neither marker file present, the mod counts as never published.
            bool noPublishedId = existingAuthorId == null && existingPublishedId == null;
            bool belongsToLoggedInPlayer = isInFolder && !noPublishedId && existingAuthorId == loggedInPlayerId;

            // Upload appears for an unpublished mod in the local folder, and update appears when
            // the stored owner matches the logged-in modder. For example, a folder whose .pid
            // names another player shows no button.
            bool shouldDisplayButtons = (isInFolder && noPublishedId) || belongsToLoggedInPlayer;
            if (shouldDisplayButtons)
            {
                string buttonText = belongsToLoggedInPlayer ? L("mod.update.button") : L("mod.upload.button");
                yield return Block.Space(10f);
                yield return BButtonPanel
                    .Make()
                    .ButtonHeight(0.7f)
                    .TextSize(0.7f)
                    .Button("upload", width: -15,
                        label: buttonText);
            }
        }
    }
}
