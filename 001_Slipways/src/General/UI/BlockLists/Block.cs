/*
 * Static entry points for building block lists. It creates block objects (windows, text, spaces,
 * end markers), instantiates block prefabs from Resources under "Blocks/", looks up icon sprites,
 * and holds the activation event that block lists raise.
 */
using System;
using Meve.Worlds.Events;
using Meve.Worlds.Views;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Checkboxes;
using Slipways.General.UI.Tooltips;
using Slipways.General.UserConfiguration;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Slipways.General.UI.BlockLists;

public static class Block
{
	/// <summary>
	/// "{1}" is swapped in with string.Replace, not string.Format, so SpawnUI&lt;T&gt;() with no
	/// override loads "Blocks/" plus typeof(T).Name.
	/// </summary>
	private const string ResourcePattern = "Blocks/{1}";

	#region Factory methods

	public static T SpawnUI<T>(string prefabOverride = null)
	{
		// If no prefab exists at that path, Resources.Load returns null and Instantiate rejects
		// it.
		return ((GameObject)Object.Instantiate(Resources.Load(ResourcePattern.Replace("{1}", prefabOverride ?? typeof(T).Name)))).GetComponent<T>();
	}

	public static RectOffset RectOffsetFromVector(Vector4 padding)
	{
		// The vector is read as (top, right, bottom, left). For example, (4, 8, 12, 16) gives left
		// 16, right 8, top 4, bottom 12, and the int casts drop fractions.
		return new RectOffset((int)padding.w, (int)padding.y, (int)padding.x, (int)padding.z);
	}
	
	private const string IconPath = "Blocks/BlockIcons";

	public static BWindow PlainWindow(BWindow.WindowLook look = null)
	{
		return new BWindow(null, look);
	}
	public static BWindow Window(string title, BWindow.WindowLook look = null, string additionalText = null)
	{
		return new BWindow(title, look, additionalText);
	}

	public static BText Text(string text, float? margins = null, Vector2? marginsXY = null, TextStyle style = null, TextAlignmentOptions? align = null)
	{
		return new BText(text, margins, marginsXY, null,
			style, null, null, align);
	}

	public static BSpace Space(float amount)
	{
		return new BSpace(amount);
	}

	public static BEnd End()
	{
		return new BEnd();
	}

	public static Sprite Icon(string name)
	{
		// The icon prefab is loaded again on every call and the sprite is taken from its
		// BlockIcons component.
		var go = Resources.Load<GameObject>(IconPath);
		var icons = go.GetComponent<BlockIcons>();
		return icons.Get(name);
	}
	#endregion

	#region Events
	
	public static class Events
	{
		/// <summary>
		/// Raised through HVBlockList.TriggerAction and picked up by ListenToActivations.
		/// </summary>
		public static readonly Event<object> BlockActivated = new("BlockActivated");
	}
	#endregion
}
