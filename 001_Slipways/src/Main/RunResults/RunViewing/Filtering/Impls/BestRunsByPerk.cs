/*
 * For each perk kind, finds the highest-scoring run that used it. It then builds a display list in
 * which a run chosen for several perks appears once, carrying all those perk tags. Files are
 * loaded only when they could fill a missing perk, and MergeAndTidyUp joins the entries.
 */
using Slipways.General.GameData;
using Slipways.Main.Empires.Races.Perks;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Slipways.Main.RunResults.RunViewing.Filtering.Impls
{
    public class BestRunsByPerk : IRunSelector
    {
        public IEnumerable<RunRecord> SelectRuns(IEnumerable<RunFilename> filenames, ICollection<IRunFilter> filters)
        {
            var bests = new Dictionary<PerkKind, RunRecord>();
            foreach (var candidateFilename in filenames.OrderByDescending(rf => rf.ScorePart))
            {
                // Skips a file when all of its perks already have a best, so the file is never
                // loaded. A file listing no perks is skipped too, because All holds on an empty
                // set.
                if (candidateFilename.PerksUsed().ToArray().All(p => bests.ContainsKey(p))) continue;

                var run = RunRecord.LoadFrom(candidateFilename.ToPath());
                if (filters.Any(f => !f.PassesLateCheck(run))) continue;

                foreach (var kind in candidateFilename.PerksUsed())
                {
                    if (!bests.ContainsKey(kind))
                    {
                        // One run can be stored under several perks, each copy tagged only with
                        // that perk; MergeAndTidyUp joins them back together.
                        bests[kind] = run.Tagged(new[] { kind });
                    }
                }
                // Stops early once every perk kind has a run.
                if (bests.Count == PerkKind.AllList.Count) break;
            }

            var rawRuns = bests.Values.OrderByDescending(r => r.score);
            return MergeAndTidyUp(rawRuns);
        }

        /// <summary>
        /// We do a bit of a dance to merge perk tags together and tidy them up:
        /// - If a run would produce multiple tags in a row, merge them.
        /// - If a run would produce tags for perks that are already displayed,
        ///   convert them to small tags. Unless it's also its own tag.
        /// </summary>
        IEnumerable<RunRecord> MergeAndTidyUp(IEnumerable<RunRecord> rawRuns)
        {
            var listedRuns = rawRuns.ToList();
            bool anyNew = true;
            while (anyNew)
            {
                anyNew = false;
                for (int i = 0; i < listedRuns.Count;)
                {
                    var run = listedRuns[i];
                    var nextRun = i < listedRuns.Count - 1 ? listedRuns[i + 1] : null;
                    if (nextRun?.completedOnUTC == run.completedOnUTC)
                    {
                        run = run.Tagged(run.displayTag.Concat(nextRun.displayTag));
                        listedRuns[i] = run;
                        listedRuns.RemoveAt(i + 1);
                        // After a merge, the index moves past the merged entry, so a third
                        // matching entry waits for the next pass, and anyNew repeats passes until
                        // one makes no merge. For example, adjacent A, B, C from the same run
                        // become AB and C, then ABC, then a final pass ends the loop.
                        i++;
                        anyNew = true;
                        continue;
                    }
                    else
                    {
                        var tags = run.displayTag.ToList();

                        // Adds a SmallPerkTag for each perk the run picked that is not already one
                        // of its tags or small tags.
                        foreach (var kind in run.PickedPerks.Where(p => !PerkVisibleInList(tags, p)))
                        {
                            tags.Add(new SmallPerkTag(kind));
                        }
                        run.displayTag = tags.ToArray();

                        i++;
                    }
                }
            }

            return listedRuns;
        }

        bool PerkVisibleInList(List<object> tags, PerkKind perkKind)
        {
            // Tags are held as objects, so this compares references with the perk kind.
            if (tags.Any(t => t == perkKind)) return true;
            if (tags.Any(t => t is SmallPerkTag ss && ss.Kind == perkKind)) return true;
            return false;
        }
    }

    public class SmallPerkTag
    {
        public PerkKind Kind { get; }

        public SmallPerkTag(PerkKind kind)
        {
            Kind = kind;
        }
    }
}
