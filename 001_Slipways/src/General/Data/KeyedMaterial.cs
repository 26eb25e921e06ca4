/*
 * Serializable key-value pairs for materials, sprites, colors and sprite atlases, all exposed
 * through IKeyedEntry so the same lookup helpers work on lists of any of them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.U2D;

namespace Slipways.General.Data
{
    [System.Serializable]
    public class KeyedMaterial : IKeyedEntry<Material>
    {
        public string key;
        public Material material;

        public string Key => key;
        public Material Value => material;
    }
    
    [System.Serializable]
    public class KeyedSprite : IKeyedEntry<Sprite>
    {
        public string key;
        public Sprite sprite;

        public string Key => key;
        public Sprite Value => sprite;
    }
    
    [System.Serializable]
    public class KeyedColor : IKeyedEntry<Color>
    {
        public string key;
        public Color color;

        public string Key => key;
        public Color Value => color;
    }

    [System.Serializable]
    public class KeyedSpriteAtlas : IKeyedEntry<SpriteAtlas>
    {
        public string key;
        public SpriteAtlas atlas;

        public string Key => key;
        public SpriteAtlas Value => atlas;
    }

    public static class KeyedExtensions
    {
        /// <summary>
        /// Returns the first entry with the key; First throws InvalidOperationException when none
        /// matches.
        /// </summary>
        public static TVal Find<TVal>(this IEnumerable<IKeyedEntry<TVal>> materials, string key)
            => materials.First(m => m.Key == key).Value;

        /// <summary>
        /// A null list gives an empty dictionary; a repeated key makes ToDictionary throw
        /// ArgumentException.
        /// </summary>
        public static Dictionary<string, TVal> Collect<TVal>(this IEnumerable<IKeyedEntry<TVal>> list) =>
            list?.ToDictionary(e => e.Key, e => e.Value) ?? new Dictionary<string, TVal>();
    }
}
