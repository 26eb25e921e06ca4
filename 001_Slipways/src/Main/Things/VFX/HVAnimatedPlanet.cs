/*
 * Builds a separate, animatable copy of a planet view. Setup generates a sharded sphere mesh from
 * baseMesh, parents it under globeRotator, and then CopyPlanet gives it the source planet's
 * position, scale, spin and material blending, using its own material copy with disassembly turned
 * on. Update keeps turning the globe from SpinAngle and SpinSpeed, so animation components can
 * change SpinSpeed while they run. Each Animate method takes a view component from the same
 * object, hands it this view and returns its tween. All of them except AnimateExplosion discard
 * the copy when that tween completes and wrap it in a new sequence.
 */
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Generation;
using Slipways.Main.Things.Planets.Views;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.VFX;

[UsesPrefab("VFX/HVAnimatedPlanet")]
public class HVAnimatedPlanet : HeadlessView
{
    public Mesh baseMesh = null!;
    public MeshRenderer glowRenderer = null!;
    public Transform globeRotator = null!;
    public MeshRenderer vfxQuadRenderer = null!;
    public Transform vfxQuadTransform = null!;

    private MeshRenderer _planetRenderer = null!;

    public Transform Globe { get; private set; } = null!;
    public Transform GlobeContainer => globeRotator;
    public Transform Glow => glowRenderer.transform;

    public float SpinAngle { get; private set; }
    public float SpinSpeed { get; set; }

    public HVAnimatedPlanet Setup(VPlanet planetView, ShardedSphereGeneration.GenerationSettings? shardSettings = null)
    {
        // When no settings are given, the globe is split into 100 fragments, extruded by 0.3 with
        // a UV extrusion of 0.1.
        shardSettings = shardSettings ?? new()
        {
            extrudeDepth = 0.3f,
            extrudeUVDepth = 0.1f,
            fragmentCount = 100
        };

        // The prefab's baseMesh overrides any baseMesh already set, including in settings passed
        // in by the caller.
        shardSettings.baseMesh = baseMesh;
        var mesh = ShardedSphereGeneration.Generate(shardSettings, this);
        var globeGo = MeshGeneration.CreateGameObjectForRendering(mesh, null, globeRotator);
        Globe = globeGo.transform;
        // The -90 degree tilt on X orients the generated mesh inside globeRotator, which carries
        // the spin.
        Globe.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        _planetRenderer = globeGo.GetComponent<MeshRenderer>();
        // Must come after Globe and _planetRenderer are assigned, because CopyPlanet writes to
        // both.
        CopyPlanet(planetView);
        return this;
    }

    private void CopyPlanet(VPlanet planetView)
    {
        transform.position = planetView.transform.position;
        var generationInfo = planetView.Planet.GenerationInfo;

        // The material is copied so that enabling _DISASSEMBLY on it leaves the planet's own
        // material untouched; the engine then repairs whatever the plain copy needs.
        var mat = new Material(generationInfo.mainMaterial);
        generationInfo.engine.FixupMaterialAfterCopy(generationInfo.mainMaterial, mat);
        mat.EnableKeyword("_DISASSEMBLY");
        mat.SetFloat("_Disassembly", 1f);
        _planetRenderer.sharedMaterial = mat;

        SpinAngle = planetView.SpinAngle;
        SpinSpeed = planetView.spinSpeed;

        globeRotator.localRotation = PlanetViews.RotationFromAngle(SpinAngle);
        // Scaled by half of globeSize, so a globeSize of 2 gives a unit-scale globe.
        Globe.localScale = generationInfo.globeSize * 0.5f * Vector3.one;

        planetView.GetComponent<VCPlanetMaterialBlender>().ApplyBlendingTo(mat);
    }

    private void Update()
    {
        // Advances the spin by SpinSpeed per second, so an animation that sets SpinSpeed to 0
        // freezes the globe at its current angle.
        SpinAngle += SpinSpeed * Time.deltaTime;
        globeRotator.localRotation = PlanetViews.RotationFromAngle(SpinAngle);
    }

    public Tween AnimateExplosion()
    {
        // Returns the component's tween directly, with no Discard on completion and no wrapping
        // sequence.
        var anim = GetComponent<VCPlanetAnimExplosion>();
        anim.Setup(this);
        return anim.StartAnimation();
    }

    public Tween AnimateTransposition(Vector2 target)
    {
        var anim = GetComponent<VCPlanetAnimTranspose>();
        anim.Setup(this, target);
        // Discarding on completion removes the copy once the transposition ends, and the outer
        // sequence starts with the inner tween as its only step.
        var inner = anim.StartAnimation().OnComplete(() => Discard());
        return DOTween.Sequence().Append(inner);
    }

    public Tween AnimateCollapse()
    {
        var anim = GetComponent<VCPlanetAnimCollapse>();
        anim.Setup(this);
        var inner = anim.StartAnimation().OnComplete(() => Discard());
        return WrapInSequence(inner);
    }

    public Tween AnimateLensing()
    {
        var anim = GetComponent<VCPlanetAnimLens>();
        anim.Setup(this);
        var inner = anim.StartAnimation().OnComplete(() => Discard());
        return WrapInSequence(inner);
    }

    public Tween AnimateRiftConsume(Vector2 riftCenter)
    {
        var anim = GetComponent<VCPlanetAnimConsume>();
        anim.Setup(this);
        var inner = anim.StartAnimation(riftCenter).OnComplete(() => Discard());
        return WrapInSequence(inner);
    }

    public Tween AnimateTerraformAway()
    {
        var anim = GetComponent<VCPlanetAnimTerraformAway>();
        anim.Setup(this);
        var inner = anim.StartAnimation().OnComplete(() => Discard());
        return WrapInSequence(inner);
    }

    /// <summary>
    /// Gives callers an outer sequence, so they can chain or kill it without touching the
    /// component's own tween.
    /// </summary>
    private Tween WrapInSequence(Tween wrapped) => DOTween.Sequence().Append(wrapped);
}
