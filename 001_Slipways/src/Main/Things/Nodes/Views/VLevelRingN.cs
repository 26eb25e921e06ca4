/*
 * Draws a ring behind a node whose scale, color and glow follow the node's level, and animates it
 * whenever what it shows changes. OnMount builds the ring, adds a hidden particle child, and
 * subscribes UpdateView to the planet-generated event. UpdateView hides the ring for negative
 * levels. Otherwise it redraws only when the level or the resource-shortage flag differs from the
 * latched values. It then chooses between a plain intro and a level-up burst. Both animations
 * first finish any tweens tagged with this view, so they never run on top of each other.
 */
using System.Linq;
using DG.Tweening;
using Slipways.General.Animations;
using Slipways.Main.Things.Nodes.Effects;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Rendering.Meshes;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Views;

public class VLevelRingN : View<INode>
{
    /// <summary>
    /// These arrays are indexed directly by level, so each needs an entry for every level the ring
    /// can show; nothing here checks bounds.
    /// </summary>
    public Color[] colorByLevel;
    public float[] scaleByLevel;

    public float[] highlightByLevel; 
         
    public Color[] particleColorByLevel;
        
    public Material ringMaterial;
    public GameObject particlePrefab;
    /// <summary>
    /// Values are written through a MaterialPropertyBlock, so they override only this renderer
    /// rather than the shared ringMaterial.
    /// </summary>
    public static readonly int HighlightP = Shader.PropertyToID("_Highlight");
    public static readonly int ColorP = Shader.PropertyToID("_Color");

    [Tooltip("Color for LV0 planets that have their penalties neutralized.")]
    public Color neutralizedColor;

    private Transform _ring;
    private MeshRenderer _ringRenderer;
    private ParticleSystem _levelUpParticles;
        
    private MaterialPropertyBlock _props;
    private float _baseScale;
    private Color _baseColor;
    private float _baseHighlight;

    /// <summary>
    /// Starting at -1 and false makes the first non-negative level count as a change, and its
    /// Previous of -1 selects AnimateIn.
    /// </summary>
    private Latch<int> _displayedLevel = -1;
    private Latch<bool> _neutralized = false;

    public INode Node => Target;

    public override Transform DetermineHost()
    {
        return Target.MainView.transform;
    }

    protected override void OnMount()
    {
        var go = MeshGeneration.CreateGameObjectForRendering(World.Only<CommonMeshes>().NormalizedFullRing,
            ringMaterial,
            transform, 0);
            
        _ringRenderer = go.GetComponent<MeshRenderer>();
        _ring = go.transform;
        _ring.localRotation = Quaternion.Euler(0, 0, -90);
        _ring.localPosition = Vector3.forward * 0.2f;
            
        var particles = Instantiate(particlePrefab, _ring, false);
        _levelUpParticles = particles.GetComponent<ParticleSystem>();
        // Only AnimateLevelUp turns the particles on, and its sequence turns them off again.
        _levelUpParticles.gameObject.SetActive(false);

        _props = new MaterialPropertyBlock();

        Node.ListenTo<Generation.GeneratedPlanet>(Planets.Planet.Events.GeneratedPlanetAvailable, UpdateView, this);
    }

    public void UpdateView()
    {
        var level = Node.Level;

        var hasShortages = false;
            
        // only planets on LV 0 can have this penalty
        if (level == 0)
        {
            // The flag is true when any effect of any quality is a BlockFlows in the
            // ResourceShortages category; it then selects neutralizedColor.
            hasShortages = Node.GetQualities().SelectMany(q=>q.GetEffects(Node)).Any(e=>e is BlockFlows blockFlows && blockFlows.Category == Empires.Flows.FlowCategory.ResourceShortages);
        }
            
        if (level < 0)
        {
            gameObject.SetActive(false);

            // Resetting both latches means that when the level comes back to 0 or above, Previous
            // is -1 and the ring animates in again.
            _displayedLevel.Value = -1;
            _neutralized.Value = false;
            return;
        }
            
        // needed since it can also be triggered when the planet stops being neutralized
        var levelChanges = _displayedLevel.WasNot(level);
        // Both latches are checked before branching, so a change in either one redraws the ring.
        var neutralizedChanged = _neutralized.WasNot(hasShortages);
            
        if (levelChanges || neutralizedChanged)
        {
            gameObject.SetActive(true);

            // Example: an obstruction radius of 2, an object radius of 1 and a scaleByLevel entry
            // of 1.1 give 2 × 0.72 = 1.44, then × Lerp(1, 2, 0.5) = 1.5 to get 2.16, then × 1.1 =
            // 2.376.
            var scale = Node.Element<Obstructions.CircularObstruction>().ObstructionRadius;
            scale *= 0.72f; 
            scale *= Mathf.Lerp(1.0f, Node.NodeView.ObjectRadius * 2f, 0.5f);
            scale *= scaleByLevel[Node.Level];

            _baseScale = scale;
            _ringRenderer.transform.localScale = _baseScale * Vector3.one;

            var neutralized = hasShortages;
            var color = neutralized ? neutralizedColor : colorByLevel[level];
            _baseColor = color;
            // Example: a color alpha of 0.8 and a highlightByLevel entry of 0.5 give 0.8 − 0.6 +
            // 0.5 = 0.7.
            _baseHighlight = color.a - 0.6f + highlightByLevel[level];
            _props.SetColor(ColorP, _baseColor);
            _props.SetFloat(HighlightP, _baseHighlight);
            _ringRenderer.SetPropertyBlock(_props);

            // A level-up is only a rise from a real earlier level, such as 1 to 2. A first show
            // from -1, or a drop from 2 to 1, uses AnimateIn instead.
            if ((_displayedLevel.Previous < 0) || (_displayedLevel.Previous >= _displayedLevel.Value))
            {
                AnimateIn();
            }
            else
            {
                AnimateLevelUp();
            }
        }
    }
        
    private void AnimateIn()
    {
        // Passing true completes running tweens with this id, so their end values are applied
        // before the new ones start.
        DOTween.Kill(this, true);

        var t = transform;

        t.DoScaleIn(0.3f, 0.3f)
            .SetEase(Tweening.OutOvershoot(0.2f))
            .SetId(this);

        // The glow starts at double the base value and eases back to the base over 0.2 s.
        _props.SetFloat(HighlightP, _baseHighlight * 2f);
            
        _ringRenderer.DoPropertyBlock(_props, HighlightP, _baseHighlight, 0.2f)
            .SetEase(Ease.InOutCubic)
            .SetId(this);
    }
        
    private void AnimateLevelUp()
    {
        DOTween.Kill(this, true);

        // The glow jumps by 12 × alpha and the ring starts 8% larger. Both ease back over 0.7 s
        // while the ring turns 180° about its local y axis.
        _props.SetFloat(HighlightP, _baseHighlight + 12f * _baseColor.a);

        _ring.localScale = _baseScale * 1.08f * Vector3.one;
        _ringRenderer.SetPropertyBlock(_props);
            
        _levelUpParticles.gameObject.SetActive(true);
        var emission = _levelUpParticles.emission;
        emission.rateOverTime = 1000f;
        var main = _levelUpParticles.main;
        main.startColor = particleColorByLevel[Node.Level];
        _levelUpParticles.Play();
            
        var newRot = _ring.localRotation.eulerAngles + new Vector3(0, -180, 0);

        _ring.DOLocalRotate(newRot, 0.76f)
            .SetEase(Tweening.OutOvershoot(0.1f))
            .SetId(this);

        _ring.DOScale(_baseScale, 0.7f)
            .SetEase(Ease.InCubic)
            .SetId(this);
            
        _ringRenderer.DoPropertyBlock(_props, HighlightP, _baseHighlight, 0.7f)
            .SetEase(Ease.InOutCubic)
            .SetId(this);

        // The emission rate falls from 1000 to 0 over 0.7 s. After a further 1 s the particles are
        // stopped and hidden.
        var numAnimation = DOTween.To(() => emission.rateOverTime.constant, (float v) => emission.rateOverTime = v, 0f, 0.7f);
            
        DOTween.Sequence()
            .Append(numAnimation)
            .AppendInterval(1f)
            .OnComplete(()=>
            {
                _levelUpParticles.Stop();
                _levelUpParticles.gameObject.SetActive(false);
            })
            .SetId(this);
    }
}
