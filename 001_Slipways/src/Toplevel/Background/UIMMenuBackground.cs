using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using UnityEngine;

namespace Slipways.Toplevel.Background;

/// <summary>
/// Transient model that holds the menu background camera and preset for its view.
/// </summary>
[Transient, SpawnsView(typeof(VMenuBackground))]
public class UIMMenuBackground : Model
{
	public Camera Camera { get; }
	public string Preset { get; private set; } = "main";

	public UIMMenuBackground(Camera camera)
	{
		Camera = camera;
	}

	/// <summary>
	/// Change the preset and notify the view of the change.
	/// </summary>
	public void ChangePreset(string presetName)
	{
		Preset = presetName;
		// Setting Preset alone does not update the view; the change notification is what refreshes
		// it.
		TriggerChange();
	}
	
	/// <summary>
	/// Notify the view of a change so it refreshes the current preset.
	/// </summary>
	public void Refresh()
	{
		TriggerChange();
	}
}
