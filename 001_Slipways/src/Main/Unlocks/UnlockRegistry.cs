/*
 * Keeps the unlocked IDs for each context, with "global" as the context for game-wide unlocks, and
 * answers which unlocks apply to a context. Entries are tagged by source, so a data reload can
 * replace the default unlocks from the "Default Unlocks" table while keeping the ones granted at
 * runtime. Lookups go through a cache keyed by context and ID prefix that draws on every context a
 * wildcard context matches. Each add or removal marks its context dirty and raises UnlockChanged.
 * The registry is also registered for scripts as the persistent global "unlocks".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Collections;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.Data;
using Slipways.General.GameData;
using Slipways.General.GameData.Effects;
using Dorsadex;

namespace Slipways.Main.Unlocks
{
    public class UnlockRegistry : Model, IReloadableData
    {
        #region nested
        public enum UnlockSource
        {
            Data,
            Runtime,
        }

        public static class Events
        {
            public static readonly Event<UnlockChange> UnlockChanged = new("UnlockChanged");
        }

        public class UnlockChange
        {
            public string unlockID;
            public string context;
            public bool unlocked;
        }
        #endregion

        private const string GlobalContext = "global";

        [Saved]
        private MultiMap<string, Unlock> _unlocksByContext = new();

        // Cache keyed by Itemkey(contextWithWildcards, prefixOfUnlock), giving local unlocks (which aren't
        // prefixed by context) and limited to one type of unlock at a time.
        private DirtiableCache<(string, string), string, string[]> _localUnlocksByContextPrefix;

        protected override void OnCreate()
        {
            ReloadData();
        }

        protected override void OnInitialize()
        {
            InitializeUnlockCache();
            G.Scripting.RegisterPersistentGlobal("unlocks", this, this);
        }

        public void ReloadData()
        {
            // Only Data-sourced entries are cleared, so runtime unlocks survive a reload.
            ClearDataUnlocks();
            foreach (var dataRow in DataSources.Data(Services.Get<GameSetupService>().MergedData, "Default Unlocks"))
            {
                var unlockedID = DataRowCommonParsing.String(dataRow, "ID");
                var unlockContext = DataRowCommonParsing.String(dataRow, "Context");

                // A row with an empty Context becomes a global unlock.
                if (!string.IsNullOrEmpty(unlockContext))
                {
                    UnlockLocally(unlockedID, unlockContext, UnlockSource.Data);
                }
                else
                {
                    UnlockGlobally(unlockedID, UnlockSource.Data);
                }
            }
        }

        private void ClearDataUnlocks()
        {
            foreach (var (_, subset) in _unlocksByContext)
            {
                subset.RemoveWhere(u => u.source == UnlockSource.Data);
            }

            // Cached results may still hold the removed data unlocks, so the whole cache is
            // cleared.
            _localUnlocksByContextPrefix?.Clear();
        }

        public IEnumerable<string> GlobalUnlocks(string type)
        {
            return LocalUnlocks(GlobalContext, type);
        }

        // Leaving out the type gives all local unlocks
        public IEnumerable<string> LocalUnlocks(string contextId)
        {
            // An empty prefix matches every ID, since every string starts with "".
            return _localUnlocksByContextPrefix.Retrieve((contextId, ""));
        }

        public IEnumerable<string> LocalUnlocks(string contextId, string type)
        {
            // The dot keeps type "tech" from matching "technology.x" while still matching
            // "tech.laser".
            var prefix = type + ".";
            return _localUnlocksByContextPrefix.Retrieve((contextId, prefix));
        }

        public bool IsUnlocked(string globalUnlock)
        {
            // Looks only at the entries stored under the global context, bypassing the cache and
            // wildcard contexts.
            return _unlocksByContext[GlobalContext].Any(u => u.unlockedID == globalUnlock);
        }

        public bool IsUnlocked(string contextId, string unlock)
        {
            // Passes if the unlock applies to the context, including contexts it matches by
            // wildcard, or if it is unlocked globally.
            return LocalUnlocks(contextId).Contains(unlock) || IsUnlocked(unlock);
        }

        public void UnlockGlobally(string something, UnlockSource source = UnlockSource.Runtime)
        {
            UnlockLocally(something, GlobalContext, source);
        }

        public void RemoveGlobalUnlock(string something, UnlockSource source = UnlockSource.Runtime)
        {
            RemoveLocalUnlock(something, GlobalContext, source);
        }

        public void UnlockLocally(string something, string context, UnlockSource source = UnlockSource.Runtime)
        {
            _unlocksByContext.Add(context, new Unlock { source = source, unlockedID = something });
            // Marking the context dirty makes cached lookups that depend on it recompute on the
            // next retrieval.
            _localUnlocksByContextPrefix.MarkDirty(context);
            Trigger(Events.UnlockChanged, new UnlockChange { context = context, unlockID = something, unlocked = true });
        }

        public void RemoveLocalUnlock(string something, string context, UnlockSource source = UnlockSource.Runtime)
        {
            // The entry to remove is built with the given source, so it is matched on both ID and
            // source; removing a runtime unlock leaves a data unlock with the same ID in place.
            _unlocksByContext.Remove(context, new Unlock { source = source, unlockedID = something });
            _localUnlocksByContextPrefix.MarkDirty(context);
            Trigger(Events.UnlockChanged, new UnlockChange { context = context, unlockID = something, unlocked = false });
        }

        private void InitializeUnlockCache()
        {
            _localUnlocksByContextPrefix = new DirtiableCache<(string, string), string, string[]>(
                ApplicableContexts, DetermineLocalUnlocksFor);
        }

        private static IEnumerable<string> ApplicableContexts((string context, string _) contextAndPrefix)
        {
            var (context, _) = contextAndPrefix;
            return Wildcards.ApplicableContexts(context);
        }

        private string[] DetermineLocalUnlocksFor((string context, string prefix) contextAndPrefix, string[] applicableContexts)
        {
            var (_, prefix) = contextAndPrefix;
            // Flattens the IDs stored under each applicable context, then keeps those that start
            // with the prefix, so an ID stored under several matching contexts appears once for
            // each.
            return applicableContexts
                .SelectMany(context => _unlocksByContext.GetValues(context).Select(u => u.unlockedID))
                .Where(unlock => unlock.StartsWith(prefix))
                .ToArray();
        }

        /// <summary>
        /// A struct, so two entries with the same source and ID compare equal.
        /// </summary>
        [Serializable]
        private struct Unlock
        {
            public UnlockSource source;
            public string unlockedID;
        }
    }
}
