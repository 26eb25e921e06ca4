/*
 * Picks the highest-scoring run for each council, up to ten councils, counting only runs that pass
 * the late filters, and returns them by score descending. Filenames are visited from highest score
 * down, so the first passing run for a council is its best. Later files for a council that is
 * already filled are never loaded.
 */
using System.Collections.Generic;
using System.Linq;

namespace Slipways.Main.RunResults.RunViewing.Filtering.Impls
{
    public class BestRunsByCouncil : IRunSelector
    {
        public IEnumerable<RunRecord> SelectRuns(IEnumerable<RunFilename> filenames, ICollection<IRunFilter> filters)
        {
            var bestRunsByCouncils = new Dictionary<string, RunRecord>();
            foreach (var candidateFilename in filenames.OrderByDescending(rf => rf.ScorePart))
            {
                var key = candidateFilename.CouncilPart;
                if (!bestRunsByCouncils.ContainsKey(key))
                {
                    var run = RunRecord.LoadFrom(candidateFilename.ToPath());
                    if (!filters.Any(f => !f.PassesLateCheck(run)))
                    {
                        bestRunsByCouncils[key] = RunRecord.LoadFrom(candidateFilename.ToPath());
                        if (bestRunsByCouncils.Count >= 10) break;
                    }
                }
            }

            return bestRunsByCouncils.Values.OrderByDescending(r => r.score);
        }
    }
}
