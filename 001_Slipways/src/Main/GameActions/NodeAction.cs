/*
 * A node action pairs a target node with an action spec. Names, tags, icon, order and tooltip are
 * passed through to the spec, with this node supplied as the argument. Cost is layered from the
 * spec's base cost, then the global modifiers, then the node's ActionCost effects.
 * ResultWhenExecuted tracks state, so Execute and Revert must alternate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Slipways.Main.Commands;
using Slipways.Main.Things.Nodes;
using UnityEngine;
using Slipways.Main.Costs;
using Slipways.Main.Things.Nodes.Effects;
using Slipways.General.GameData;
using Meve.Worlds.Events;
using Meve.Worlds;
using Slipways.General.UI.BlockLists;

namespace Slipways.Main.GameActions {
	public class NodeAction {
		public INode Target { get; }

		public IActionSpec Spec { get; }

		/// <summary>
		/// A non-null value means executed, so a spec's Execute must return non-null for revert to
		/// work.
		/// </summary>
		public object ResultWhenExecuted { get; private set; }
		
		GlobalCostModifiers _globalCostModifiers;

		public World World => Target.World;

		public bool WasExecuted => ResultWhenExecuted != null;

		public static class Events {
			public static readonly Event<NodeAction> ActionExecuted = new("ActionExecuted");
		}

		public NodeAction(INode target, IActionSpec spec) {
			Target = target;
			Spec = spec;
			// The global modifiers are resolved once, at construction, rather than on each Cost
			// read.
			_globalCostModifiers = GlobalCostModifiers.For(this);
		}
		
		public NodeAction(INode target, string scriptedActionID) {
			Target = target;
			// The spec is looked up by ID among all scripted action specs.
			Spec = StackedDataDriven<ScriptedActionSpec>.All[scriptedActionID];
			_globalCostModifiers = GlobalCostModifiers.For(this);
		}
		

		public bool IsColonization => Spec is ColonizeActionSpec;

		public string ID => Spec.ID;

		public string TypeSpecifier => Spec.TypeSpecifier(Target);

		public string LName => Spec.LDisplayNameFor(Target);

		public string LDescription => Spec.LDescription;

		public Sprite Icon() => Spec.Icon(Target);

		public int Order => Spec.Order(Target);

		public bool IsReversible => Spec.IsReversible;

		public string LTags => Spec.LTags(Target);

		public string AnimationID => Spec.AnimationID;

		public CompoundCost Cost {
			get {
				var c = Spec.Costs(Target);
				// Each stage receives the previous stage's result: the spec's base cost, then the
				// global modifiers, then each node ActionCost effect in turn.
				c = _globalCostModifiers?.Apply(c) ?? c;
				// A node with no cached effects is treated as having no cost modifiers.
				var actionCostEffects = Target.GetCachedEffects()?.OfType<ActionCost>() ?? Enumerable.Empty<ActionCost>();
				foreach (var modifier in actionCostEffects) {
					c = modifier.Adjust(this, c);
				}
				return c;
			}
		}

		public bool DeferCosts => Spec.DeferCosts;

		public IEnumerable<NodeInfluence> Influences => Spec.DetermineInfluences(Target);
		
		public IEnumerable<IUIBlock> TooltipBlocks(Slipways.General.Permissions.Permission permission, bool pinned) => Spec.GenerateTooltipInfo(World, this, permission, pinned);

		public void Execute(ICommand command) {
			if (WasExecuted) {
				throw new InvalidOperationException("This action was already executed.");
			}

			ResultWhenExecuted = Spec.Execute(command, Target);
		}

		public void Revert() {
			if (!WasExecuted) {
				throw new InvalidOperationException("This action was not executed, cannot revert it.");
			}

			Spec.Revert(Target, ResultWhenExecuted);
			// Clearing the result lets the same action be executed again after a revert.
			ResultWhenExecuted = null;
		}

		public override string ToString() {
			// The hash code tells apart actions that share a type specifier.
			return TypeSpecifier + " #" + GetHashCode();
		}
	}
}
