using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Conds;
using System.Collections.Generic;
using System.Linq;

namespace Slipways.Main.Gamelogs;

/// GameLog contains a list of game logs and their date (timestamp),
/// where each log has an ID and other arguments.
public class GameLog : Meve.Worlds.Models.Model
{
	[Saved] private List<GameLogEntry> _entries = new();

	public IReadOnlyList<GameLogEntry> Entries => _entries;

	[Saved] public bool MockMode { get; set; }

	private GameLog() { }

	public GameLog(bool mockMode)
	{
		MockMode = mockMode;
	}


	protected override void OnCreate()
	{
		// Creating the log activates the "LogFeeder()" condition, which feeds in the events.
		World.Only<GlobalConditions>().Activate("LogFeeder()");
	}

	/// Log takes an event ID and gameplay details and creates a game log
	/// element from it
	public void Log(string eventType, IDictionary<object, object> dict)
	{
		// Keys are turned into strings with ToString; two keys with the same text make
		// ToDictionary throw.
		var d = dict.ToDictionary(kvp => kvp.Key.ToString(), kvp => kvp.Value);

		Log(eventType, d);
	}

	/// Log takes an event ID and gameplay details and creates a game log
	/// element from it
	public void Log(string eventType, Dictionary<string, object> dict)
	{
		// Mock mode drops events before the date is stamped or any command is issued.
		if (MockMode)
			return;

		// Without a Time model no date is added, and the caller's dictionary is changed when there
		// is one.
		var date = World.Any<Time>()?.Date;
		if (date != null)
			dict["date"] = date.ToString();

		var cmd = new Commands.Implicit.AddGameLogEntry(World, eventType, dict);
		// The entry is added through a command after the current batch, not straight into the
		// list.
		World.Only<CommandIssuer>().IssueAfterCurrentBatch(cmd);
	}

	public void AppendEntry(GameLogEntry entry) {
		_entries.Add(entry);
	}

	public void PopEntry()
	{
		_entries.PopLast();
	}
}
