/*
 * Changes entries in a model's custom data as an implicit, undoable command set up through chained
 * calls. Callers add Change entries, each pairing a key with an updater that maps the old value to
 * a new one, and may set one After callback. Apply snapshots the old value of every key, then runs
 * the updaters in order. Revert writes the snapshot back. Both signal a change on the target, run
 * the callback, and report the target only when it is a node.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Meve.Worlds.Models;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Commands.Implicit
{
    public class UpdateCustomData : Command
    {
        public IModel Target { get; }

        public List<(string, Updater)> UpdatedProps { get; } = new List<(string, Updater)>();

        public UpdateCustomData(World world, IModel target)
            : base(world)
        {
            Target = target;
        }

        public static UpdateCustomData Make(World world, IModel target)
        {
            return new UpdateCustomData(world, target);
        }

        /// <summary>
        /// Returns this so calls chain, for example Make(w, t).Change("count", v =&gt; (int)v +
        /// 1).After(cb).
        /// </summary>
        public UpdateCustomData Change(string property, Updater change)
        {
            UpdatedProps.Add((property, change));
            return this;
        }
        
        /// <summary>
        /// A plain value is wrapped in an updater that ignores the previous value.
        /// </summary>
        public UpdateCustomData Change(string property, object newValue)
        {
            return Change(property, _ => newValue);
        }

        public delegate object Updater(object previousValue); 
        
        /// <summary>
        /// Only one callback is kept, and a later call replaces an earlier one.
        /// </summary>
        public UpdateCustomData After(System.Action callback)
        {
            _changeCallback = callback;
            return this;
        }

        private Dictionary<string, object> _previousValues;
        private System.Action _changeCallback;

        public override bool IsReversible => true;

        public override bool IsImplicit => true;

        public override IEnumerable<INode> Apply()
        {
            // The snapshot covers every key before any update. ToDictionary throws
            // ArgumentException if the same key was added twice.
            _previousValues = UpdatedProps
                .Select(p => (p.Item1, Target.CustomData.Get(p.Item1)))
                .ToDictionary(tuple => tuple.Item1, tuple => tuple.Item2);
            
            foreach (var (key, change) in UpdatedProps)
            {
                // Each updater gets the value from before the command, not the result of an
                // earlier update to the same key.
                var previous = _previousValues[key];
                var newValue = change(previous);
                Target.CustomData.Set(key, newValue);
            }
            
            Target.TriggerChange();
            _changeCallback?.Invoke();
            return Target is INode node ? new[] {node} : Enumerable.Empty<INode>();
        }

        public override IEnumerable<INode> Revert()
        {
            // Revert relies on the snapshot taken in Apply and restores each key to its old value.
            foreach (var pair in _previousValues)
            {
                Target.CustomData.Set(pair.Key, pair.Value);
            }
            
            Target.TriggerChange();
            _changeCallback?.Invoke();
            return Target is INode node ? new[] {node} : Enumerable.Empty<INode>();
        }
    }
}
