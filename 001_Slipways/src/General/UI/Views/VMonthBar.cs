using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Meve.Async;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.Main.Costs;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Triggers;

namespace Slipways.General.UI.Views;

/// <summary>
/// The list of months under the turn button, indicating time used, exceeding, and unused.
/// </summary>
public class VMonthBar : View<Empire>
{
	/// <summary>
	/// For each state, the color its blocks should have.
	/// </summary>
	[System.Serializable]
	public class BlockColor
	{
		public BlockState key;
		public Color color;
	}

	/// <summary>
	/// One month block can have the colors for these states.
	/// </summary>
	public enum BlockState
	{
		Invisible,
		Visible,
		ProjectedToBeUsed,
		ProjectedSkip
	}
	
	/// <summary>
	/// For each block state, what color should the block have.
	/// </summary>
	public BlockColor[] blockColors;
	
	/// <summary>
	/// The distance between two blocks, in canvas units.
	/// </summary>
	public float spacing;
	
	/// <summary>
	/// Height of each block, in canvas units.
	/// </summary>
	public float blockHeight;
	
	/// <summary>
	/// The place where blocks should go.
	/// </summary>
	public RectTransform blockHost;
	
	/// <summary>
	/// A prefab with a <see cref="DVMonthBlock"/> on its root.
	/// </summary>
	public GameObject blockPrefab;

	/// <summary>
	/// Highlight on the turn button, shown when the projected time cost uses up the remaining months.
	/// </summary>
	public Image turnButtonHighlight;

	/// <summary>
	/// The color of the turn button highlight when it is shown.
	/// </summary>
	public Color turnButtonHighlightColor;

	private readonly List<DVMonthBlock> _blocks = new();
	private Latch<DisplayedState> _shown = new DisplayedState { available = 0, projected = 0 };

	private Dictionary<BlockState, Color> _colorMap;

	/// <inheritdoc />
	protected override void OnMount()
	{
		// Duplicate keys in blockColors make ToDictionary throw; a missing state makes later
		// lookups throw.
		_colorMap = blockColors.ToDictionary(bc => bc.key, bc => bc.color);
		RefreshBlockState();
		// Besides time changes, any cost reporter changing, appearing or being discarded can move
		// the projection, so all of them trigger a refresh.
		Target.Time.ListenTo(Model.Events.AfterChanged, RefreshBlockState, this);
		var cost = EventSelector.ThingsOfType<IReportsCost>();
		World.EventSystem.ListenTo<IReportsCost>(cost, ReportsCost.Events.CostsChanged, this, RefreshBlockState);
		World.EventSystem.ListenTo<Model>(cost, Model.Events.AfterFullyInitialized, this, RefreshBlockState);
		World.EventSystem.ListenTo<Model>(cost, Model.Events.AfterDiscarded, this, RefreshBlockState);
		// The 500 is passed as a priority to RespondTo; reverted actions and new techs can change
		// time and costs without the events above.
		World.Only<Triggering>().RespondTo(Trigger.ActionReverted, _ => RefreshBlockState(), this, 500);
		World.Only<Triggering>().RespondTo(Trigger.TechInvented, _ => RefreshBlockState(), this, 500);
	}

	private void SetupBlocks()
	{
		blockHost.DestroyAllChildren();
		_blocks.Clear();
		int months = Target.Time.MonthsPerYear;
		// Splits the host width into equal blocks with spacing between. Example: width 230,
		// spacing 10, 12 months gives (230 - 110)/12 = 10 per block.
		float blockWidth = (blockHost.rect.width - spacing * (months - 1)) / months;
		float stepSize = blockWidth + spacing;

		float position = 0;
		for (int i = 0; i < months; i++)
		{
			var block = Instantiate(blockPrefab, blockHost, false)
				.GetComponent<DVMonthBlock>();
			block.mainTransform.sizeDelta = new Vector2(blockWidth, blockHeight);
			block.mainTransform.anchoredPosition = new Vector2(position, 0);
			block.SnapTo(_colorMap[BlockState.Invisible]);
			_blocks.Add(block);
			// Blocks are laid out right to left from the host's origin, so index 0 is the
			// rightmost block.
			position -= stepSize;
		}
	}

	private struct DisplayedState
	{
		public int available;
		public int projected;
	}

	private void RefreshBlockState()
	{
		bool recreated = false;
		// Blocks are rebuilt only when the month count changes, including the first call when the
		// list is empty.
		if (Target.Time.MonthsPerYear != _blocks.Count)
		{
			SetupBlocks();
			recreated = true;
		}
		int blockIndex = 0;
		var newInfo = new DisplayedState { available = Target.Time.MonthsUntilEndOfTurn, projected = TimeCostProjection() };
		// Compares against the last displayed state, so nothing animates when neither value
		// changed.
		if (_shown.WasNot(newInfo))
		{
			foreach (var item in _blocks)
			{
				var shownState = DetermineState(blockIndex, newInfo.available, newInfo.projected);
				// Fresh blocks snap so they do not animate in from the invisible color.
				if (recreated) item.SnapTo(_colorMap[shownState]);
				else item.AnimateTo(_colorMap[shownState]);
				blockIndex++;
			}

			// A projection of 100 or more is treated as a skip and does not light the turn button
			// highlight.
			Color highlightColor = newInfo.projected >= newInfo.available && newInfo.projected < 100
				? turnButtonHighlightColor
				: new(1,1,1,0);

			// Stops a pending highlight fade without completing it, so the new fade starts from
			// the current color.
			DOTween.Kill(this, false);
			if (turnButtonHighlight.color != highlightColor)
				turnButtonHighlight.DoColor(highlightColor, 0.15f).SetDelay(0.05f).SetId(this);

		}


	}

	private int TimeCostProjection()
	{
		try
		{
			return World.All<IReportsCost>()
				.SelectMany(irc => irc.GetReportedCosts())
				.OfType<TimeCost>()
				.MaxByOrDefault(tc => tc.Months)?.Months ?? 0;
		}
		catch (System.Exception e)
		{
			// A failing cost reporter is logged and counted as no projection so the bar still
			// refreshes.
			Debug.LogWarning(e);
			return 0;
		}
	}

	private BlockState DetermineState(int blockIndex, int available, int projected)
	{
		// The color index after which blocks show the waste color
		int invisibiltyStart = available;
		// The color index before which blocks show the fully empty color
		int usageStart = available - projected;
		// The color to be used after AvailableMonths has been used up--blocks
		// after this index are shown in the given color
		var usageColor = projected >= 100 ? BlockState.ProjectedSkip : BlockState.ProjectedToBeUsed;

		// Example: available 5, projected 2 puts indexes 5 and up as invisible, 3 and 4 as
		// projected use, 0 to 2 as visible.
		if (blockIndex >= invisibiltyStart) return BlockState.Invisible;
		// When projected exceeds available, usageStart is negative and every remaining block shows
		// the usage color.
		if (blockIndex >= usageStart) return usageColor;
		return BlockState.Visible;
	}
}
