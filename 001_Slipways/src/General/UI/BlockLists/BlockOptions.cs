/*
 * Holds a block's options as a string-keyed bag built from alternating key/value arguments. Typed
 * getters read it, and Apply helpers push sizes, colours, padding, spacing and alignment onto
 * Unity layout components. Because this is a struct whose dictionary is created lazily, Set on a
 * copy that still has no dictionary does not affect the original, so use the returned value.
 */
using System;
using System.Collections.Generic;
using Slipways.General.UI.LayoutExtensions;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists;

public struct BlockOptions
{
	#region Definitions

	public const string SPadding = "padding";
	public const string SSpacing = "spacing";
	public const string SText = "text";
	public const string SBackground = "background";
	public const string SWidth = "width";
	public const string SHeight = "height";
	public const string SRemoveWidth = "freeWidth";
	public const string SRemoveHeight = "freeHeight";
	public const string SLockWidth = "lockWidth";
	public const string SLockHeight = "lockHeight";
	/// <summary>
	/// -1 leaves a LayoutElement size property unused. A negative width or height option is instead
	/// read as a flexible weight.
	/// </summary>
	public const float SizeFlexible = -1;

	#endregion

	/// <summary>
	/// Null when the list was empty, and every lookup treats null as "no options".
	/// </summary>
	private Dictionary<string, object> _options;

	public BlockOptions(object[] optionList)
	{
		// An odd count means some key has no value.
		if ((optionList.Length & 1) != 0)
		{
			throw new ArgumentException("The option list must consist of matching pairs of key, value.");
		}

		if (optionList.Length == 0)
		{
			_options = null;
			return;
		}

		var dict = new Dictionary<string, object>();
		for (var i = 0; i < optionList.Length; i += 2)
		{
			if (optionList[i] is not string key)
			{
				throw new ArgumentException($"Option keys must be strings, found a {optionList[i]}.");
			}

			var value = optionList[i + 1];
			// Null values are dropped, so Has reports false for them. Duplicate keys keep the last
			// value.
			if (value == null)
			{
				continue;
			}

			dict[key] = value;
		}

		_options = dict;
	}
	#region Get

	public T Get<T>(string key)
	{
		object value = null;
		_options?.TryGetValue(key, out value);
		// A boxed int cannot be unboxed straight to float, so ints are converted when a float is
		// requested. GetOr does no such conversion.
		if (value is int i)
		{
			if (typeof(T) == typeof(float) || typeof(T) == typeof(float?))
			{
				value = (float)i;
			}
		}
		if (value == null)
		{
			return default;
		}
		return (T)value;
	}
	
	public T GetOr<T>(string key, T defaultValue)
	{
		object value = null;
		if (_options?.TryGetValue(key, out value) ?? false)
		{
			return (T)value;
		}
		return defaultValue;
	}

	public string GetTemplated(string key, string defaultValue = null, TextStyle style = null)
	{
		var value = GetOr(key, defaultValue);
		// Template processing runs before the style is applied.
		value = G.Templating.ProcessString(value);
		value = style?.Apply(value) ?? value;
		return value;
	}
	#endregion
	
	#region Set

	public BlockOptions Set<T>(string key, T value)
	{
		_options ??= new Dictionary<string, object>();
		_options[key] = value;
		// Returns a copy of this struct for chaining.
		return this;
	}
	
	public BlockOptions SetIfMissing<T>(string key, T value)
	{
		if (!Has(key))
		{
			Set(key, value);
		}
		return this;
	}
	#endregion

	#region Logical checks

	public void IfSet<T>(string key, Action<T> action)
	{
		if (Has(key))
		{
			action(Get<T>(key));
		}
	}
	public bool Has(string key) => _options?.ContainsKey(key) ?? false;
	
	#endregion

	public Vector4? Padding() => Get<Vector4?>(SPadding);

	public float? Spacing() => Get<float?>(SSpacing);
	
	public string Text() => Get<string>(SText);

	/// <summary>
	/// A missing key yields default(Color), with all channels zero, wrapped as a non-null value.
	/// </summary>
	public Color? BG() => Get<Color>(SBackground);
	
	public float? Width() => Get<float?>(SWidth);
	public float? Height() => Get<float?>(SHeight);
	public bool WidthRemoved() => Get<bool>(SRemoveWidth);
	public bool HeightRemoved() => Get<bool>(SRemoveHeight);
	public bool LockWidth() => Get<bool>(SLockWidth);
	public bool LockHeight() => Get<bool>(SLockHeight);

	public void ApplySizes(LayoutElement element)
	{
		ApplyWidth(element);
		ApplyHeight(element);
	}
	
	public void ApplyWidth(LayoutElement element)
	{
		// Positive sizes are fixed and negative ones are weights. Width 120 gives preferred 120
		// and flexible -1, while width -2 gives flexible 2 and preferred -1. The free and lock
		// flags are applied afterwards and override the size.
		var size = Width();
		if (size.HasValue)
		{
			var pr = size.GetValueOrDefault();
			if (pr < 0)
			{
				element.flexibleWidth = -pr;
				element.preferredWidth = SizeFlexible;
			}
			else
			{
				element.preferredWidth = pr;
				element.flexibleWidth = SizeFlexible;
			}
		}

		if (WidthRemoved())
		{
			element.preferredWidth = SizeFlexible;
			element.flexibleWidth = SizeFlexible;
		}
		
		if (LockWidth())
		{
			element.flexibleWidth = 0;
		}
	}
	
	public void ApplyHeight(LayoutElement element)
	{
		// Height follows the same rules as ApplyWidth. For example, -3 gives flexibleHeight 3.
		var size = Height();
		if (size.HasValue)
		{
			var pr = size.GetValueOrDefault();
			if (pr < 0)
			{
				element.flexibleHeight = -pr;
				element.preferredHeight = SizeFlexible;
			}
			else
			{
				element.preferredHeight = pr;
				element.flexibleHeight = SizeFlexible;
			}
		}

		if (HeightRemoved())
		{
			element.preferredHeight = SizeFlexible;
			element.flexibleHeight = SizeFlexible;
		}
		
		if (LockHeight())
		{
			element.flexibleHeight = 0;
		}
	}
	
	public void ApplyColor(string key, Graphic graphic)
	{
		// A stored Color unboxes to Color?, and a null graphic is skipped.
		if (Get<Color?>(key) is { } color)
		{
			if (graphic != null)
			{
				graphic.color = color;
			}
		}
	}

	public void ApplyBG(Graphic graphic)
	{
		ApplyColor(SBackground, graphic);
	}
	
	public void ApplyPadding(LayoutGroup group)
	{
		if (Padding() is { } padding)
		{
			// Uses the same (top, right, bottom, left) order as Block.RectOffsetFromVector.
			group.padding = new RectOffset(
				(int)padding.w,
				(int)padding.y,
				(int)padding.x,
				(int)padding.z);
		}
	}
	
	public void ApplySpacing(ExtendedHOrVLayoutGroup group)
	{
		if (Spacing() is { } value)
		{
			group.spacing = value;
		}
	}

	public void ApplyAlignment(ExtendedHOrVLayoutGroup group)
	{
		// This key has no named constant.
		if (Get<TextAnchor?>("alignment") is { } pos)
		{
			group.childAlignment = pos;
		}
	}
}
