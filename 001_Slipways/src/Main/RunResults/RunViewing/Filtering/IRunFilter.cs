namespace Slipways.Main.RunResults.RunViewing.Filtering
{
    /// <summary>
    /// A filter for recorded runs. The cheap early check runs on the filename before the record is
    /// read from disk, and the late check is made only when NeedsLateCheck returns true.
    /// </summary>
    public interface IRunFilter
    {
        /// <summary>
        /// A check that can be performed early, before the runrecord has been read off disk.
        /// </summary>
        /// <returns>Whether or not the run passes this check.</returns>
        bool PassesEarlyCheck(RunFilename rf);
        
        /// <summary>
        /// Whether or not we need to do a later check. If false, then this filter can
        /// be entirely avoided. If true, oops, <see cref="M:Slipways.Main.RunResults.RunViewing.Filtering.IRunFilter.PassesLateCheck(Slipways.Main.RunResults.RunRecord)" /> will be called.
        /// </summary>
        /// <returns>Whether or not a late check is needed.</returns>
        bool NeedsLateCheck();

        /// <summary>
        /// Performs the actual deserialization and check later on.
        /// </summary>
        /// <returns>Whether or not the loaded run passes this check.</returns>
        bool PassesLateCheck(RunRecord run);

    }
}
