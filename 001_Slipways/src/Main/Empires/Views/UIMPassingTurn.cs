/*
 * Announces a passing turn with one banner: the year as main text, resource deltas as additional
 * text, and at most the first TurnEndInfo message as event text. The banner is built and shown in
 * OnInitialize, so AddChange calls must happen before initialization. Changes added later are not
 * shown. The banner has priority 1 and is flagged to replace banners of the same priority.
 */
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Empires.Messages;
using Slipways.Main.Things.Nodes;
using System.Collections.Generic;
using UnityEngine;
using Slipways.General.Templates;
using Slipways.General.Localizations;
using System.Linq;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Empires.Views;

[Transient]
public class UIMPassingTurn : Model
{
	public class ResourceChange
	{
		public Resource resource;
		public int delta;
	}

	public int TurnNumber { get; }
	public TurnEndInfo Info { get; }
	public IReadOnlyList<ResourceChange> ResourceChanges => _resources;

	public UIMPassingTurn(int turnNumber, TurnEndInfo info)
	{
		TurnNumber = turnNumber;
		Info = info;
	}

	private List<ResourceChange> _resources = new List<ResourceChange>();

	protected override void OnInitialize()
	{
		// Show the banner announcing the turn
		var banner = CreateBanner();
		World.Only<Messaging>().ShowBanner(banner);
	}

	private Messaging.Banner CreateBanner()
	{
		var banner = new Messaging.Banner();

		banner.MainText = Localization.L("menus.passing_year", "<size=80%>year</size> {1}", TurnNumber);

		// Add resource changes
		banner.AdditionalText = IncomeMessage();
		banner.EventText = EventMessage();

		banner.Priority = 1;
		banner.ReplaceSamePriority = true;
		return banner;
	}

	private string EventMessage()
	{
		// Take(1) stops the lazy GetMessages after the first non-null message, so later condition
		// scripts are not run. The result is empty when there are no messages.
		return Info.GetMessages().Take(1).Select(msg => "<smallcaps>" + msg).JoinToString("\n");
	}

	private string IncomeMessage()
	{
		// Deltas are separated by a 1em space; with no changes the result is an empty string.
		return IncomeStrings().JoinToString("<space=1em>");
	}

	private IEnumerable<string> IncomeStrings()
	{
		foreach (var change in ResourceChanges)
		{
			yield return ResourceText.Delta(change.resource, change.delta);
		}
	}

	/// <summary>
	/// For adding smart resource changes to the display.
	/// Automatically ignores any non-changes.
	/// </summary>
	public UIMPassingTurn AddChange(Resource resource, int delta)
	{
		// Zero deltas are dropped; returning this lets calls chain.
		if (delta == 0) return this;

		_resources.Add(new ResourceChange
		{
			resource = resource,
			delta = delta,
		});

		return this;
	}
}
