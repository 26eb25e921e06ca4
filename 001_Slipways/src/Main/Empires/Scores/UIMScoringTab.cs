/*
 * A model with no state; its SpawnsView attribute links it to VScoringTab, which builds the
 * scoring tab.
 */
using Meve;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Huds;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Slipways.Main.Empires.Scores
{
    [Transient]
    [SpawnsView(typeof(VScoringTab))]
    public class UIMScoringTab : Model
    {
    }
}
