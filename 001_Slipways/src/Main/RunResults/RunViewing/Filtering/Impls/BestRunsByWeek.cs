/*
 * Keeps the highest-scoring run for each ranked week, counting only runs that pass the late
 * filters, and returns them by score descending. Files with no ranked week are ignored. Files are
 * visited from highest score down, so each week's first passing run is its best.
 */
using System.Collections.Generic;
using System.Linq;

namespace Slipways.Main.RunResults.RunViewing.Filtering.Impls
{
    public class BestRunsByWeek : IRunSelector
    {
        public IEnumerable<RunRecord> SelectRuns(IEnumerable<RunFilename> filenames, ICollection<IRunFilter> filters)
        {
            var bestRunsByWeek = new Dictionary<int, RunRecord>();
            foreach (var candidateFilename in filenames.OrderByDescending(rf => rf.ScorePart))
            {
                var key = candidateFilename.RankedWeek;
                if (key == null) continue;
                if (!bestRunsByWeek.ContainsKey(key.Value))
                {
                    var run = RunRecord.LoadFrom(candidateFilename.ToPath());
                    if (!filters.Any(f => !f.PassesLateCheck(run)))
                    {
                        bestRunsByWeek[key.Value] = RunRecord.LoadFrom(candidateFilename.ToPath());
                    }
                }
            }

            return bestRunsByWeek.Values.OrderByDescending(r => r.score);
        }
    }
}
