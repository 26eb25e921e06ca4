/*
 * Declares choosing run records from run filenames using a collection of run filters.
 */
using System.Collections.Generic;

namespace Slipways.Main.RunResults.RunViewing.Filtering
{
    public interface IRunSelector
    {
        IEnumerable<RunRecord> SelectRuns(IEnumerable<RunFilename> filenames, ICollection<IRunFilter> filters);
    }
}
