namespace Slipways.Rendering {
	/// <summary>
	/// Constants corresponding to Unity render layers that this game uses.
	/// </summary>
	public static class RenderLayers {
		/// <summary>
		/// The default render layer.
		/// </summary>
		public const int Default = 0;
		/// <summary>
		/// Closeup stuff (like worker animations).
		/// </summary>
		public const int Closeup = 9;
		/// <summary>
		/// Render layer whose value lies between Closeup and ThreeDUI; it is named for drawing both
		/// closeup and default content.
		/// </summary>
		public const int CloseupAndDefault = 10;
		/// <summary>
		/// 3D UI, like arrows, sprites, sometimes animations, esp. if bloomed (and game icons)
		/// </summary>
		public const int ThreeDUI = 12;
	}
}
