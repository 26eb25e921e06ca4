using System;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Things.Nodes.Effects
{
	[UsedImplicitly, Serializable]
	public class LabelEffect : INodeEffect
	{
		[JsonProperty]
		private string _shortText;

		/// <summary>
		/// The text is serialized as is; null or empty labels are passed through.
		/// </summary>
		public LabelEffect (string shortText) {
			_shortText = shortText;
		}

		public static LabelEffect With (string text) => new LabelEffect (text);
		public static LabelEffect ReplaceLabelWith (string text) => new LabelEffect ("<replace>" + text);

		public string ShortText => _shortText;
		public int EffectHash => 0;
	}
}
