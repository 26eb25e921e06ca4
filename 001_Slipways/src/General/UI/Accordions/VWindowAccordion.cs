/*
 * Shows an accordion model as a list of section buttons and keeps the pressed button in step with
 * the model's selection. Setup builds the list and sends any activation that carries a section to
 * the model's ChangeSelection. It then subscribes to the model's after-changed event and syncs
 * once straight away. Each sync compares the model's selection with the one last shown, releases
 * the old button, presses the new one and relabels the buttons involved.
 */
using System.Collections.Generic;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.States.Interactions;
using UnityEngine;

namespace Slipways.General.UI.Accordions
{
	public class AccordionSection
	{
		public string Label { get; set; }
		public AccordionSection Parent { get; set; }
		public List<AccordionSection> Subsections { get; set; } = new();
	}

	[UsesPrefab("UI/VWindowAccordion")]
	public class VWindowAccordion : View<IAccordionModel>, IUIAware, IInteractionLayerMember
	{
		public RectTransform mainContainer;

		public InteractionLayer InteractionLayer => InteractionLayer.Dialogs;

		public static VWindowAccordion Spawn(ViewSystem views, IAccordionModel dataSource, BlkWindow window)
		{
			var result = views.SpawnView<VWindowAccordion>(dataSource, container: window.accordionHost);
			result.Setup();
			return result;
		}

		private void Setup()
		{
			_list = HVBlockList.Spawn(this, mainContainer, GenerateBlocks());
			_list.ListenToActivations(React, owner: this);
			
			Target.ListenTo(Model.Events.AfterChanged, WhenSourceChanges, this);
			// This first sync presses the current selection before any change event arrives.
			WhenSourceChanges();
		}

		private IEnumerable<IUIBlock> GenerateBlocks()
		{
			yield return new BGenericContainer(
				"padding", new Vector4(0, 0, 0, 0),
				"spacing", 5f
			);

			foreach (var section in Target.Sections)
			{
				yield return new BAccordionButton(section);
			}
		}

		private void React(object action)
		{
			if (action is AccordionSection section)
			{
				Target.ChangeSelection(section);
			}
		}

		private void WhenSourceChanges()
		{
			if (_shownSelected.WasNot(Target.Selected))
			{
				if (_shownSelected.Previous is { } was)
				{
					var oldBtn = _list.FindBlock<BlkHVAnimButton>(was);
					UpdateText(oldBtn, was);
					oldBtn.SetDepressed(false);
				}

				if (Target.Selected is { } now)
				{
					var newBtn = _list.FindBlock<BlkHVAnimButton>(now);
					newBtn.SetDepressed(true);
					UpdateText(newBtn, now);
				}
			}
			else
			{
				// When the selection is the same as before, only its label is refreshed, which
				// picks up a changed Label.
				var same = _list.FindBlock<BlkHVAnimButton>(Target.Selected);
				UpdateText(same, Target.Selected);
			}
		}

		private void UpdateText(BlkHVAnimButton btn, AccordionSection section)
		{
			btn.SetText("MainText", section.Label);
		}

		private HVBlockList _list;
		private Latch<AccordionSection> _shownSelected = new Latch<AccordionSection>(null);

		public UIResult Handle(UIEvent evt)
		{
			// Every UI event that reaches the window is reported as handled.
			return UIResult.Handled;
		}
	}
}
