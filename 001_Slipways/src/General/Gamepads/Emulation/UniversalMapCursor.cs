/*
 * A transient model that acts as a gamepad-driven cursor on the map. It sets up a PadCursorControl
 * with stick inputs and proximity selectors, and re-raises that control's selection changes as its
 * own events. It publishes game-state overrides that suppress tooltips while something is selected
 * and the preview key is held. Its position is set from outside through MoveTo, which raises a
 * Moved event for the spawned view. The selector factory picks the nearest node or potential, then
 * accepts it only if the point lies inside the object's radius scaled by a leeway.
 */
using System;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI.Extensions.Hovers;
using Slipways.General.UI;
using Slipways.Main.Empires.Indexing;
using Slipways.Main.States;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Wormholes;
using UnityEngine;

namespace Slipways.General.Gamepads.Emulation
{
	[Transient]
	[SpawnsView(typeof(VMapCursor))]
	public class UniversalMapCursor : Model, IPad3DCursor, IStateSource
	{
		private Settings _settings;
		
		public Vector2 Position { get; private set; } = Vector2.zero;
		
		private PadCursorControl _padCursor;
		
		public PadCursorControl PadAware => _padCursor;
		public IPositionedModel Selected => PadAware.SelectedModel;
		public IViewWithRadius SelectedView
		{
			get
			{
				if (Selected == null) 
					return null;
				
				return _settings.resolveViewForModel(Selected);
			}
		}

		public class Settings
		{
			public bool supportFineTuning = true;
			public bool topLevelStackMember = false;
			public Func<IPositionedModel, bool> filterSelectables;
			public PadCursorControl.ViewResolverFn resolveViewForModel;
			public Action<PadCursorControl> additionalPCCSetup;
		}
		
		public UniversalMapCursor(Settings settings)
		{
			_settings = settings;
            // The default resolver casts the model's main view, and a null model gives null.
            _settings.resolveViewForModel ??= m => (IViewWithRadius) m?.MainView;
		}
		
		protected override void OnInitialize()
		{
			SetupGamepad();

			// Selection changes are re-raised from this model so listeners only need to subscribe
			// to the cursor, and the state overrides are recomputed each time.
			_padCursor.ListenTo<IPositionedModel>(PadCursorControl.Events.SelectionChanged, pm =>
			{
				Trigger(PadCursorControl.Events.SelectionChanged, pm);
				TriggerChange();

				UpdateGameState();

			}, this);
			
			// Any change on CommonControls also recomputes the overrides, so the preview key state
			// is picked up even when the selection stays the same.
			World.Only<CommonControls>().ListenTo<Model>(Model.Events.AfterChanged, UpdateGameState, this);
		}

		private void SetupGamepad()
		{
			_padCursor = PadCursorControl.Setup(this, pcc =>
			{
				pcc.UseStick(0, 1f);
				
				if (_settings.supportFineTuning)
				{
					pcc.UseStick(4, 0.16f, "fine_tune"); // fine tune
				}
				
				// Selection uses a leeway of 1.2 and snapping uses 3, so snapping accepts points
				// farther from an object than selection does.
				pcc.SelectObjectsWith(MakeNodeAndPotentialSelector(World, 1.2f, _settings.filterSelectables));
				pcc.SnapToObjectsWith(MakeNodeAndPotentialSelector(World, 3f, _settings.filterSelectables));
				pcc.ResolveViewsWith(_settings.resolveViewForModel);
				
				pcc.StackMember(_settings.topLevelStackMember);
				// The extra setup runs last, after all the configuration above.
				_settings.additionalPCCSetup?.Invoke(pcc);
			});
		}

		public void MoveTo(Vector2 pos)
		{
			Position = pos;
			Trigger<IPositionedModel>(Positioned.Events.Moved, this);
			TriggerChange();
		}
		
		public static PadCursorControl.SelectionFn MakeNodeAndPotentialSelector(World world, float leeway, 
			Func<IPositionedModel, bool> filter = null)
		{
			var nodeIndex = world.Only<NodeIndexer>();
			return pos =>
			{
				// Candidates are potentials and nodes within 2 units. The nearest one by squared
				// distance is chosen before the radius check is made.
				var potentials = nodeIndex.PotentialsWithin(pos, 2f).Cast<IPositionedModel>();
				var within = nodeIndex.Within(pos, 2f).Cast<IPositionedModel>();
				
				var all = potentials.Concat(within);
				if (filter != null) all = all.Where(filter);
				
				var selected =
					all.MinByOrDefault(pm => (pm.Position - pos).sqrMagnitude);
				
				if (selected == null)
				{
					return null;
				}

				// A nearest candidate that is a wormhole, or whose main view has no radius, gives
				// no selection at all, and no other candidate is tried.
				if (selected is Wormhole)
				{
					return null;
				}
				
				if (selected.MainView is not IViewWithRadius viewWithRadius)
				{
					return null;
				}

				// The hit area is the object radius times the leeway; for example, a radius of 0.5
				// with a leeway of 1.2 accepts points up to 0.6 from the centre.
				var objRadius = viewWithRadius.ObjectRadius * leeway;
				var distFromCenter = (pos - selected.Position).magnitude;

				if (distFromCenter > objRadius)
				{
					return null;
				}

				return selected;
			};
		}

		private GameStateOverrides _stateOverrides;
		
		public GameStateOverrides DesiredGameState()
		{
			return _stateOverrides;
		}

		private void UpdateGameState()
		{
			// A fresh set of overrides is built on every call, so tooltip suppression ends as soon
			// as its conditions stop holding.
			var overrides = GameStateOverrides.Make(100);

			if (PadAware.SelectedModel != null && 
			    World.Only<CommonControls>().PreviewKeyPressed())
			{
				overrides.SuppressTooltips();
			}

			_stateOverrides = overrides;
			
			// Listeners are notified after every recompute so they can read DesiredGameState
			// again.
			Trigger<IStateSource>(GameState.Events.StateSourceChanged, this);

			// The hover system is refreshed only once the cursor holds no selection.
			if (PadAware.SelectedModel == null)
			{
				World.Only<Hovering>().ForceRefresh();
			}
		}
	}
}
