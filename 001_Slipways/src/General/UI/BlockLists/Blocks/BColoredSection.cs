/*
 * Draws a tinted background section around a group of blocks. Wrap yields the section, then the
 * wrapped blocks, then a closing BEnd. Because AddTo drills into the section's contents, those
 * blocks become its children. AddTo tints the prefab background, insets the background and shine
 * images by the margin, and sets outer and inner group padding from margin and padding.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Meve.Extensions;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.LayoutExtensions;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkColoredSection : MonoBehaviour
    {
        public RectTransform contents;
        public Image background;
        public Image shine;
    }

    public class BColoredSection : IUIBlock
    {
        private Color _color;
        private Vector4 _padding;
        private Vector4 _margin;
        /// <summary>
        /// A null padding or margin means zero on all sides.
        /// </summary>
        public BColoredSection(Color color, Vector4? padding = null, Vector4? margin = null)
        {
            _color = color;
            _padding = padding ?? Vector4.zero;
            _margin = margin ?? Vector4.zero;
        }

        public static IEnumerable<IUIBlock> Wrap(
            Color color, IEnumerable<IUIBlock> blocks, Vector4? padding = null, Vector4? margin = null)
        {
            yield return new BColoredSection(color, padding, margin);
            foreach (var b in blocks)
            {
                yield return b;
            }
            yield return new BEnd();
        }
        public static IEnumerable<IUIBlock> Wrap(
            Color color, IUIBlock block, Vector4? padding = null, Vector4? margin = null)
        {
            yield return new BColoredSection(color, padding, margin);
            yield return block;
            yield return new BEnd();
        }

        public void AddTo(HVBlockList list)
        {
            var shape = Block.SpawnUI<BlkColoredSection>();
            // The prefab's own background alpha acts as a base and is multiplied by the color's
            // alpha.
            var alpha = shape.background.color.a * _color.a;
            // Near-black colors get five times the alpha so they stay visible. Example: prefab
            // alpha 0.1 with opaque black gives 0.5.
            if (_color.grayscale < .1f)
            {
                alpha *= 5;
            }
            shape.background.color = _color.WithAlpha(alpha);
            // The shine image is kept only for fully opaque colors.
            if (_color.a < 1f)
            {
                shape.shine.enabled = false;
            }
            // Both images are inset: offsetMin moves by (w, x) and offsetMax by -(y, z). The same
            // margin becomes the outer group padding, so the contents line up with the tinted
            // area.
            foreach (var i in new[] { shape.background, shape.shine })
            {
                var r = i.GetComponent<RectTransform>();
                r.offsetMin = r.offsetMin + new Vector2(_margin.w, _margin.x);
                r.offsetMax = r.offsetMax - new Vector2(_margin.y, _margin.z);
            }
            shape.GetComponent<VGroup>().padding = Block.RectOffsetFromVector(_margin);
            shape.contents.GetComponent<VGroup>().padding = Block.RectOffsetFromVector(_padding);
            list.Add(this, shape);
            list.DrillDown(shape.contents);
        }
    }
}
