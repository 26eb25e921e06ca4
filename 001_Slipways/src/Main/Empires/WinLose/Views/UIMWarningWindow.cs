/*
 * Transient model behind a warning dialog: it auto-spawns VWarningWindow to show the
 * ScenarioResult it carries, and while it exists it asks for a paused state with map and HUD
 * interaction disabled.
 */
using Meve.Worlds.Models;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Persistence.Attributes;

namespace Slipways.Main.Empires.WinLose.Views;

[Transient]
[SpawnsView(typeof(VWarningWindow), autoSpawn: true)]
public class UIMWarningWindow : Model, IStateSource
{
	public ScenarioResult Warning { get; }

	public UIMWarningWindow(ScenarioResult warning)
	{
		Warning = warning;
	}

	public GameStateOverrides DesiredGameState()
	{
		return GameStateOverrides.Make(GameStatePriority.Paused)
			.Disable(InteractionLayer.MapObjects)
			.Disable(InteractionLayer.HUD);
	}
}
