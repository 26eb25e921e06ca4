/*
 * Drops runs whose filename marks quirks as used; the filename alone decides, so the late check
 * always passes.
 */
namespace Slipways.Main.RunResults.RunViewing.Filtering.Impls
{
    public class RunFilterNoQuirks : IRunFilter
    {
        public bool PassesEarlyCheck(RunFilename rf)
        {
            return !rf.UsedQuirks;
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
