/*
 * Starts a node's situation and counts how often it has been seen. Apply asks the situation to
 * start, records the issue date and the prior times_seen value, then increments times_seen. Revert
 * undoes the increment only if this Apply made it. Reversibility is computed on each read from
 * flags and these recorded values, and the command is implicit exactly when it is reversible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Worlds;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Slipways.General.Localizations;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Dates;
using Slipways.Main.Empires.WinLose;
using Slipways.Main.Things.Nodes;
using UnityEngine;
using Time = Slipways.Main.Empires.Time;

namespace Slipways.Main.Commands.Explicit
{
    public class StartSituation : Command
    {
        public INode Node { get; }
        public GameDate IssuedOn { get; private set; }

        /// <summary>
        /// Stays -1 until a successful Apply records the prior times_seen.
        /// </summary>
        private int _timesSeenWhenIssued = -1;
        private bool _forcedReversible = false;
        /// <summary>
        /// Captured once at construction; false when the node has no situation.
        /// </summary>
        private bool _eventReversible = false;
        private bool _incremented = false;

        public StartSituation(World world, INode node) : base(world)
        {
            Node = node;
            _eventReversible = Node.Situation?.IsEventReversible ?? false;
        }

        /// <summary>
        /// Checked in order: forced, event-reversible, seen before this issue, issued after
        /// first_seen. For example, a first start records 0 and stays irreversible under the count
        /// rule. A second start records 1 and is reversible.
        /// </summary>
        public override bool IsReversible 
        {
            get {
                if (_forcedReversible) {
                    return true;
                }

                if (_eventReversible) {
                    return true;
                }

                if (_timesSeenWhenIssued > 0) {
                    return true;
                }

                // A missing first_seen, or an Apply that never succeeded and so left IssuedOn
                // null, skips this check. CompareTo > 0 means issued strictly later.
                var firstSeen = Node.CustomData.GetAsOr<GameDate>("first_seen", null);
                if (firstSeen != null && IssuedOn != null) {
                    if (IssuedOn.CompareTo(firstSeen) > 0) {
                        return true;
                    }
                }

                return false;
            }
        }

        public override bool IsImplicit => IsReversible;

        public override IEnumerable<INode> Apply()
        {
            RelevantLocation = Node.Position;
            // Cleared at the start, so the flag reflects only the most recent Apply.
            _incremented = false;

            // When the scenario is complete or Start refuses, the command is marked reversible and
            // implicit and records nothing. times_seen is left untouched, and Revert leaves it too.
            if (World.Only<WinningLosing>().IsScenarioComplete) {
                MakeReversibleAndImplicit();
                return Enumerable.Empty<INode>();
            }

            if (!Node.Situation.Start(this)) {
                MakeReversibleAndImplicit();
                return Enumerable.Empty<INode>();
            }

            // Recorded only after Start succeeds. The snapshot is taken before the increment, so
            // it holds the count from before this start.
            IssuedOn = World.Only<Time>().Date;
            _timesSeenWhenIssued = Node.CustomData.GetAsOr("times_seen", 0);
            Node.CustomData.Inc("times_seen", 1);
            _incremented = true;
            return Enumerable.Empty<INode>();
        }

        public override IEnumerable<INode> Revert()
        {
            if (_incremented) {
                Node.CustomData.Dec("times_seen", 1);
                _incremented = false;
            }
            return Enumerable.Empty<INode>();
        }

        /// <summary>
        /// Sets only the flag. IsImplicit follows because it mirrors IsReversible.
        /// </summary>
        public void MakeReversibleAndImplicit() {
            _forcedReversible = true;
        }

        public override string CommandString => "start_situation/" + Node.NodeIdentifier;

        public override General.Localizations.LocalizedString UndoDescription => 
            Localization.LS("ui.command.open_event", null, Node.LDisplayName);
    }
}
