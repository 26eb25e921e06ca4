using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using static Slipways.General.G;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Costs;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Technologies;
using Slipways.Main.Technologies.Views;
using Slipways.Toplevel.Governing;
using Slipways.Toplevel.Preps.Views.Segments;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Preps.Views.Races
{
	/// <summary>
	/// Detail panel for one council member's race, used to review and toggle its perks before a
	/// match.
	/// </summary>
	[UsesPrefab("Preparation/VRaceDetailSelection")]
	public class VRaceDetailSelection : View<CouncilMember>
	{
		public RectTransform mainTransform;
		public RectTransform host;
		public RectTransform portraitAnchor;
		public LayoutElement layoutElement;
		
		HVBlockList _blockList;
		ViewSegments<VRaceDetailSelection> _segments;

		protected override void OnMount()
		{
			var uiModel = World.Only<UIMRaceSelection>();
			// Segments must exist before GenerateBlocks runs, because the block enumeration pulls
			// rendered blocks from them.
			_segments = new ViewSegments<VRaceDetailSelection>(this, RaceDetailSegments.All, World.Only<UIMRaceSelection>().RaceSegments);
			_blockList = HVBlockList.Spawn(this, host, GenerateBlocks());
			_blockList.ListenToActivations(React, this);
			// Segments are refreshed only after the block list is spawned, since refreshing writes
			// into that list.
			_segments.RefreshAllSegments(_blockList);

			// A missing portrait scale in the selection model falls back to 1, the prefab's own
			// size.
			HVRacePreview.Spawn(ViewSystem, new HVRacePreview.Settings
			{
				Parent = portraitAnchor,
				Race = Target.Race,
				Scale = uiModel.PortraitScale ?? 1,
				ShowRaceInfo = false
			});
			
			ResizeToConfig();
			
			// Any change to the selection model re-syncs perk button states, so toggles made
			// elsewhere show up here too.
			World.Only<UIMRaceSelection>().ListenTo<Model>(Model.Events.AfterChanged, RefreshPerkButtons, this);
			AnimateIn();
		}

		void ResizeToConfig()
		{
			// The preferred width is only overridden when the model supplies one; otherwise the
			// prefab layout stands.
			if (World.Only<UIMRaceSelection>().BlockWidth is {} width)
				layoutElement.preferredWidth = width;
		}

		IEnumerable<IUIBlock> GenerateBlocks()
		{
			// The remove button is left out when races are locked, so the player cannot deselect
			// this race.
			if (!World.Only<UIMRaceSelection>().LockRaces)
				yield return new BRaceRemoveButton();
			
			// The "window" reference id is what AnimateIn looks up, so it must stay in step with
			// that lookup.
			yield return new BWindow("", "variant", BWindow.Shaded, "reference", "window");
			foreach (var b in _segments.RenderSegments())
			{
				yield return b;
			}
		}
		
		public class BTechButton : IUIBlock
		{
			private readonly TechKind _tech;

			public BTechButton(TechKind tech)
			{
				_tech = tech;
			}

			public void AddTo(HVBlockList list)
			{
				var tb = list.ViewSystem.SpawnHeadless<BlkHVTechButton>(null, "BlkHVTechButtonUnavailable");
				tb.SetFlexibleSize(1);
				tb.SetText("MainText", _tech.LName);
				tb.SetText("Cost", _tech.Cost.Description(CostDescriptionFlags.None));
				tb.HideImage("Source");
				tb.Hide("Source");
				tb.SetAction(list, _tech);
				tb.SetTooltip(()=> Tooltip.With(TechTooltips.Offered(_tech), direction: Tooltip.Direction.Up));
				list.Add(this, tb);
			}
		}

		IEnumerable<TechKind> Level1Techs(CouncilMember member)
		{
			var governor = World.Only<IGameGovernor>();
			// The custom data key is per race, for example "potential_techs_" followed by the race
			// ID; entries that are not TechKind are dropped.
			var techs = governor.CustomData.GetAs<IList>($"potential_techs_{member.Race.ID}");

			return techs.OfType<TechKind>();
		}

		/// <summary>
		/// Actions arrive as a PerkKind for perk toggles, "remove" for deselecting, or
		/// "refresh:&lt;segmentId&gt;" to rebuild one segment.
		/// </summary>
		void React(object action)
		{
			if (action is PerkKind pk)
			{
				World.Only<UIMRaceSelection>().TogglePerk(pk);
			}
			else if (action is string s)
			{
				if (s == "remove")
				{
					World.Only<UIMRaceSelection>().DeselectRace(Target.Race);
				}
				else if (s.StartsWith("refresh:"))
				{
					var id = s.Substring("refresh:".Length);
					_segments.RefreshSegment(_blockList, id);
				}
			}
		}

		void RefreshPerkButtons()
		{
			// Buttons are looked up by their perk inside the "perk_buttons" segment; perks with no
			// button there are skipped.
			var innerList = _segments.SegmentInnerList(_blockList, "perk_buttons");
			
			foreach (var p in Target.Race.Perks)
			{
				var btn = innerList.FindBlock<BlkHVBaseButton>(p, true);
				if (btn != null)
				{
					btn.SetDepressed(Target.SelectedPerks.Contains(p));
				}
			}
		}

		public class BPerkButton : IUIBlock
		{
			private readonly PerkKind _perk;
			
			private bool _pressed;
			
			public BPerkButton(PerkKind perk, bool pressed)
			{
				this._perk = perk;
				this._pressed = pressed;
			}

			public void AddTo(HVBlockList list)
			{
				var btn = list.ViewSystem.SpawnHeadless<BlkHVBaseButton>(null, "BlkHVPerkButton");
				
				var imgName = "perk_" + _perk.ID;
				// Perks without an icon named "perk_<ID>" fall back to their short text label.
				var sprite = IconResolver.Resolve(imgName);
				if (sprite != null)
				{
					btn.SetImage("MainImage", sprite);
					btn.SetText("MainText", null);
				}
				else
				{
					btn.SetText("MainText", _perk.ShortText);
					btn.HideImage("MainImage");
				}
				
				btn.SetAction(list, _perk);
				btn.SetTooltip(()=> Tooltip.With(TooltipResolving.PerkTooltip(_perk), 360, Tooltip.Direction.Up, Vector2.down * 5));
				btn.SetCursor(General.Cursors.MouseCursor.PointyHand);
				btn.SetDepressed(_pressed);
				// The depressed image takes the race glow color at zero alpha.
				btn.imgDepressed.color = _perk.Race.Assets.glowColor.MultiplyAlpha(0);
				list.Add(this, btn);
			}
		}
		
		public class BRaceRemoveButton : IUIBlock
		{
			public void AddTo(HVBlockList list)
			{
				var btn = list.ViewSystem.SpawnHeadless<BlkHVBaseButton>(null, "BlkHVRaceRemoveButton");
				btn.SetAction(list, "remove");
				btn.SetCursor(General.Cursors.MouseCursor.PointyHand);
				list.Add(this, btn);
			}
		}

		Tween AnimateIn()
		{
			var blockWindow = _blockList.FindBlock<BlkWindow>("window");
			var rt = blockWindow.GetComponent<RectTransform>();
			var panelColor = blockWindow.transparencyPanel.color;
			
			// The window starts collapsed vertically and scales back to full height with a slight
			// overshoot.
			rt.localScale = new Vector3(1f, 0f, 1f);
			blockWindow.transparencyPanel.DoColor(panelColor, .15f, Color.white);
			return rt.DoScale(1f, .2f).SetEase(Tweening.OutOvershoot(.07f));
		}
	}
}
