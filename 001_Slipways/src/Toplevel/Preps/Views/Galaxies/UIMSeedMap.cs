using DG.Tweening;
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.GameData.Seeds;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Maths;
using Slipways.General.UI.Paged;
using Slipways.Main.Scripts;
using Slipways.Rendering.Meshes;
using Slipways.Toplevel.Preps.Views.Galaxies;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Preps.Views.Galaxies {
    /// <summary>
    /// Seed map model; it spawns the map view plus the sector type glows as a secondary view.
    /// </summary>
    [SpawnsView(typeof(VSeedMap))]
    [SpawnsView(typeof(VSectorTypeGlows), isMainView: false)]
    [Transient]
    public class UIMSeedMap : Model {
        public Vector3 Position { get; private set; }
        public Vector3 Rotation { get; private set; }
        public float Size { get; private set; }
        public bool IsLockedDown { get; private set; }
        public bool ReadOnly { get; private set; }
        /// <summary>
        /// Always reads the live preparations config, so it is never out of date with the stored
        /// sector.
        /// </summary>
        public SectorSpec? Sector => World.Only<Preparations>().GameConfig.Sector;

        private UIMSeedMap() { }

        public static UIMSeedMap From(IDictionary<object, object?> dict) => ScriptHelpers
            .FillFieldsFromPythonDict(new UIMSeedMap(), dict, skipNulls: true, exceptFor: ["scenarios"]);
        
        protected override void OnInitialize() {
            // Configuration changes are re-raised as this model's change, which in turn refreshes
            // the paged UI through the next listener.
            World.Only<Preparations>().Configuration.ListenTo<Model>(Model.Events.AfterChanged, TriggerChange, this);
            ListenTo<Model>(Model.Events.AfterChanged, () => World.Only<PagedUI>().TriggerChange(), this);
        }
    }
}
