/*
 * Drops runs whose filename marks a known seed; the filename alone decides, so the late check
 * always passes.
 */
namespace Slipways.Main.RunResults.RunViewing.Filtering.Impls
{
    public class RunFilterNoKnown : IRunFilter
    {
        public bool PassesEarlyCheck(RunFilename rf)
        {
            return !rf.IsKnownSeed;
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
