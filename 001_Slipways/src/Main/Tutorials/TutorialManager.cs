/*
 * Tracks which tutorials the player has already seen and keeps that set in its own save file,
 * apart from any game save. OnCreate resolves the file path and starts a background Load.
 * MarkAsSeen and Reset change the in-memory set and then start a background Save. _stateLock
 * guards the set while it is changed, copied or merged, and _writeLock keeps background saves from
 * writing the file at the same time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Meve.Files;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.UserConfiguration;
using Slipways.Main.Persistence;
using Slipways.Toplevel.Persistent;
using UnityEngine;

namespace Slipways.Main.Tutorials
{
    [Transient]
    public class TutorialManager : Model
    {
        /// <summary>
        /// True only when a UserSettings model exists and its DisplayTutorials setting is false;
        /// with no UserSettings the comparison is null == false, so tutorials count as enabled.
        /// </summary>
        public bool TutorialsDisabled => World.Any<UserSettings>()?.Get<bool>(SettingKinds.DisplayTutorials) == false;
        [Serializable]
        private class TutorialState
        {
            public HashSet<string> seenTutorials = new();
        }

        private string _path;

        private volatile TutorialState _state = new();

        private readonly object _stateLock = new();
        private readonly object _writeLock = new();

        protected override void OnCreate()
        {
            _path = DetermineFilePath();
            Load();
        }

        public bool WasSeen(string tutorialName)
        {
            return _state.seenTutorials.Contains(tutorialName);
        }

        public void MarkAsSeen(string tutorialName)
        {
            lock (_stateLock)
            {
                // Returns early for a name already seen, so a repeat call does not start another
                // save.
                if (_state.seenTutorials.Contains(tutorialName))
                {
                    return;
                }
                _state.seenTutorials.Add(tutorialName);
            }
            Save();
        }

        public void Reset()
        {
            _state = new TutorialState();
            Save();
        }

        public void Load()
        {
            Task.Run(() =>
            {
                TutorialState loaded;
                try
                {
                    var persister = PersistenceHelpers.GetPersister();
                    loaded = SafeFiles.ReadWith(_path,
                        reader => persister.LoadCustomData<TutorialState>(reader) ?? throw new Exception("Tutorial data file read as null, possibly corrupted."));
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Could not read tutorial data, starting with defaults: " + e.Message);
                    // A missing or unreadable file, or one that reads as null, falls back to an
                    // empty set.
                    loaded = new TutorialState();
                }
                lock (_stateLock)
                {
                    // Load runs in the background, so names marked as seen while it was reading
                    // are merged in here rather than lost when the loaded state replaces the
                    // current one.
                    loaded.seenTutorials.UnionWith(_state.seenTutorials);
                    _state = loaded;
                }
            });
        }

        public void Save()
        {
            Task.Run(() =>
            {
                lock (_writeLock)
                {
                    try
                    {
                        TutorialState snapshot;
                        lock (_stateLock)
                        {
                            // Copies the set under the state lock, so serialization works on a
                            // stable snapshot while MarkAsSeen keeps adding names.
                            snapshot = new TutorialState { seenTutorials = new HashSet<string>(_state.seenTutorials) };
                        }
                        var persister = PersistenceHelpers.GetPersister();
                        SafeFiles.WriteToFile(_path,
                            writer => persister.SaveCustomData(writer, snapshot));
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("Problem writing tutorial data: " + e.Message);
                    }
                }
            });
        }

        public static string DetermineFilePath()
        {
            return SavingLoading.PathForSaveName("tutorials");
        }
    }
}
