namespace Slipways.General
{
    /// <summary>
    /// Common constants of the game, imported with "using static".
    /// </summary>
    public static class C
    {
    }
}
