namespace Slipways.General
{
    /// <summary>
    /// Imported with "using static" by views; none of its members is called by the game, so it
    /// declares none.
    /// </summary>
    public static class LifetimeStage
    {
    }
}
