/*
 * Thumbnail block that spawns a BlkThumbnail, shows the given texture in its raw image and sizes
 * its layout element from the option list before adding it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists.Blocks
{
	public class BlkThumbnail : MonoBehaviour
	{
		public RawImage mainImage;
		public LayoutElement layout;
	}
	
	public class BThumbnail : IUIBlock
	{
		public BThumbnail(Texture2D texture, params object[] options)
		{
			_texture = texture;
			_ops = new BlockOptions(options);
		}

		public void AddTo(HVBlockList list)
		{
			var blk = Block.SpawnUI<BlkThumbnail>();
			blk.mainImage.texture = _texture;
			_ops.ApplySizes(blk.layout);
			list.Add(this, blk);
		}

		private Texture2D _texture;
		private BlockOptions _ops;
	}
}
