/*
 * Compares a before and after snapshot of the empire to build messages for the end-of-turn banner.
 * GrabPreState and GrabPostState must both run before GetMessages is enumerated, because it reads
 * both snapshots. Messages come first from each global condition that offers a turn_end_message
 * script, then a new-technology notice if the number of inventable technologies went up.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds;
using Slipways.General.GameData;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Things;
using Slipways.Main.Things.Nodes;
using UnityEngine;
using Slipways.Main.Empires.Messages;
using Slipways.Main.Technologies;
using static Slipways.General.G;
using Slipways.General.Localizations;
using System;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Empires.Views;

public class TurnEndInfo
{
	public class RelevantState
	{
		public int inventableTechs;
	}

	private readonly World _world;

	private RelevantState _pre;
	private RelevantState _post;

	public TurnEndInfo(World world)
	{
		_world = world;
	}

	public IEnumerable<string> GetMessages()
	{
		// Lazy: a condition's script runs only when the caller pulls that far. Each script is run
		// guarded, and its null results are dropped.
		var msgs = _world
			.Only<GlobalConditions>()
			.Supporting("turn_end_message")
			.Select(gc => gc.GetMethod<Func<string>>("turn_end_message"))
			.Select(m => Scripting.RunGuarded(m, null))
			.NotNull();
		foreach (string msg in msgs)
		{
			yield return msg;
		}

		// Only an increase counts; 2 before and 3 after yields the notice, while 3 before and 2
		// after yields nothing.
		if (_post.inventableTechs > _pre.inventableTechs)
		{
			string str = Localization.L("message.new_technology", "New technology available");
			yield return str.WithColor(Resource.Science.TextColor.TintWhite(0.1f));
		}
	}

	public void GrabPreState()
	{
		_pre = GrabState();
	}

	public void GrabPostState()
	{
		_post = GrabState();
	}

	/// <summary>
	/// Grabs only useful, changeable values.
	/// Anything that's predetermined isn't grabbed.
	/// </summary>
	private RelevantState GrabState()
	{
		var emp = _world.Only<Empire>();
				
		// Counts unlocked technologies that can be invented right now.
		int inventableCount = emp.Technology.AllUnlocked.Count(tech => tech.CanBeInvented());

		return new RelevantState
		{
			inventableTechs = inventableCount,
		};
	}

}
