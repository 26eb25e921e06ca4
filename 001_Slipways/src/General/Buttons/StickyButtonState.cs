/*
 * Four states a sticky button can be in: Neutral, Hovered, Depressed or Disabled.
 */
namespace Slipways.General.Buttons
{
	public enum StickyButtonState
	{
		Neutral,
		Hovered,
		Depressed,
		Disabled
	}
}
