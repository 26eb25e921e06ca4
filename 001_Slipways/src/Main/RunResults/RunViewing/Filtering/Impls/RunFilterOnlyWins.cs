/*
 * Keeps only runs whose filename marks a win; the filename alone decides, so the late check always
 * passes.
 */
namespace Slipways.Main.RunResults.RunViewing.Filtering.Impls
{
    public class RunFilterOnlyWins : IRunFilter
    {
        public bool PassesEarlyCheck(RunFilename rf)
        {
            return rf.IsWin;
        }

        public bool NeedsLateCheck()
        {
            return false;
        }

        public bool PassesLateCheck(RunRecord run)
        {
            return true;
        }
    }
}
