/*
 * Yields every run that passes the late filters, ordered by descending filename, and loads each
 * file only when the caller asks for the next run.
 */
using System.Collections.Generic;
using System.Linq;

namespace Slipways.Main.RunResults.RunViewing.Filtering.Impls
{
    public class RecentRunsSelector : IRunSelector
    {
        public IEnumerable<RunRecord> SelectRuns(IEnumerable<RunFilename> filenames, ICollection<IRunFilter> filters)
        {
            foreach (var candidateFilename in filenames.OrderByDescending(rf => rf.FullName))
            {
                var run = RunRecord.LoadFrom(candidateFilename.ToPath());
                if (!filters.Any(f => !f.PassesLateCheck(run)))
                {
                    yield return run;
                }
            }
        }
    }
}
