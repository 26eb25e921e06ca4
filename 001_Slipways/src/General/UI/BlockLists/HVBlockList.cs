/*
 * Builds UI from blocks by letting each block add itself. A stack of RectTransforms lets blocks
 * open nested containers (DrillDown) and close them (EscapeUp), and new components always go into
 * the container on top. Components with a non-null ReferenceId are indexed for FindBlock, child
 * views are discarded with the list, and TriggerAction raises the shared BlockActivated event.
 */
using System;
using System.Collections.Generic;
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Views;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.LayoutExtensions;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists;

public class HVBlockList : HeadlessView
{
	#region Basics

	/// <summary>
	/// initialContainer sits at the bottom once Setup has run, so Setup must come before any block
	/// is added.
	/// </summary>
	private Stack<RectTransform> _containers = new();
	public RectTransform initialContainer;
	public VGroup vGroup;
	public RectTransform Contents => initialContainer;

	public static HVBlockList Spawn(View owner, RectTransform parent, IEnumerable<IUIBlock> blocks)
	{
		var hv = owner.ViewSystem.SpawnHeadless<HVBlockList>(parent);

		// The list is discarded together with its owner.
		owner.ListenTo(View.Events.AfterViewDiscarded, () => { hv.Discard(false); }, hv);
		hv.Setup(blocks);
		
		return hv;
	}

	public void Setup(IEnumerable<IUIBlock> blocks)
	{
		_containers.Push(initialContainer);
		blocks.ForEach(block => block.AddTo(this));
	}

	#endregion

	#region Findable Components

	private Dictionary<object, IFindableComponent> _findableComponents = new();

	public T FindBlock<T>(object reference, bool allowMissing = false) where T : class
	{
		if (_findableComponents.ContainsKey(reference))
		{
			// Throws InvalidCastException if the stored component is not a T.
			return (T)_findableComponents[reference];
		}

		if (allowMissing)
		{
			return default;
		}
		
		throw new KeyNotFoundException($"No block found for reference '{reference}'");
	}

	public IEnumerable<T> FindAllBlocks<T>() where T : class
	{
		foreach (var c in _findableComponents.Values)
		{
			if (c is T t)
			{
				yield return t;
			}
		}
	}
	#endregion

	#region Events
	
	public void ListenToActivations(Action<object> listener, IListenerOwner owner)
	{
		ListenTo(Block.Events.BlockActivated, listener, owner);
	}
	#endregion

	#region List spawning
	public void Add(IUIBlock block, Component component)
	{
		var rt = component.GetComponent<RectTransform>();
		rt.SetParent(CurrentContainer, false);
		// This marker is what PrecedingBlock searches for.
		rt.gameObject.AddComponent<DVBlockReference>().sourceBlock = block;
		
		// Automatic view cleanup
		if (component is View v)
		{
			ListenTo(View.Events.AfterViewDiscarded, () => { v.Discard(false); }, v);
		}

		// Add named or grouped fillable logic
		if (component is IFindableComponent findable)
		{
			var id = findable.ReferenceId;
			if (id != null)
			{ 
				// A repeated id replaces the earlier component.
				_findableComponents[id] = findable;
			}
		}
	}

	public void AddSpace(IUIBlock block, float amount)
	{
		var parent = CurrentContainer;
		
		var spacer = new GameObject("Spacer");
		spacer.transform.SetParent(parent, false);
		var le = spacer.AddComponent<LayoutElement>();
		// The spacer has zero height, and its gap comes from the CustomSpacing component.
		le.minHeight = le.preferredHeight = 0;

		var ls = spacer.AddComponent<CustomSpacing>();
		ls.spacingBefore = amount;
	}
	#endregion
	
	#region Nesting control

	public void EscapeUp()
	{
		// The pop happens before the check, so an unmatched End leaves the stack empty before the
		// exception is thrown.
		_containers.Pop();
		if (_containers.Count == 0)
		{
			throw new InvalidOperationException("Popped the initial container off the stack.");
		}
	}

	public void DrillDown(Component comp)
	{
		DrillDown(comp.GetComponent<RectTransform>());
	}
	
	public void DrillDown(RectTransform newContainer)
	{
		_containers.Push(newContainer);
	}

	public void TriggerAction(object action)
	{
		Trigger(Block.Events.BlockActivated, action);
	}

	/// <summary>
	/// 0 at top level, and 1 inside one DrillDown.
	/// </summary>
	public int NestingLevel => _containers.Count - 1;
	public RectTransform CurrentContainer => _containers.Peek();

	public IUIBlock PrecedingBlock
	{
		get
		{
			var container = CurrentContainer;
			// Scans the current container from its last child, skipping children without a block
			// marker such as spacers. Returns null if none carry one.
			for (int i = container.childCount - 1; i >= 0; i--)
			{
				var child = container.GetChild(i).GetComponent<RectTransform>();
				var blockRef = child.GetComponent<DVBlockReference>();
				if (blockRef != null) return blockRef.sourceBlock;
			}
			return null;
		}
	}
	#endregion
}
