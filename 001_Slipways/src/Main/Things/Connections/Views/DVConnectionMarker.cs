/*
 * Exposes the sprite's alpha as a property; setting it writes back the sprite's color through
 * WithAlpha.
 */
using Meve.Extensions;
using UnityEngine;

namespace Slipways.Main.Things.Connections.Views
{
    public class DVConnectionMarker : MonoBehaviour
    {
        public SpriteRenderer sprite;

        public float Alpha
        {
            get => sprite.color.a;
            set => sprite.color = sprite.color.WithAlpha(value);
        }
    }
}
