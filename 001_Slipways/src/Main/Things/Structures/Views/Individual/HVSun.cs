/*
 * Spawns a sun view, scales it, swaps in any materials given in Settings, and adds a corona ring
 * that faces the camera. Spawn creates the headless view and then calls Setup.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Billboards;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual;

[UsesPrefab("VFX/HVSun")]
public class HVSun : HeadlessView
{
    public Material coronaMaterial;
    public MeshRenderer mainRenderer;
    Settings _settings;

    public static HVSun Spawn(ViewSystem views, Transform parent, Settings settings)
    {
        var hvSun = views.SpawnHeadless<HVSun>(parent);
        hvSun.Setup(settings);
        return hvSun;
    }

    void Setup(Settings settings)
    {
        _settings = settings;
        // A Scale of 2 gives a local scale of (2, 2, 2); the default is 1.
        this.transform.localScale = Vector3.one * _settings.Scale;

        // When MainMaterial is null, the prefab's own material stays in place.
        if (settings.MainMaterial != null)
            mainRenderer.sharedMaterial = settings.MainMaterial;

        var coronaObject = MeshGeneration.CreateGameObjectForRendering(
            MeshGeneration.GenerateRing(
                MeshGeneration.BorrowMesh("CoronaRing", this), .5f, .75f, .1f, 1, true), settings.CoronaMaterial ?? coronaMaterial, transform);
        // The corona is registered with this view as its owner, so it keeps facing the camera.
        Services.Get<BillboardingService>().Register(coronaObject.transform, this);
    }

    /// <summary>
    /// Settings are read once, in Setup; changing them afterwards has no effect on the sun.
    /// </summary>
    public class Settings
    {
        public float Scale { get; set; } = 1f;
        public Material MainMaterial { get; set; }
        public Material CoronaMaterial { get; set; }
    }
}
