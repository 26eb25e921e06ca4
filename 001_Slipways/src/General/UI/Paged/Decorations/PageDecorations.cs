/*
 * Creates page decorations by id through a supplied factory and caches each one, so repeated
 * lookups return the same instance. On every page transition, the cached decorations that are
 * visible and marked AutoHide are hidden.
 */
using System;
using System.Collections.Generic;
using Meve.Worlds.Elements;

namespace Slipways.General.UI.Paged.Decorations
{
    // PAGE SPECIFIC per-page decorations.
    // E.g. "top right navigation panel" or whatever.
    public class PageDecorations : Element<PagedUI>
    {
        // Spawns a bunch of decorations.
        private Func<string, IPageDecoration> _factory;
        private Dictionary<string, IPageDecoration> _spawned = new Dictionary<string, IPageDecoration>();
        
        public PageDecorations(Func<string, IPageDecoration> factory)
        {
            _factory = factory;
        }
        
        public IPageDecoration Get(string id)
        {
            if (_spawned.ContainsKey(id))
            {
                return _spawned[id];
            }

            var obj = _factory(id);
            // If the factory returns null, KeyNotFoundException is thrown before the assignment,
            // so nothing is cached; otherwise the new decoration is stored under its id.
            _spawned[id] = obj = obj ?? throw new KeyNotFoundException($"No idea how to create decoration with id: '{id}'.");

            return obj;
        }

        public void Transition(PagingDirection direction)
        {
            foreach (var obj in _spawned.Values)
            {
                if (!obj.IsHidden && obj.AutoHide)
                {
                    obj.Hide();
                }
            }
        }
    }
}
