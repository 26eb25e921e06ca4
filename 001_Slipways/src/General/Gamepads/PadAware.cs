using Meve.Worlds;
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Localizations;
using Slipways.General.UI.Paged;
using Slipways.General.UI.Tooltips;
using UnityEngine;

namespace Slipways.General.Gamepads
{
	[Transient]
	public class PadAware : Model, IPadAware, ITooltipped
	{
		private List<IPadAware> _children = new List<IPadAware>();
		
		public const float GamepadTooltipDelay = 0.3f;
		public virtual bool WantsDefault { get; protected set; } = true;
		protected bool _stackMember;
		
		protected List<PadInput> _inputs = new List<PadInput>();

		private IEventSource _owner;
		public IEventSource Owner => _owner;
		public IPadAware Parent { get; set; }

		public virtual IReadOnlyList<IPadAware> Children => _children;
		public virtual IReadOnlyList<PadInput> HandledInputs => _inputs;

		[CanBeNull] private RectTransform _area;
		public Transform Area => _area;

		[CanBeNull] private RectTransform _navArea;
		/// <summary>
		/// Navigation falls back to the display area when no separate one was given.
		/// </summary>
		public Transform NavArea => _navArea ?? _area;

		/// <returns>The ultimate parent of this, the root of the tree. Follows parents up to find the outermost.</returns>
		public IPadAware TopLevelAncestor {
			get {
				IPadAware current = this;
				while (current.Parent != null)
					current = current.Parent;
				return current;
			}
		}

		/// <summary>
		/// Generates all the IPadAwares that any pad input in the subtree is interested
		/// in handling, given this UIEvent.
		///
		/// Determines reachable handlers, and then yield an iterator to let code further up the tree
		/// take the first one.
		///
		/// Example:
		/// 	Consider an diagram showing
		/// 						A
		/// 					/	|	\
		/// 				 I		 B      T
		/// 				 |	    / \
		/// 				j|	   C   D
		/// 				      / \
		/// 						E   F
		/// 		
		/// 		{A, I} and {B, T}
		/// 			The Children of A is first check, then A itself as a potential target
		/// 		{I, j}
		/// 			Since I has children, I is checked first
		/// 		Depth First Search
		/// </summary>
		public virtual IEnumerable<IPadAware> InterestedInSubtree(UIEvent evt) {
			// Children are searched before this node, so the deepest interested element comes
			// first and callers taking the first result favour the most specific handler.
			foreach (var child in Children) 
				foreach (var result in child.InterestedInSubtree(evt)) 
					yield return result;
			//Although this is derived from Model, we _shouldn't_ rely on being sure it's a Model when using coding for this
			if (_inputs.Any(i => i.Matches(evt))) yield return this;
		}

		/// <summary>
		/// Unlike handler search, hints list this node's own inputs before its children's.
		/// </summary>
		public virtual IEnumerable<InputHint> HintsInSubtree() {
			foreach (var input in HandledInputs) {
				if (input.InputHint != null)
					yield return input.InputHint;
			}
			foreach (var child in Children) {
				foreach (var hint in child.HintsInSubtree())
					yield return hint;
			}
		}
			
		
		/// <param name="callback">
		/// Called when the model is about to be discarded.
		/// </param>
		public void ListenToDiscard(Action callback, IListenerOwner owner) => 
			ListenTo<Model>(Model.Events.BeforeDiscarded, callback, owner);

		public virtual UIResult Handle(UIEvent evt) {
			// Only inputs marked Global fire when this tree's root is not the top of the pad
			// stack; other matching inputs are skipped and the event is ignored.
			var isTopLevel = TopLevelAncestor == World.Only<PadStack>().Top;
			// Inputs are tried in the order they were added, and the first match decides the
			// result.
			foreach (var input in _inputs)
				if (input.Matches(evt) && (input.IsGlobal || isTopLevel)) 
					return input.Handle(evt);
			return UIResult.Ignored;
		}
			
		public static PadAware Setup(IView owner, Action<PadAware> setup) =>
			SetupModel(owner, new PadAware(), setup);

		public static PadAware Setup(IModel owner, Action<PadAware> setup) =>
			SetupModel(owner, new PadAware(), setup);

		/// <summary>
		/// Setup runs before the model is added to the world, so StackMember must be called inside
		/// the setup callback for the push to happen.
		/// </summary>
		protected static T DoSetup<T>(World world, T model, Action<T> setup) where T : PadAware {
			setup(model);
			world.Add(model);
			if (model._stackMember)
				world.Only<PadStack>().Push(model);
			return model;
		}
				
		public T Input<T>(T input) where T : PadInput {
			_inputs.Add(input);
			input.Bind(this);
			return input;
		}

		public Inputs.PadButton Button(params int[] buttonNumbers) =>
			Input(new Inputs.PadButton(buttonNumbers));

		public PadButtonUpDown ButtonUpDown(params int[] buttonNumbers) =>
			Input(new PadButtonUpDown(buttonNumbers));

		public Inputs.PadStick Stick(params int[] stickNumbers) =>
			Input(new Inputs.PadStick(stickNumbers));

		public Inputs.PadAxis Axis(params int[] axisNumbers) =>
			Input(new Inputs.PadAxis(axisNumbers));

		public PadNavigation Navigation() =>
			Input(new PadNavigation());

		public PadHoverSupport SupportsHover() =>
			Input(new PadHoverSupport());
		public void Transform(Transform t, Transform navT = null) {
			// The casts require RectTransforms; a null navT gives a null nav area.
			_area = (RectTransform) t;
			_navArea = (RectTransform) navT;
		}

		public void WantsDefaultFocus(bool wantsIt) {
			WantsDefault = wantsIt;
		}

		public void StackMember(bool isStackMember = true) {
			_stackMember = isStackMember;
		}

		public void DiscardWhenPageDeactivates([NotNull] IPage page) =>
			page.ListenTo<IPage>(PagedUI.Events.PageDeactivated, Discard, this);

		public void AddChild(IPadAware child) {
			// Adding an existing child again is a no-op, which avoids duplicate entries and a
			// second discard listener.
			if (child.Parent == this)
				return;
			// A child with another parent is only logged, not removed from the old parent, so the
			// old parent may still list it.
			if (child.Parent != null) {
				Debug.LogWarning($"This child {child} already had a different parent: {child.Parent} -> {this}.");
			}

			_children.Add(child);
			child.Parent = this;
			// When the child is discarded it detaches itself from this parent.
			child.ListenToDiscard(() => RemoveChild(child), this);
		}

		public virtual void RemoveChild(IPadAware child) {
			// Removal only applies to own children, so a stale discard listener from an earlier
			// parent does nothing.
			if (child.Parent != this)
				return;
			child.Parent = null;
			_children.Remove(child);
		}

		public virtual void ClearChildren() {
			// Iterates over a copy because RemoveChild changes the list.
			foreach (var child in _children.ToArray())
				RemoveChild(child);
		}

		public virtual Tooltip GenerateTooltip() {
			if (_owner is ITooltipped tt) {
				var generatedTooltip = tt.GenerateTooltip();
				// Empty tooltips are returned untouched, so no delay or source is set on them.
				if (generatedTooltip.IsEmpty)
					return generatedTooltip;
				// This cast requires the owner that supplies the tooltip to be a Component.
				generatedTooltip.relativeTo = (Component) tt;
				generatedTooltip.source = tt;
				// Gamepad tooltips wait at least 0.3 s; an owner delay of 0.1 becomes 0.3, while
				// 0.5 stays 0.5.
				generatedTooltip.delay = Mathf.Max(GamepadTooltipDelay, generatedTooltip.delay);
				return generatedTooltip;
			}
			return Tooltip.Empty;
		}

		public override string ToString() => $"{_owner?.ToString() ?? "null"}[PadAware]";
	}
}
