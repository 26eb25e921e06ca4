/*
 * Gives a group of UI graphics a disabled look and can undo it. Switch calls Replace or Restore
 * only when _previousState.WasNot(disabled) is true. Replace saves each element's material and
 * color, plus its sprite asset for text or its scale for other graphics. It then swaps in a copy
 * of the material with _Disabled set, darkens the color and, for non-text, shrinks the element.
 * Restore writes the saved values back. Replacement materials are cached in a static dictionary
 * shared by every UIDisabler.
 */
using System.Collections.Generic;
using Meve.Extensions;
using Meve.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI
{
    public class UIDisabler: MonoBehaviour
    {
        /// <summary>
        /// The elements to alter. Replace and Restore treat TMP_Text entries separately from other
        /// graphics.
        /// </summary>
        public Graphic[] elements;
        public TMP_SpriteAsset spriteReplacement;
        public float textDarkening;
        public float imageDarkening;
        /// <summary>
        /// Fraction removed from the scale of non-text elements. With 0.1, a (1,1,1) scale becomes
        /// (0.9,0.9,0.9); with 0 the size stays the same.
        /// </summary>
        public float imageScaling;

        public void Switch(bool disabled)
        {
            // This guard matters. A second Replace in a row would store the replacement materials
            // as the originals, and Restore could no longer bring back the first ones.
            if (_previousState.WasNot(disabled))
            {
                if (disabled)
                    Replace();
                else
                    Restore();
            }
        }

        private void Replace()
        {
            foreach (var element in elements)
            {
                var current = GetCurrentMaterial(element);
                _originals[element] = current;
                var newMaterial = CreateReplacement(current);
                if (element is TMP_Text text)
                {
                    text.fontSharedMaterial = newMaterial;
                    _originalSprites[text] = text.spriteAsset;
                    _originalColors[text] = text.color;
                    text.spriteAsset = spriteReplacement;
                    text.color = text.color.TintBlack(textDarkening);
                    // Makes TextMeshPro rebuild the mesh now, so the new material, sprite asset
                    // and color show at once.
                    text.ForceMeshUpdate();
                }
                else
                {
                    element.material = newMaterial;
                    _originalColors[element] = element.color;
                    element.color = element.color.TintBlack(imageDarkening);
                    // The scale is saved before shrinking so Restore can put back the exact
                    // original instead of dividing by the factor.
                    var scale = _originalScales[element] = element.transform.localScale;
                    element.transform.localScale = scale * (1 - imageScaling);
                }
            }
        }

        private void Restore()
        {
            // Elements with no saved material are skipped, for example when Restore runs before
            // any Replace.
            foreach (var element in elements)
                if (_originals.ContainsKey(element))
                    if (element is TMP_Text text)
                    {
                        text.fontSharedMaterial = _originals[element];
                        text.color = _originalColors[text];
                        text.spriteAsset = _originalSprites[text];
                        text.ForceMeshUpdate();
                    }
                    else
                    {
                        element.material = _originals[element];
                        element.color = _originalColors[element];
                        element.transform.localScale = _originalScales[element];
                    }
        }

        private Material GetCurrentMaterial(Graphic element)
        {
            if (element is TMP_Text text)
                return text.fontSharedMaterial;

            // A non-text graphic without a material falls back to Unity's default canvas material,
            // so CreateReplacement has a source to copy.
            return element.material ?? Canvas.GetDefaultCanvasMaterial();
        }

        private Material CreateReplacement(Material original)
        {
            // Cache keyed by source material and shared across all instances. Each original yields
            // one disabled copy, and entries are only added here, never removed.
            s_replacements.TryGetValue(original, out var material);
            if (material != null)
                return material;
                
            var newMaterial = new Material(original);
            // Sets the shader float named _Disabled to 1 on the copy only; the original material
            // keeps its own value.
            newMaterial.SetFloat("_Disabled", 1);
            s_replacements[original] = newMaterial;
            return newMaterial;
        }

        private Dictionary<Graphic, Material> _originals = new Dictionary<Graphic, Material>();
        private Dictionary<TMP_Text, TMP_SpriteAsset> _originalSprites = new Dictionary<TMP_Text, TMP_SpriteAsset>();
        private Dictionary<object, Color> _originalColors = new Dictionary<object, Color>();
        private Dictionary<object, Vector3> _originalScales = new Dictionary<object, Vector3>();
        private Latch<bool> _previousState = false;
        private static Dictionary<Material, Material> s_replacements = new Dictionary<Material, Material>();
    }
}
