/*
 * Manages Steam Workshop mods: it finds items by their mod_id tag, lists the user's subscriptions
 * page by page, publishes new mods and updates, and pulls subscribed mods into the local mods
 * directory. A new upload goes UploadNewMod → FinishUpload → StoreDetailsOnFilesystem → UpdateMod,
 * and later updates are checked against the local modder ID. Downloads go through each subscribed
 * item in turn: NeedsDownload, DownloadWithSteam, NeedsCopying, then CopyToModFolder. Marker files
 * (.mod_id, .hash, .pid) are read from the Steam folder, and per-mod errors are collected instead
 * of stopping the run. ModFolderPath rejects any mod ID that would resolve outside the mods
 * directory.
 */
namespace Slipways.General.Integrations
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Features;
    using Localizations;
    using Meve.Worlds.Services;
    using Modding.Mods;
    using Persistence;
    using Steamworks.Ugc;
    using Toplevel.Ranked.API;
    using UnityEngine;

    public class SteamWorkshopService : Service
    {
        /// <summary>
        /// generalError is set only when the whole run failed. modSpecificErrors is null when no
        /// item failed, and updatedMods holds the .mod_id of each item copied successfully.
        /// </summary>
        public struct DownloadResult
        {
            public string generalError;
            public IReadOnlyDictionary<string, string> modSpecificErrors;
            public IReadOnlyList<string> updatedMods;
        }
        
        
        
        SteamService _steam;

        public SteamWorkshopService(SteamService steam)
        {
            _steam = steam;
        }

        public static SteamWorkshopService Get()
        {
            // Returns null both when no workshop service is registered and when Steam did not
            // initialize, so callers can use null to mean "workshop unavailable".
            var srv = G.Services.GetIfAvailable<SteamWorkshopService>();
            return srv != null && srv._steam.IsAuthorized ? srv : null;
        }
        
        
                  
        /// <summary>
        /// Matches items whose mod_id key-value tag equals the folder name. Only the first entry of
        /// the first result page is returned.
        /// </summary>
        public Task<Item?> GetModWithFolderName(string folderName)
        {
            var query = Query.Items
                             .AddRequiredKeyValueTag("mod_id", folderName)
                             .MatchAllTags();

            return GetOne(query);
        }
        
        public async Task<List<Item>> GetSubscribed()
        {
            var query = Query.Items
                             .WhereUserSubscribed();
            return await GetAll(query);
        }

        private async Task<Item?> GetOne(Query query)
        {
            var resultPage = await query.GetPageAsync(1);
            // Both a missing page and an empty page give null, meaning no such mod.
            if (resultPage == null) return null;
            if (resultPage.Value.ResultCount == 0) return null;

            return resultPage.Value.Entries.First();
        }
        
        private async Task<List<Item>> GetAll(Query query)
        {
            var items = new List<Item>();
            
            int pageNo = 1;

            ResultPage? page = await query.GetPageAsync(pageNo);
            // Stops on a null page, an empty page, or once TotalCount items are collected. For
            // example, with 120 total and 50 entries a page, pages 1 to 3 are read and the loop
            // breaks at 120.
            while (page is { } somePage
                   && somePage.ResultCount > 0)
            {
                items.AddRange(somePage.Entries);
                if (items.Count >= somePage.TotalCount) break;
                pageNo++;
                page = await query.GetPageAsync(pageNo);
            }

            return items;
        }
        
        public async Task<string> UploadNewMod(UnloadedMod mod)
        {
            string modderId = Services.Get<APIService>().GetModderID();
            
            // sanity check
            var pidFile = mod.FilesystemPath(".pid");
            var sidFile = mod.FilesystemPath(".sid");
            // Either ID file next to the mod marks it as already published, so it must go through
            // UpdateMod instead.
            if (File.Exists(pidFile) || File.Exists(sidFile))
            {
                throw new IntegrationException("Cannot upload this mod as a new one - this mod has already been uploaded to Steam Workshop.");
            }

            // sanity check 
            {
                // Also checks the Workshop itself for an item already tagged with this mod's bare
                // ID.
                var existing = await GetModWithFolderName(mod.BareId);
                if (existing != null)
                {
                    throw new IntegrationException(Localization.L("mod.error.already_exists", null, mod.BareId));
                }
            }

            // continuing...
            var editor = Editor.NewCommunityFile;
            string publishedId = await FinishUpload(editor, mod, isUpdate: false);
            // UpdateMod needs PublishedId and OwnerPlayerId, so it runs only after the new IDs are
            // stored.
            mod.StoreDetailsOnFilesystem(modderId, publishedId);

            await UpdateMod(mod);
            return publishedId;
        }

        public Task<string> UpdateMod(UnloadedMod mod)
        {
            string modderId = Services.Get<APIService>().GetModderID();
            
            string ownerId = mod.OwnerPlayerId;

            // sanity checks
            if (mod.PublishedId == null || ownerId == null)
            {
                // Both the published ID and the owner ID must be present before an update can be
                // sent.
                throw new IntegrationException("Cannot send an update for this mod - the player or Steam ID file is missing.");
            }
            if (ownerId != modderId)
            {
                // Only the modder whose ID matches the mod's owner ID may update it.
                throw new IntegrationException(Localization.L("mod.error.owned_by_other"));
            }

            // continuing...
            var editor = new Editor((Steamworks.Data.PublishedFileId)(ulong.Parse(mod.PublishedId)));
            return FinishUpload(editor, mod, isUpdate: true);
        }

        async Task<string> FinishUpload(Editor editor, UnloadedMod mod, bool isUpdate)
        {
            string dir = mod.FilesystemFolder;
            mod.StoreNewVersionTag();
                
            Debug.Log("Mod description: " + mod.Description);
            Debug.Log("Mod contents in: " + dir);

            var editor2 = editor.InLanguage("en")
                                .WithTitle(mod.Name)
                                .WithDescription(mod.Description);
            // The whole mod folder becomes the item content.
            editor = editor2.WithContent(dir);
            
            // Only new items get the mod_id tag and private visibility. Updates leave both as they
            // already are on the Workshop.
            if (!isUpdate)
            {
                var editor3 = editor.AddKeyValueTag("mod_id", mod.BareId);
                editor = editor3.WithPrivateVisibility();
            }
            
            if (File.Exists(mod.PreviewImagePath))
            {
                editor = editor.WithPreviewFile(mod.PreviewImagePath);
            }
                
            var result = await editor.SubmitAsync();
            // A failed submit becomes an IntegrationException carrying Steam's result code.
            if (!result.Success)
            {
                string reason = result.Result.ToString();
                throw new IntegrationException("Steam reported the following error: " + reason);
            }
            // The published file ID is returned as a decimal string, the form UpdateMod later
            // parses back.
            return result.FileId.Value.ToString();
        }

        public async Task<DownloadResult> DownloadAndCopySubscribedMods()
        {
            var specificModErrors = new Dictionary<string, string>();
            var updatedMods = new List<string>();

            // The outer catch handles failures that stop the whole run, such as listing
            // subscriptions; they go into generalError.
            try
            {
                Debug.Log("Retrieving subscribed mods...");
                var subscribedItems = await GetSubscribed();
                Debug.Log($"{subscribedItems.Count} subscribed mods found.");

                foreach (var item in subscribedItems)
                {
                    // Each item has its own try, so one broken mod is recorded and the rest are
                    // still processed.
                    try
                    {
                        if (NeedsDownload(item))
                        {
                            await DownloadWithSteam(item);
                        }

                        if (NeedsCopying(item))
                        {
                            bool success = CopyToModFolder(item);
                            // A copy that returns false is neither listed as updated nor reported
                            // as an error.
                            if (success) updatedMods.Add(GetSteamData(item, ".mod_id"));
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning(e);
                        string key;
                        // Reading .mod_id can itself throw, so the error key falls back to the
                        // Steam item ID.
                        try
                        {
                            key = GetSteamData(item, ".mod_id") ?? item.Id.ToString();
                        }
                        catch
                        {
                            key = item.Id.ToString();
                        }
                        specificModErrors[key] = e.Message;
                    }
                }

                if (specificModErrors.Count > 0)
                {
                    var modErrorString = string.Join("\n", specificModErrors.Select(kvp => kvp.Key + ": " + kvp.Value));
                    Debug.LogWarning("Some mods failed to update:\n" + modErrorString);
                }

                return new DownloadResult
                {
                    generalError = null,
                    modSpecificErrors = specificModErrors.Count > 0 ? specificModErrors : null,
                    updatedMods = updatedMods
                };
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
                return new DownloadResult { generalError = e.Message };
            }
        }

        private bool NeedsDownload(Item item)
        {
            return !item.IsInstalled || item.NeedsUpdate;
        }
        
        private async Task<bool> DownloadWithSteam(Item item)
        {
            // An item that is installed and up to date counts as successful without asking Steam.
            if (item.IsInstalled && !item.NeedsUpdate) return true;
            
            Debug.Log($"Asking Steam to download {item.Id}...");

            bool result = await item.DownloadAsync();

            Debug.Log($"Download finished: {result}");
            return result;
        }
        
        /// <summary>
        /// Copies when the mod folder is absent or the .hash files differ, except when .pid matches
        /// the local player's modder ID, which means the local player authored it and the local
        /// copy is the source.
        /// </summary>
        private bool NeedsCopying(Item item)
        {
            Debug.Log("Checking if mod has to be copied over, Steam folder: " + item.Directory);
            
            // An item with no .mod_id file throws here, and the caller records that error under
            // the item's Steam ID.
            string folderName = GetSteamData(item, ".mod_id");
            if (folderName == null)
            {
                throw new IntegrationException($"Steam mod: {item.Id} is missing its ID and cannot be copied.");
            }
            
            if (!IsModLocallyAvailable(folderName))
            {
                Debug.Log("New mod found in subscribed: '" + folderName + "'.");
                return true;
            }

            var remoteVersionHash = GetSteamData(item, ".hash");
            var localVersionHash = GetLocalData(folderName, ".hash");
            
            // A missing .hash on both sides compares as null == null, so the mod is treated as
            // matching and not copied.
            if (remoteVersionHash == localVersionHash)
            {
                Debug.Log("Not copying mod '" + folderName + "', versions match.");
                return false;
            }
            
            var remotePlayerId = GetSteamData(item, ".pid");
            var localPlayerId = Services.Get<APIService>().GetModderID();
            
            if (remotePlayerId == localPlayerId)
            {
                Debug.Log("Not copying mod '" + folderName + "', local player is the owner of the mod ("
                          + remotePlayerId + " == " + localPlayerId + ").");
                return false;
            }

            return true;
        }
        
        private bool CopyToModFolder(Item item)
        {
            string modName = GetSteamData(item, ".mod_id");
            Debug.Log("Copying data for mod '" + modName + "' to local mods directory...");

            // Copying needs a finished, current install; otherwise it throws, and the caller
            // records it as a per-mod error.
            if (item.IsDownloading) throw new InvalidOperationException("Item is still downloading.");
            if (item.NeedsUpdate || !item.IsInstalled) throw new InvalidOperationException("Only downloaded items can be copied.");

            var src = item.Directory;
            var dest = ModFolderPath(modName);

            // The predicate accepts every file pair, so every file in the Steam folder takes part
            // in the merge.
            return FileOperations.MergeFromOldDirToNewDir(src, dest, (file, targetFile) => true);
        }
        
        private string GetSteamData(Item item, string filename)
        {
            var filepath = Path.Combine(item.Directory, filename);
            if (!File.Exists(filepath)) return null;
            // Contents are trimmed, so trailing newlines in marker files do not affect the
            // comparisons.
            return File.ReadAllText(filepath).Trim();
        }

        private string GetLocalData(string modName, string filename)
        {
            var filepath = Path.Combine(ModFolderPath(modName), filename);
            if (!File.Exists(filepath)) return null;
            return File.ReadAllText(filepath).Trim();
        }

        private bool IsModLocallyAvailable(string folderName)
        {
            return Directory.Exists(ModFolderPath(folderName));
        }

        /// <summary>
        /// Resolves a mod folder inside FeatureFlags.ModPath, or the working directory when ModPath
        /// is null or empty. It throws if the folder resolves anywhere else.
        /// </summary>
        private static string ModFolderPath(string folderName)
        {
            string modPath = FeatureFlags.ModPath;
            // The single trailing separator stops a sibling such as "Mods2" from passing the
            // prefix check for "Mods".
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(modPath) ? "." : modPath)
                                 .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                             + Path.DirectorySeparatorChar;
            string path = Path.Combine(modPath ?? string.Empty, folderName);
            // Names like "../Other" or an absolute path resolve outside baseDir and are rejected.
            // The path returned is the relative combination, not the full path.
            if (!Path.GetFullPath(path).StartsWith(baseDir, StringComparison.Ordinal))
            {
                throw new IntegrationException($"Mod ID '{folderName}' does not name a folder inside the mods directory.");
            }
            return path;
        }
    }
}
