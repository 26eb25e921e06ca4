namespace Slipways.General.UI.BlockLists.Blocks
{
	public class BlkHVSquareButton : BlkHVBaseButton
	{
		/// <summary>
		/// Each constant's value equals its own name.
		/// </summary>
		public const string MainText = "MainText";
		public const string MainImage = "MainImage";
		public const string AltText = "AltText";
		public const string RightAnnotation = "RightAnnotation";

	}
}
