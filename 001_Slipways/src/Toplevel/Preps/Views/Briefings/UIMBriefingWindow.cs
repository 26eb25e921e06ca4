/*
 * A transient model that holds the briefing contents and spawns VBriefingWindow, and that asks for
 * a paused game state with all actions disabled and saving blocked.
 */
using System.Collections;
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.States;

namespace Slipways.Toplevel.Preps.Views.Briefings;

[Transient]
[SpawnsView(typeof(VBriefingWindow))]
public class UIMBriefingWindow : Model, IStateSource
{
	public IList Contents { get; }
	public bool DuringGameLoad { get; set; }

	public UIMBriefingWindow(IList contents, bool duringGameLoad)
	{
		Contents = contents;
		DuringGameLoad = duringGameLoad;
	}

	public GameStateOverrides DesiredGameState() => GameStateOverrides
		.Make(GameStatePriority.Paused)
		.DisableAllActions()
		.BlockSaving();
}
