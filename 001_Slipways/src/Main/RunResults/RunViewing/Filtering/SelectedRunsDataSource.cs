/*
 * Loads a whole selection of a mode's runs in one background pass. Each RequestMore rescans the
 * directory and keeps the filenames that pass every filter's early check. It hands them to the
 * IRunSelector along with only the filters that need a late check. Every run the selector returns
 * is announced, and LoadComplete false then marks the end.
 */
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Empires.Races.Perks;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Slipways.Main.RunResults.RunViewing.Filtering
{
    public class SelectedRunsDataSource : RunDataSource
    {
        string _mode;

        List<IRunFilter> _earlyFilters;
        List<IRunFilter> _lateFilters;
        IRunSelector _selector;

        public SelectedRunsDataSource(string mode, IRunSelector selector, params IRunFilter[] filters)
        {
            _mode = mode;
            _selector = selector;
            _earlyFilters = filters.ToList();
            // Every filter still takes part in the early check; this list holds only those the
            // selector must test on loaded records.
            _lateFilters = filters.Where(f => f.NeedsLateCheck()).ToList();
        }

        public override void RequestMore(int howManyToLoad)
        {
            // howManyToLoad is ignored here, and the selector alone decides how many runs come
            // back.
            Task.Run(() =>
            {
                try
                {
                    string[] paths;
                    try
                    {
                        paths = Directory.GetFiles(RunFilename.PathForMode(_mode));
                    }
                    catch (DirectoryNotFoundException)
                    {
                        paths = new string[0];
                    }

                    var candidateFilenames = paths
                        .Select(RunFilename.FromPath)
                        .Where(filename => _earlyFilters.All(f => f.PassesEarlyCheck(filename)))
                        .ToArray();

                    foreach (var run in _selector.SelectRuns(candidateFilenames, _lateFilters))
                    {
                        TriggerFromMainThread(Events.RunLoaded, run);
                    }
                    TriggerFromMainThread(Events.LoadComplete, false);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("Problem when reading runs.");
                    Debug.LogWarning(ex);
                    TriggerFromMainThread(Events.LoadComplete, false);
                }
            });
        }

        
    }
}
