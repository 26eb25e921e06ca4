namespace Slipways.General
{
    /// <summary>
    /// Stages in the life of a view, imported with "using static".
    /// </summary>
    public static class LifetimeStage
    {
    }
}
