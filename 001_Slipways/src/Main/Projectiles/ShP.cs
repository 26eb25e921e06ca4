using UnityEngine;

namespace Slipways.Main.Projectiles
{
    /// <summary>
    /// Shader property ids shared by projectile-like effects.
    /// </summary>
    public static class ShP
    {
        public static readonly int _Glow = Shader.PropertyToID("_Glow");
        public static readonly int _SizeFactor = Shader.PropertyToID("_SizeFactor");
    }
}
