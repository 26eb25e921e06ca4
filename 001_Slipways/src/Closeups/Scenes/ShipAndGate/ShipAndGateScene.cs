/*
 * Builds and runs the ship-and-gate closeup. A new world gets a state stack and the gate taken
 * from the scene layout. Finishing up spawns stardust and a nebula and starts two looping sounds,
 * keeping the engine loop's handle. Each frame the engine loop fades by how close the nearest
 * unpunched ship is to the gate, and pressing S spawns a ship 14 units along the gate's forward
 * axis.
 */
using System.Collections.Generic;
using System.Linq;
using Slipways.General.Audio;
using Slipways.Main.States;
using Slipways.Closeups.Scenes.ShipAndGate.Models;
using Slipways.Closeups.Scenes.ShipAndGate.Views;
using Slipways.Main.Things.Stardusts;
using Slipways.Rendering.Nebulas;
using Meve.Worlds.Models;
using Meve.Worlds.Scenes;
using Meve.Worlds.Views;
using UnityEngine;
using G = Slipways.General.G;

namespace Slipways.Closeups.Scenes.ShipAndGate
{
    public class ShipAndGateScene : SimpleSceneRoot
    {
        protected override void OnEarlyInit() =>
            G.ResetWorld(World, this);

        protected override IEnumerable<IModel> OnMakeNewWorld()
        {
            World.Add(new StateStack());
            
            World.Add(Gate.SpawnInPlace());

            yield break;
        }

        protected override IEnumerable<IModel> OnFinishUp()
        {
            HVStardust.Spawn(Services.Get<ViewSystem>(), new HVStardust.Settings{thickness = 0.04f});
            
            Services.Get<NebulaGenerator>().GenerateAndAssign();
            
            SoundCue.SlipgateBG.Trigger().Loop().Volume(2).Play();
            // The handle is kept so OnEndFrame can adjust this loop's fade every frame.
            _engineSound = SoundCue.ShipEngines.Trigger().Loop().Play();

            return Enumerable.Empty<IModel>();
        }

        private PlayingSound _engineSound;

        protected override void OnEndFrame()
        {
            var gate = World.Only<Gate>();

            // Punched ships no longer count, so the engine sound dies away once every ship has
            // gone through.
            var remainingShips = World.All<GateShip>().Where(s => !s.View<VGateShip>().WasPunched).ToList();
            // Volume halves for each unit of squared distance to the gate: a ship 1 unit away
            // gives 0.5, one 2 units away (squared 4) gives 0.0625. With no unpunched ships the
            // target is 0.
            float desiredVolume =
                remainingShips.Count > 0 ?
                    Mathf.Pow(0.5f, remainingShips.Min(sh => (sh.MainView.transform.position - gate.Position).sqrMagnitude))
                    : 0f;
            // Moves 16% of the way toward the target each frame, so spawns and punches fade in and
            // out instead of jumping.
            _realVolume = Mathf.Lerp(_realVolume, desiredVolume, 0.16f);
            _engineSound.SetFade(_realVolume);
            
            if (Input.GetKeyDown(KeyCode.S))
            {
                World.Add(new GateShip(gate.Position + gate.Orientation * Vector3.forward * 14));
            }
        }

        private float _realVolume;
    }
}
