/*
 * Tracks a node's numeric progress toward a goal. The current count is stored in the node's
 * CustomData under "current_progress", while the goal and the completion effect come from script
 * rules held in ReloadableLogic. On each new turn the node's net "progress" flow is added and
 * clamped to the goal through a command issued after the current batch. That command's callback
 * fires whenGoalComplete once when completion is first reached, or otherwise re-fires it if the
 * rules mark completion as repeatable. Restoring a saved world reloads the rules before repeatable
 * completions run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Rules.Attributes;
using Slipways.General.GameData;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Nodes.Views;
using UnityEngine;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Things.Nodes.Progresses {
    [SpawnsView(typeof(VProgressIndicator), true)]
    public class NumericProgress : Element<INode> {
        
        /// <summary>
        /// ParentModel is the node this element belongs to; the stored progress value lives on that
        /// node, not on this element.
        /// </summary>
        public INode Node => ParentModel;
        [Saved]
        private ReloadableLogic<Rules> _logic;
        [Saved]
        private bool _completionsRan;

        [Saved]
        public int Goal { get; private set; }

        private NumericProgress() {
            
        }

        public NumericProgress(object pyLogic) {
            _logic = new ReloadableLogic<Rules>(pyLogic);
        }

        protected override void OnCreate() {
            Node.CustomData.Set("current_progress", 0);
            // The goal is computed once from the rules and saved; only ResetProgress recomputes
            // it.
            Goal = _logic.Rules.goalNumber(Node);
        }

        protected override void OnInitialize() {
            // Progress advances on each new turn, while world state changes only make the node
            // report a change so listeners such as the indicator re-read visibility and values.
            World.Only<Triggering>().RespondTo(global::Slipways.Main.Empires.Triggers.Trigger.NewTurn, TickUp, this, 500);
            World.Only<Triggering>().RespondTo(global::Slipways.Main.Empires.Triggers.Trigger.WorldStateChanged, CauseRefresh, this, 500);
        }

        protected override void OnRestore() {
            _logic.Reload();
        }

        protected override void OnWorldRestored() {
            // Once a restored world is in place, a completed progress with repeatable completion
            // fires its effect again.
            PerformRepeatableCompletions();
        }

		public static NumericProgress For(INode node) {
            return node.TryGetElement<NumericProgress>();
        }
		
		public class Rules {
            public Func<INode, int> goalNumber;
            public Action<INode, NumericProgress> whenGoalComplete;
            [OptionalRule]
            public Func<bool> showIfNotStarted;
            [OptionalRule]
            public Func<bool> showIfCompleted;
            [OptionalRule]
            public Func<bool> repeatableCompletion = () => false;
        }

        public int CalculateYearlyProgress() {
            // Sums the delta of every current flow on the node whose resource is "progress"; flows
            // of +3 and -1 give 2, and zero means no advance next turn.
            var rProgress = Resource.All["progress"];
            return Node.GetCurrentFlows().Where(f => f.resource == rProgress).Sum(f => f.delta);
        }
        
        public int ProgressValue => Node.CustomData.GetAsOr<int>("current_progress");

        public float Completion => (float)ProgressValue / (float)Goal;

        public bool IsCompleted => ProgressValue >= Goal;

        public bool IsVisible {
            get {
                // Starts visible and each rule can only hide it: a completed progress hides unless
                // showIfCompleted returns true (default false), and one with no progress flow
                // hides unless showIfNotStarted returns true (default true).
                var visible = true;
                var showIfNotStarted = _logic.Rules.showIfNotStarted?.Invoke() ?? true;
                var showIfCompleted = _logic.Rules.showIfCompleted?.Invoke() ?? false;
                if(IsCompleted) {
                    if(!showIfCompleted) {
                        visible = false;
                    }
                }
                if(CalculateYearlyProgress() == 0) {
                    if(!showIfNotStarted) {
                        visible = false;
                    }
                }
                return visible;
            }
        }

        public float TicksToCompletion {
            get {
                // Remaining amount over progress per turn, rounded up: goal 10, value 4, 4 per
                // turn gives ceil(1.5) = 2. With work remaining and zero progress per turn the
                // result is infinite, so int.MaxValue is returned.
                var ticks = UnityEngine.Mathf.Ceil((float)(Goal - ProgressValue) / CalculateYearlyProgress());
                return float.IsInfinity(ticks) ? int.MaxValue : (int)ticks;
            }
        }

        public void ResetProgress() {
            Node.CustomData.Set("current_progress", 0);
            Goal = _logic.Rules.goalNumber(Node);
            _completionsRan = false;
            // Clearing the value and the flag and recomputing the goal lets the progress run and
            // complete again from the start.
            TriggerChange();
        }
		
        private void TickUp(Dictionary<string, object> a) {
            
            var progressMade = CalculateYearlyProgress();
            // Only positive progress is applied, so negative flows never lower the stored value.
            if(progressMade <= 0) { return; }

			// A missing stored value counts as 0, and the sum is clamped to 0..Goal; 8 + 5 with
			// goal 10 stores 10.
			var update = UpdateCustomData.Make(World, Node).Change("current_progress", (object p) =>
                Mathf.Clamp(((int)(p ?? 0)) + progressMade, 0, Goal))
                .After(() => {
					TriggerChange();
					var flow = false;
					// Compared after the change, so whenGoalComplete fires once when the goal is
					// first reached, and the flag drops back if the value is ever below the goal
					// here.
					if(_completionsRan != IsCompleted) {
						_completionsRan = IsCompleted;
						if(IsCompleted) {
							_logic.Rules.whenGoalComplete(Node, this);
							flow = true;
						}
					}
					// A repeatable completion only runs when no first-time completion fired this
					// turn, so one turn never fires whenGoalComplete twice.
					if(!flow) {
						PerformRepeatableCompletions();
					}
				});
            World.Only<CommandIssuer>().IssueAfterCurrentBatch(update);
        }

        private void CauseRefresh(Dictionary<string, object> _) => Node.TriggerChange();
        
        private void PerformRepeatableCompletions() {
            // Skipped while the command issuer is reverting, so undoing commands does not re-fire
            // completion effects.
            if(IsCompleted && _logic.Rules.repeatableCompletion() && !World.Only<CommandIssuer>().IsReverting) {
                _logic.Rules.whenGoalComplete(Node, this);
            }
        }
    }
}
