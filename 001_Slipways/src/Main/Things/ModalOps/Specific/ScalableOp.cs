using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Views;
using Slipways.Main.Commands;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;
using UnityEngine;

namespace Slipways.Main.Things.ModalOps.Specific
{
	/// <summary>
	/// Modal operation that lets a player pick an integer on a slider and apply a scripted change
	/// to one node; the script can undo it.
	/// </summary>
	[Transient]
	[SpawnsView(typeof(VScalableOp), true)]
	public class ScalableOp : ModalOperation
	{
		/// <summary>
		/// Scripted rules object; its methods are bound into RulesAccess during initialization.
		/// </summary>
		object _pyRules;
			
		public class RulesAccess
		{
			/// <param name="node">The node whose value needs to be modified.</param>
			/// <value>LocalizedString describing the option's name.</value>
			public Func<INode, LocalizedString> title;
			
			/// <param name="node">The node whose value needs to be modified.</param>
			/// <value>LocalizedString describing the change we are making.</value>
			public Func<INode, LocalizedString> explanation;
			
			/// <param name="node">The node with the value that needs to be modified.</param>
			/// <value>LocalizedString for the text on a button to confirm the change.</value>
			public Func<INode, LocalizedString> buttonText;

			/// <param name="node">The node with the value that needs to be modified.</param>
			/// <value>A list holding the minimum, maximum and initial quantity.</value>
			public Func<INode, IList> values;
			
			/// <param name="node">The node for which the rule is being controlled.</param>
			/// <param name="value">A possible value that the rule may be applied with.</param>
			/// <value>LocalizedString describing the action the rule would
			/// produce if we picked that value.</value>
			public Func<INode, int, LocalizedString> description;
			
			/// <param name="node">The node for which the rule is being applied.</param>
			/// <param name="value">The value of the quantity you've chosen.</param>
			/// <value>An access object that the rule uses to store
			/// anything it may need in order to revert its result. This object will be
			/// provided in <see cref="revert"/> later.</value>
			public Func<INode, int, object> apply;

			/// <param name="memento">The value that was returned by <see cref="apply"/>.</param>
			public Action<object> revert;
		}
		

		public RulesAccess Rules { get; private set; }
		
		public INode Node { get; }

		public ScalableOp(Command startingCommand, INode node, object scriptedRules) : base(startingCommand)
		{
			this.Node = node;
			_pyRules = scriptedRules;
		}

		protected override void OnInitialize()
		{
			// Rules stays null until initialization, so Apply and the view must not run before
			// then.
			Rules = Services.Get<ScriptingService>().SetupMethodAccess<RulesAccess>(new RulesAccess(), _pyRules);
		}

		public void Apply(int value)
		{
			// The memento returned by the script is captured so the revert function can hand it
			// back unchanged.
			var memento = Rules.apply(Node, value);
			var completion = new Completion()
			{
				changedNodes = new[] { Node },
				revertFn = () =>
				{
					Rules.revert(memento);
					// Revert reports the same node as changed, so it gets refreshed after undoing.
					return new[] { Node };
				}
			};
			
			Complete(completion);
		}

		protected override LocalizedString UIExplanationText => null;
	}

	[NoPrefab]
	public class VScalableOp : Meve.Worlds.Views.View<ScalableOp>
	{
		UIMPopup _popup;
		
		public override Transform DetermineHost()
		{
			return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
		}

		protected override void OnMount()
		{
			var view = Target.Node.NodeView;
			_popup = World.Add(new UIMPopup(
				GenerateBlocks(Target.Rules), 
				new UIMPopup.Settings() { width =  300 , suppressTooltips = true}));
			// The popup floats above the node at one and a half times its object radius, clearing
			// the model.
			_popup.StickTo(Target.Node.NodeView, Vector3.up * (view.ObjectRadius * 1.5f));
			_popup.OnAction(ApplyAction);
			// The pad's B dismisses the popup as Escape does, which cancels the operation.
			PadNavGroup.Setup(this, png => png.Button(PadBtn.Cancel).Hint("cancel", HintPriority.Cancel).Do(_popup.Dismiss));
		}

		List<IUIBlock> GenerateBlocks(ScalableOp.RulesAccess rules)
		{
			var result = new List<IUIBlock>()
			{
				Block.Window(rules.title(Target.Node))
			};
			var formattedText = TextStyle.NodeInfo.Apply(rules.explanation(Target.Node));
			result.Add(Block.Text(formattedText));

			// The script must return at least three integers in order: minimum, maximum, initial;
			// fewer throws here.
			var values = rules.values(Target.Node).Cast<int>().ToArray();
			var (minimum, maximum, initial) = (values[0], values[1], values[2]);
			
			var settingsForBSlider = new BSlider.Settings()
			{
				initial = initial,
				minimum = minimum,
				maximum = maximum,
				referenceId = "scaleValue",
				descriptionFn = currentValue => rules.description(Target.Node, currentValue)
			};
			result.Add(new BSlider(settingsForBSlider));

			var buttonPanel = BButtonPanel.Make().Button("apply", 120, rules.buttonText(Target.Node));
			result.Add(buttonPanel);
			return result;
		}

		void ApplyAction(object action)
		{
			// Actions arriving after the operation was discarded or destroyed are ignored, to
			// avoid applying twice.
			if (Target.WasDiscarded || Target.ModelState == Meve.Worlds.Models.ModelState.Discarded)
				return;
			
			if (action is string s && s == "apply")
			{
				var slider = _popup.BlockList.FindBlock<BlkSlider>("scaleValue");
				Target.Apply(slider.CurrentValue);
			}
			else if (action == null)
			{
				Target.Cancel();
			}
		}
	}
}
