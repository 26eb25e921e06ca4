/*
 * Node effect that edits how a node's industry is displayed. The supplied function is wrapped so
 * each call goes through G.Scripting.RunGuarded. Its label is an empty string rather than null,
 * and its hash is 0.
 */
using System;
using Meve.Worlds.Models;
using Slipways.General;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Things.Nodes.Effects
{
	public class EditDisplayedIndustry: INodeEffect
	{
		private Func<DisplayedIndustry, DisplayedIndustry> _editFn;

		public EditDisplayedIndustry (Func<DisplayedIndustry, DisplayedIndustry> editFn) {
			_editFn = (DisplayedIndustry di) =>
				G.Scripting.RunGuarded <DisplayedIndustry> (() => editFn (di));
		}

		public DisplayedIndustry Edit (DisplayedIndustry di) => _editFn (di);
		public string ShortText => "";
		public int EffectHash => 0;
	}
}
