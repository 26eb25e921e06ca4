using Meve.BuiltinServices;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Drags;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.General.Modding.API;
using Slipways.General.Modding;
using Slipways.Rendering.Holograms;
using Slipways.General.UI;
using Slipways.Main.Commands.Views;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Connections.Views;
using UnityEngine;
using Slipways.Main.States;

namespace Slipways.Main.Things.Structures.Views
{
	public class VPlannedStructure : View<PlannedStructure>, IUIAware
	{
		public Color invalidColor = new Color(0.5f, 0.1f, 0.1f);
		public Material hologramMaterial;

		/// <summary>
		/// If it's true, the structure will be shown as valid to the player. It should be only used for input restrictions.
		/// </summary>
		public bool ShowsAsValid => _lastValid.Value == true;
		/// <summary>
		/// Latch records the last validity so the hologram colour is only changed when validity
		/// flips.
		/// </summary>
		private Latch<bool?> _lastValid = null;
		private CameraService _cameraSrv = null;
		private SWStructureVisual _structureModel = null;
		private Hologramizer _hologramizer = null;
		private ConnectionChecker _checker = null;
		private VPossibleStructureConnections _checkerView = null;

		protected override void OnMount () {
			_cameraSrv = Services.Get<CameraService>();

			var assetService = Services.Get<AssetService>();
			_structureModel = assetService.InstantiateStructureVisual(Target.Kind, transform, Target);

			var animators = _structureModel.GetComponentsInChildren<Animator>();
			// Animations are stopped so the hologram preview stays static while dragged.
			foreach (var animator in animators) {
				animator.StopPlayback();
				animator.enabled = false;
			}

			_hologramizer = new Hologramizer(hologramMaterial);
			_hologramizer.Apply(_structureModel.transform);

			SpawnInfo();

			UpdateView();
			Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);

			// The checker previews slipway connections for this structure's radius, gate need and
			// placement channel (0 when no rule is set).
			var placementChannel = Target.Kind.Rules.placementChannel?.Invoke() ?? 0;
			_checker = World.Add(
				new ConnectionChecker(
					_structureModel.slipwayRadius,
					_structureModel.needsGates,
					placementChannel
				)
			);
			_checkerView = ViewSystem.SpawnView<VPossibleStructureConnections>(_checker);
			_checkerView.ListenTo(VPossibleStructureConnections.Events.VisibilityChanged, UpdateView, this);
			// The checker is a world model, so it must be removed explicitly when this view goes
			// away or it would outlive the preview.
			this.ListenTo(View.Events.AfterViewDiscarded, () => {
				_checker.Discard();
			}, this);

			G.Audio.Play(
				SoundRequest.For(SoundCue.StructureDragging)
					.DieWith(this)
					.Loop()
					.EmitFrom(_structureModel.transform)
					.Linger(0.3f)
			);
		}

		/// <summary>
		/// Must run after the structure visual is created, since the info view sticks to its
		/// transform.
		/// </summary>
		private void SpawnInfo () {
			// Spawn the info UI as a separate view that lands on the model (which is currently the only child we have)
			var structureInfoView = ViewSystem.SpawnView<VPlannedInfo>(Target);
			structureInfoView.Stick(_structureModel.transform, 0.85f);
		}

		private void UpdateView () {
			// AfterChanged can still fire after this view is discarded; the early return avoids
			// touching destroyed objects.
			if (WasDiscarded) {
				return;
			}
			
			transform.localPosition = Target.Position;
			transform.localRotation = Quaternion.Euler(0, 0, Target.Rotation);

			if (_lastValid.WasNot(Target.OperationValid())) {
				if (Target.OperationValid()) {
					_hologramizer.RestoreColor();
				} else {
					_hologramizer.SetColor(invalidColor);
				}
			}

			// Connections are only recomputed while the preview of them is visible; visibility
			// changes trigger UpdateView again.
			if (_checkerView?.IsVisible == true) {
				_checker?.UpdatePossibleConnections(
					World.Only<ConnectionKinds>().Slipway,
					Target.Position
				);
			}
		}

		public UIResult Handle (UIEvent evt) {
			if (evt is UIEDrag drag) {
				// The drag point is projected onto the z = 0 plane, where structures are placed.
				var newPosition = _cameraSrv.WorldPositionFromScreenAtZ(drag.Position, 0);
				if (newPosition != Target.Position) {
					Target.MoveTo(newPosition);
				}
				// End and cancel drags are also drag events, so the final position is applied
				// before building or cancelling.
				if (evt is UIEEndDrag) {
					Target.Build();
				} else if (evt is UIECancelDrag) {
					Target.Cancel();
				}
				return UIResult.Handled;
			}
			
			// On right-click, cancel the building process
			if (evt is UIEMouseDown mouseDown && mouseDown.IsRight) {
				Target.Discard();
				return UIResult.Handled;
			}
			return UIResult.Ignored;
		}

		
	}
}
