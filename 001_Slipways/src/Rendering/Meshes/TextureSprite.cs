using UnityEngine;

namespace Slipways.Rendering.Meshes {
	/// <summary>
	/// The UV coordinates for a sprite on a texture.
	/// </summary>
	public struct TextureSprite {
		/// <summary>
		/// The coordinates of the center of the sprite on the texture, in terms of pixels and in terms of the coordinate system in which the left edge of the texture is X == 0 and the bottom edge of the texture is Y == 0.
		/// </summary>
		public Vector2 center;
		/// <summary>
		/// The size of the sprite on the texture, in terms of pixels.
		/// </summary>
		public Vector2 size;
	}
}
