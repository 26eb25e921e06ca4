/*
 * Model that backs the statistics HUD tab; its attributes mark it as transient and as spawning a
 * VStatusTab.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.Huds;
using Slipways.General.UI.Tooltips;
using Slipways.General.UserConfiguration;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.Things.GameCameras;
using Slipways.Toplevel.Governing;
using UnityEngine;

namespace Slipways.Main.Stats
{
    /// <summary>
    /// The view reaches this model as Target: StatusPages calls TriggerChange on it after each
    /// selection, and cancel discards it.
    /// </summary>
    [Transient]
    [SpawnsView(typeof(VStatusTab))]
    public class UIMStatusTab : Model
    {

    }
}
