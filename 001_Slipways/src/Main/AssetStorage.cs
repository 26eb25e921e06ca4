namespace Slipways.Main
{
    /// <summary>
    /// Imported with <c>using static</c> by map-object views (tug visuals, node selectors) for
    /// shared asset handles; none of its members are called by the code yet, so it holds none.
    /// </summary>
    public static class AssetStorage
    {
    }
}
