/*
 * Tracks odometer stats at two levels. A game-local dictionary is saved with the game, and an
 * all-time dictionary is loaded lazily from its own file. Bump sends changes through the command
 * issuer as BumpOdo, so they can be undone, and BumpOdo then calls DoBump or DoRestore. TotalValue
 * merges both levels for display. CommitToDisk folds the game-local values into the all-time ones,
 * writes the file and clears the game-local data.
 */
using System;
using System.Collections.Generic;
using Meve.Extensions;
using Meve.Files;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Newtonsoft.Json;
using Slipways.Main.Commands;
using Slipways.Main.Persistence;
using Slipways.Toplevel.Persistent;
using UnityEngine;

namespace Slipways.Main.RunResults.Odo
{
public class Odometer : Model
{
    /// <summary>
    /// Stays null until LoadFromDisk runs, and null marks that loading has not happened yet.
    /// </summary>
    private Dictionary<OdoKey, int> _globalData;

    public int TotalValue(OdoKey key)
    {
        LoadFromDisk();
        // For an Add stat, 40 saved plus 5 this game shows 45. For a Max stat, saved 12 and this
        // game 15 shows 15.
        return key.Stat.Accumulate(_globalData.GetOr(key, 0), _gameLocal.GetOr(key, 0));
    }
    
    public int GameLocalValue(OdoStat stat)
    {
        var key = stat.KeyForCurrentGame(World);
        return key is null ? 0 : _gameLocal.GetOr(key, 0);
    }

    public void Bump(OdoStat stat, int incoming)
    {
        // A zero amount issues no command at all.
        if (incoming == 0)
        {
            return;
        }

        var key = stat.KeyForCurrentGame(World);
        if (key is null)
        {
            return;
        }

        var bump = new BumpOdo(World, key, incoming);
        World.Only<CommandIssuer>().Issue(bump);
    }

    // These functions are only meant to be used by BumpOdo and Revert().
    
    internal int DoBump(OdoKey key, int incoming)
    {
        // Returns the old value instead of the new one, because BumpOdo needs it to revert.
        var previous = _gameLocal.GetOr(key, 0);
        var newValue = key.Stat.Accumulate(previous, incoming);
        _gameLocal[key] = newValue;

        return previous;
    }

    internal void DoRestore(OdoKey key, int restoreTo)
    {
        // Writes the value even for a key that had no entry before, which leaves an entry holding
        // 0.
        _gameLocal[key] = restoreTo;
    }

    [Saved]
    // ReSharper disable once RedundantDefaultMemberInitializer
    private Dictionary<OdoKey, int> _gameLocal = new Dictionary<OdoKey, int>();

    public void LoadFromDisk()
    {
        // Loading happens once per instance, and later calls do not reread the file.
        if (_globalData is not null)
            return;

        _globalData = new Dictionary<OdoKey, int>();
        
        var filePath = FilePath;
        if (!SafeFiles.FileExists(filePath))
        {
            return;
        }

        try
        {
            SafeFiles.ReadWith(filePath, contents =>
            {
                var loaded = PersistenceHelpers.GetPersister().Parse<Dictionary<OdoKey, int>>(contents);
                // A null parse result keeps the empty dictionary. A read or parse exception is
                // logged below and also leaves it empty.
                _globalData = loaded ?? _globalData;
            });
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Could not read odometer data, falling back to zeroes: {e.Message}");
        }
    }

    public void CommitToDisk()
    {
        LoadFromDisk();

        foreach (var kv in _gameLocal)
        {
            var key = kv.Key;
            var incoming = kv.Value;

            var previous = _globalData.GetOr(kv.Key, 0);
            // Each game-local value merges with its stat's own rule: Add stats sum into the
            // all-time value and Max stats keep the higher one.
            _globalData[key] = key.Stat.Accumulate(previous, incoming);
        }

        var serialized = PersistenceHelpers.GetPersister().Serialize(_globalData);
        SafeFiles.WriteToFile(FilePath, serialized);

        // Clearing after the write keeps a second commit from adding the same game's values again.
        _gameLocal.Clear();
    }

    public static string FilePath => SavingLoading.PathForSaveName("odo");
}
}
