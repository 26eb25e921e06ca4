/*
 * Splits a view's block list into named segments that can be rebuilt one at a time. RenderSegments
 * emits only an empty placeholder container per spec, referenced as seg:Name. After the outer
 * block list has been spawned from those blocks, RefreshSegment or RefreshAllSegments fills each
 * placeholder with an inner block list from the named generator. Activations in inner lists are
 * forwarded to the outer list, so the owner listens in one place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Events;
using Meve.Worlds.Views;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.Timing;
using Slipways.Toplevel.Preps.Views.Races;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views.Segments
{
    public class ViewSegments<T> where T : View
    {
        public T Owner { get; }
        public delegate IEnumerable<IUIBlock> Generator(
            T owner, IDictionary<object, object> dict);
        public Dictionary<string, Generator> SegmentGenerators { get; }
        public IReadOnlyList<SegmentSpec> Segments { get; }

        /// <summary>
        /// Inner list per segment name, replaced each time that segment is refreshed.
        /// </summary>
        private Dictionary<string, HVBlockList> _innerBlockLists = new();
        
        public ViewSegments(
            T owner, 
            Dictionary<string, Generator> segmentGenerators, 
            IEnumerable<SegmentSpec> segments)
        {
            Owner = owner;
            SegmentGenerators = segmentGenerators;
            Segments = segments.ToList();
        }

        public IEnumerable<IUIBlock> RenderSegments(ICollection<IUIBlock> separator = null)
        {
            bool first = true;
            // The same separator blocks are yielded between every pair of segments but not before
            // the first; null means no separator.
            separator ??= new IUIBlock[0];
            foreach (var spec in Segments)
            {
                if (!first)
                {
                    foreach (var b in separator)
                    {
                        yield return b;
                    }
                }

                foreach (var b in RenderSegment(spec))
                {
                    yield return b;
                }
                first = false;
            }
        }

        private IEnumerable<IUIBlock> RenderSegment(SegmentSpec spec)
        {
            // As this is an iterator, the unknown-segment exception fires when the blocks are
            // enumerated, not when RenderSegments is called.
            SegmentGenerators.TryGetValue(spec.Name, out var gen);
            if (gen == null)
            {
                throw new ArgumentException("Unknown view segment: " + spec.Name);
            }
            yield return new BGenericContainer(
                "padding", Vector4.zero,
                "spacing", 0,
                "reference", "seg:" + spec.Name);
            yield return Block.End();
        }
        
        public void RefreshAllSegments(HVBlockList outerBlockList)
        {
            foreach (var spec in Segments)
            {
                RefreshSegment(outerBlockList, spec.Name);
            }
        }

        public void RefreshSegment(HVBlockList outerBlockList, string name)
        {
            // First throws when no spec carries this name.
            var spec = Segments.First(s => s.Name == name);
            _innerBlockLists.TryGetValue(name, out var prevList);
            // Discarding the previous inner list before spawning keeps a single list per segment.
            prevList?.Discard();

            var target = outerBlockList.FindBlock<BlkGenericContainer>(
                $"seg:{name}"
            ).target;
            var gen = SegmentGenerators[spec.Name];
            var newList = HVBlockList.Spawn(Owner, target, gen(Owner, spec.Config));
            newList.ListenToActivations(action =>
            {
                outerBlockList.TriggerAction(action);
            }, Owner);
            _innerBlockLists[name] = newList;
            // Segments with an entry in RaceDetailSegments.PostFixes get that callback on the new
            // list after a 0.01 s delay.
            if (RaceDetailSegments.PostFixes.ContainsKey(name))
            {
                var postFix = RaceDetailSegments.PostFixes[name];
                Delayed.After(time: 0.01f, () => postFix(newList));
            }
        }

        public HVBlockList SegmentInnerList(HVBlockList outerBlockList, string name)
        {
            // Returns null when the segment has not been refreshed yet.
            _innerBlockLists.TryGetValue(name, out var list);
            return list;
        }
    }
}
