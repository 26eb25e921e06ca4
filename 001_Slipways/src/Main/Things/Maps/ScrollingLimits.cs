/*
 * Computes a scrolling rectangle that bounds the map's nodes and potentials, padded by a margin
 * that scales with zoom. Node initialize and discard events only set a dirty flag. The rescan runs
 * once on initialize, then on the next realtime tick while the flag is set, and GetLimits reads
 * the cached result.
 */
using System.Linq;
using Meve.Worlds;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Timing;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Potentials;
using UnityEngine;

namespace Slipways.Main.Things.Maps
{
    [Transient]
    public class ScrollingLimits : Model, IRealtimeDependent
    {
        /// <summary>
        /// Margin added on each side per unit of zoom, with separate x and y values.
        /// </summary>
        private static readonly Vector2 GraceZones = new Vector2(12.0f, 11.0f);
        
        /// <summary>
        /// Extreme items from the last scan, read by CalculateLimits; a null side contributes 0.
        /// </summary>
        IPositionedModel _leftmost;
        IPositionedModel _rightmost;
        IPositionedModel _upmost;
        IPositionedModel _downmost;
        /// <summary>
        /// Starts true so the first UpdateLimits call performs a scan.
        /// </summary>
        bool _dirty = true;
        
        Rect BaseLimits { get; set; }
        
        protected override void OnInitialize()
        {
            World.EventSystem.ListenTo(EventSelector.ThingsOfType<INode>(), Events.AfterFullyInitialized, this, MarkDirty);
            World.EventSystem.ListenTo(EventSelector.ThingsOfType<INode>(), Events.AfterDiscarded, this, MarkDirty);
            UpdateLimits();
        }

        public void RealtimePassed(float a)
        {
            if (_dirty) UpdateLimits();
        }

        /// <summary>
        /// Example: BaseLimits min (-5,-3), size (20,10) and zoomFactor 2 give a margin of (24,22),
        /// min (-29,-25) and size (68,54); size adds the margin twice because it pads both sides.
        /// </summary>
        public Rect GetLimits(float zoomFactor)
        {
            var p = (BaseLimits.min - ( GraceZones * zoomFactor));
            var z = BaseLimits.size + (GraceZones * (zoomFactor * 2.0f));

            return new Rect(p, z);
        }

        private void MarkDirty()
        {
            _dirty = true;
        }

        private void UpdateLimits()
        {
            if (!_dirty) return;

            NaiveUpdate();
            // Must follow NaiveUpdate, since it reads the extremes that pass records.
            BaseLimits = CalculateLimits();

            _dirty = false;
        }

        private void NaiveUpdate()
        {
            // Trackers start at zero, so an item becomes an extreme only if it lies beyond the
            // origin on that side; otherwise the field keeps its earlier item.
            float x = 0.0f;
            float y = 0.0f;
            float ny = 0.0f;
            float nx = 0.0f;
            
            foreach (IPositionedModel item in World.All<INode>().Cast<IPositionedModel>().Concat(World.All<Potential>()))
            {
                Vector2 p = item.Position;

                if (p.x < nx)
                {
                    nx = p.x;
                    _leftmost = item;
                }

                if (p.x > x)
                {
                    x = p.x;
                    _rightmost = item;
                }

                if (p.y < ny)
                {
                    ny = p.y;
                    _downmost = item;
                }

                if (p.y > y)
                {
                    y = p.y;
                    _upmost = item;
                }
            }
        }

        private Rect CalculateLimits()
        {
            float left = _leftmost?.Position.x ?? 0.0f;
            float right = _rightmost?.Position.x ?? 0.0f;
            float down = _downmost?.Position.y ?? 0.0f;
            float up = _upmost?.Position.y ?? 0.0f;
            Vector2 min = new Vector2(left, down);
            Vector2 max = new Vector2(right, up);
            return new Rect(min, max - min);
        }
    }
}
