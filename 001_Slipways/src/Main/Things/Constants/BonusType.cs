/*
 * Distinguishes a percentage bonus, value 0, from a flat bonus, value 1.
 */
namespace Slipways.Main.Things.Constants
{
    public enum BonusType
    {
        Percentage = 0,
        Flat = 1,
    }
}
