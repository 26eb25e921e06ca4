/*
 * Keeps the highest-scoring run for each mission ID, counting only runs that pass the late
 * filters, and returns them by score descending. Filenames are visited from highest score down, so
 * a mission's first passing run wins and its later files are never loaded.
 */
using System.Collections.Generic;
using System.Linq;

namespace Slipways.Main.RunResults.RunViewing.Filtering.Impls
{
    public class BestRunsByMission : IRunSelector
    {
        public IEnumerable<RunRecord> SelectRuns(IEnumerable<RunFilename> filenames, ICollection<IRunFilter> filters)
        {
            var bestRunsByMission = new Dictionary<string, RunRecord>();
            foreach (var candidateFilename in filenames.OrderByDescending(rf => rf.ScorePart))
            {
                var key = candidateFilename.MissionID;
                if (!bestRunsByMission.ContainsKey(key))
                {
                    var run = RunRecord.LoadFrom(candidateFilename.ToPath());
                    // An empty filter list lets every run through.
                    if (!filters.Any(f => !f.PassesLateCheck(run)))
                    {
                        bestRunsByMission[key] = RunRecord.LoadFrom(candidateFilename.ToPath());
                    }
                }
            }

            return bestRunsByMission.Values.OrderByDescending(r => r.score);
        }
    }
}
