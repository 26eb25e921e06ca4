/*
 * Keeps only runs whose filename records the given difficulty ordinal. The whole test is done on
 * the filename, so no late check is needed and the late check always passes.
 */
using Slipways.Main.Empires;

namespace Slipways.Main.RunResults.RunViewing.Filtering.Impls
{
    public class RunFilterByDifficulty : IRunFilter
    {
        int _ordinal;

        public RunFilterByDifficulty(int ordinal)
        {
            _ordinal = ordinal;
        }
        public RunFilterByDifficulty(DifficultyLevel dl) : this(dl.Ordinal) { }

        public DifficultyLevel DifficultyLevel => DifficultyLevel.FromOrdinal(_ordinal);

        public bool PassesEarlyCheck(RunFilename rf)
        {
            return rf.DifficultyOrdinal == _ordinal;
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
