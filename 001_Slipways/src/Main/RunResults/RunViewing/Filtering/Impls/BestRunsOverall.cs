/*
 * Streams runs in descending filename score, loading each one and yielding those that pass the
 * late filters, until _maxCount runs have been yielded.
 */
using System.Collections.Generic;
using System.Linq;

namespace Slipways.Main.RunResults.RunViewing.Filtering.Impls
{
    public class BestRunsOverall : IRunSelector
    {
        int _maxCount;

        public BestRunsOverall(int maxCount)
        {
            _maxCount = maxCount;
        }

        public IEnumerable<RunRecord> SelectRuns(IEnumerable<RunFilename> filenames, ICollection<IRunFilter> filters)
        {
            var returned = 0;
            foreach (var candidateFilename in filenames.OrderByDescending(rf => rf.ScorePart))
            {
                var run = RunRecord.LoadFrom(candidateFilename.ToPath());
                if (!filters.Any(f => !f.PassesLateCheck(run)))
                {
                    yield return run;
                    // The count is checked after yielding, so a _maxCount of zero or less still
                    // yields the first passing run.
                    if (++returned >= _maxCount) break;
                }
            }
        }
    }
}
