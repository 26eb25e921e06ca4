/*
 * Shows the scenario selection page: a galaxy backdrop with one button per scenario and connector
 * lines between related scenarios. OnMount places the view and spawns the backdrop. It then gives
 * the shared VCGalaxyAnimations the same position, rotation and size, builds the buttons and plays
 * the entrance. Setup has to run before Update, which reads the stored rotation. The model's
 * RecreationNeeded event rebuilds buttons and connectors in place. AnimateClosing and OnDiscard
 * share one exit tween: whichever runs first starts it, and the other reuses it.
 */
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Views;
using Slipways.General.UI.Paged;
using System.Linq;
using UnityEngine;
using Meve.Extensions;
using Slipways.General;
using Slipways.General.Animations;
using UnityEngine.UI;
using DG.Tweening;

namespace Slipways.Toplevel.Preps.Views.Galaxies
{
    [UsesPrefab("Preparation/VScenarioSelector")]
    public class VScenarioSelector
        : View<UIMScenarioSelector>, IUIAware, IPageView, ISupportsPadNavigation
    {
        private VCGalaxyAnimations _anims;
        private HVGalaxyBackdrop _galaxy;

        private Tween _outTween;
        private VSelectorScenario[] _scenarioButtons;
        private HVScenarioConnector[] _connectors;
        private IManagesPadNavigation _padManager;

        
        
        public override Transform DetermineHost()
        {
            return Services.Get<Meve.BuiltinServices.CameraService>().Camera.transform;
        }

        protected override void OnMount() {
            transform.localPosition = Target.Position;
            transform.localRotation = Quaternion.Euler(Target.Rotation);
            
            // The backdrop sits 0.7 units along -Z and is 2.4 times the model size, the same
            // layout VSeedMap uses.
            _galaxy = HVGalaxyBackdrop.Spawn(ViewSystem, new HVGalaxyBackdrop.Settings() {
                Owner = this,
                Position = Vector3.back * 0.7f,
                Size = Target.Size * 2.4f,
            });
            
            _anims = GetComponent<VCGalaxyAnimations>();
            _anims.Setup(new() {
                position = Target.Position, 
                rotation = Quaternion.Euler(Target.Rotation), 
                size = Target.Size,
                galaxy = _galaxy,
            });

            Target.ListenTo<Model>(UIMScenarioSelector.Events.RecreationNeeded, RecreateScenarioButtons, this);

            // Applies the twist once before the first frame.
            Update();
            RecreateScenarioButtons();
            AnimateIn();
        }

        private void RecreateScenarioButtons() {
            var accumulatedDelay = 0f;
            // A non-null array means this is a rebuild: the old views are discarded first and the
            // new ones appear with shorter delays.
            var hadPrevious = _scenarioButtons != null;
            if (hadPrevious) {
                _scenarioButtons.ForEach(sb => sb.Discard(false));
                _connectors.ForEach(c => c.Discard(false));
            }

            // Buttons are sorted left to right, so the stagger sweeps across the galaxy.
            _scenarioButtons = Target.Scenarios
                .OrderBy(s => s.NormalizedPosition.x)
                .Select(scenario => {
                    var sb = ViewSystem.SpawnView<VSelectorScenario>(Target, false, true, transform);
                    // The first build waits for the entrance: with inDelay 0.3 the third button
                    // starts at 0.3+0.125+0.04=0.465 s, while on a rebuild it starts at 0.02 s.
                    sb.Setup(scenario, hadPrevious ? accumulatedDelay * 0.5f : _anims.inDelay + 0.125f + accumulatedDelay);
                    accumulatedDelay += 0.02f;
                    return sb;
                }).ToArray();
            
            var connectorList = new System.Collections.Generic.List<HVScenarioConnector>();
            foreach (var o in _scenarioButtons) {
                // Unavailable or hidden scenarios get no incoming connectors, but they can still
                // be the origin of one.
                if ((o.Scenario.Available.Reasons?.Count ?? 0) > 0 || o.Scenario.Hidden)
                    continue;
                
                // ConnectsTo wins over Requires when both are set. IDs with no matching button are
                // skipped, and a repeated ID yields a repeated connector.
                foreach (var other in o.Scenario.ConnectsTo ?? o.Scenario.Requires ?? Enumerable.Empty<string>()) {
                    var otherView = _scenarioButtons.FirstOrDefault(sb => sb.Scenario.ID == other);
                    if (otherView == null)
                        continue;

                    var connector = HVScenarioConnector.Spawn(ViewSystem, new() {
                        origin = otherView,
                        end = o,
                    });
                    
                    connectorList.Add(connector);
                }
            }

            _connectors = connectorList.ToArray();
            
            // The pad manager is only known after SetupGamepadControls, so the first build skips
            // this step; later rebuilds refresh navigation for the new buttons.
            _padManager?.RefreshGamepad();
        }

        protected override Pollable OnDiscard()
        {
            // Reuses the tween if AnimateClosing already started it; otherwise exits in the Back
            // direction.
            if (_outTween == null)
                _outTween = AnimateOut(PagingDirection.Back);

            return _outTween.WaitFor();
        }

        public UIResult Handle(UIEvent evt)
        {
            // A left click with no modifiers on the selector itself clears the selection; the
            // event is reported as ignored in every case.
            if (evt is UIEMouseDown {IsLeft: true, WithoutModifiers: true})
            {
                Target.Select(null);
            }

            return UIResult.Ignored;
        }

        private void Update() {
            _anims.UpdateTwist(transform);
        }

        public void SetupGamepadControls(PadNavGroup png, IManagesPadNavigation mpn) {
            png.AddItems(_scenarioButtons, groupName: "scenarios");
            _padManager = mpn;
        }
        
        private void AnimateIn()
        {
            _anims.AnimateIn();
        }

        private Tween AnimateOut(PagingDirection direction) {
            // Buttons and connectors are removed at once, and empty arrays replace them so a later
            // pass has nothing left to discard.
            foreach (var sb in _scenarioButtons)
                sb.Discard(false);
            foreach (var connector in _connectors)
                connector.Discard(false);
            _scenarioButtons = new VSelectorScenario[0];
            _connectors = new HVScenarioConnector[0];
            
            // The selected scenario's position becomes the zoom point; with no selection the exit
            // has no offset.
            var normalized = Target.Selected?.NormalizedPosition;
            return _anims.AnimateOut(direction, normalized);
        }

        public float AnimateClosing(PagingDirection direction)
        {
            if (_outTween == null)
            {
                // Setting _outTween before Discard lets OnDiscard reuse this directional exit
                // instead of starting a Back one.
                _outTween = AnimateOut(direction);
                Discard(false);
            }

            // Returns 0.27 for forward and 0.3 otherwise, even when the exit had already started.
            return direction == PagingDirection.Forward ? 0.27f : 0.3f;
        }
    }
}
