/*
 * Supplies decorations for the preparation screens' paged menus. The paged UI calls a factory with
 * an id, and the factory spawns either a logo view or a version-string view.
 */
using System;
using Meve.Worlds.Elements;
using Meve.Worlds.Views;
using Slipways.General.UI.Paged.Decorations;
using Slipways.Toplevel.Logos;
using UnityEngine;

namespace Slipways.Toplevel.Preps
{
	public class PrepDecorations : Element<Preparations>
	{
		public const string Logo = "logo";
		public const string Version = "version";

		public IPageDecoration Create(string id)
		{
			var vs = this.Services.Get<ViewSystem>();
			if (id == Logo)
			{
				return HVSlipwaysLogo.Spawn(vs, new HVSlipwaysLogo.Settings
				{
					screenPosition = new Vector2(0.5f, 0.8f),
					size = 0.95f,
				});
			}
			else if (id == Version)
			{
				return HVVersionString.Spawn(vs);
			}
			else
			{
				// Unknown ids yield null.
				return null;
			}
		}
	}
}
