/*
 * Loads a mode's runs a batch at a time in descending path order, filtering only on what filenames
 * show. The first RequestMore lists and filters the mode's directory once and keeps the remaining
 * names. Each request then loads up to the asked number on a background task, announcing each run
 * and finally LoadComplete through the base class's queue.
 */
using Meve.Extensions;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Empires.Races.Perks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Slipways.Main.RunResults.RunViewing.Filtering
{
    public class LazyRunsDataSource : RunDataSource
    {
        string _mode;

        List<IRunFilter> _earlyFilters;
        List<RunFilename> _runNames = null;

        public LazyRunsDataSource(string mode, params IRunFilter[] filters)
        {
            _mode = mode;
            _earlyFilters = filters.ToList();

            // Only early checks are applied in this class, so any filter that needs a loaded
            // record is rejected.
            if (filters.Any(f => f.NeedsLateCheck()))
            {
                throw new InvalidOperationException("Late checks not supported right now in LazyRunsDataSource.");
            }
        }

        public override void RequestMore(int howManyToLoad)
        {
            if (_runNames == null)
            {
                // Paths arrive sorted descending, so reversing leaves the list ascending, and
                // taking from its end yields the highest path first.
                _runNames = GetAllViablePaths().Reverse().ToList();
            }

            Task.Run(() =>
            {
                try
                {
                    while (howManyToLoad > 0)
                    {
                        if (_runNames.Count == 0)
                        {
                            TriggerFromMainThread(Events.LoadComplete, false);
                            return;
                        }

                        var runRecord = RunRecord.LoadFrom(_runNames.PopLast().ToPath());
                        TriggerFromMainThread(Events.RunLoaded, runRecord);

                        howManyToLoad--;
                    }
                    // A full batch reports true even if the list has just emptied; the next
                    // request then reports false at once.
                    TriggerFromMainThread(Events.LoadComplete, true);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("Problem when reading runs.");
                    Debug.LogWarning(ex);
                    // Any load error ends the batch with LoadComplete false.
                    TriggerFromMainThread(Events.LoadComplete, false);
                }
            });
        }

        IEnumerable<RunFilename> GetAllViablePaths()
        {
            string[] paths;
            try
            {
                paths = Directory.GetFiles(RunFilename.PathForMode(_mode));
                Array.Sort(paths);
                Array.Reverse(paths);
            }
            catch (DirectoryNotFoundException)
            {
                // A missing directory means no runs, so the first request completes with false
                // straight away.
                paths = new string[0];
            }

            return paths
                .Select(RunFilename.FromPath)
                .Where(filename => _earlyFilters.All(f => f.PassesEarlyCheck(filename)));

        }
    }
}
