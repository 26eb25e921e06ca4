/*
 * A pooled, headless explosion effect with a colored glow and a white smoke layer. Spawn or Setup
 * resets all state and rates, and Move sets a velocity and drag that FixedUpdate applies. Update
 * grows both layers toward the target size and fades them once the glow passes half that size. It
 * discards the view when the smoke is nearly invisible. Every frame the state goes to both
 * renderers through one shared MaterialPropertyBlock.
 */
using UnityEngine;
using Meve.Randomizing;
using Meve.Worlds.Views;

namespace Slipways.Main.Things.Explosions
{
  public class HVExplosion : HeadlessView {
    public MeshRenderer glowR;
    public MeshRenderer smokeR;
    MaterialPropertyBlock _props;

    // Dynamically updated
    Vector3 _speed = Vector3.zero;
    float _drag = 1f;
    float _size;

    // Static
    float _glowSize, _glowAlpha, _glowPinch, _glowRot;
    float _smokeSize, _smokeAlpha, _smokeRot;
    Color _glowColor;

    // Precalculated
    float _glowSizeLerp, _smokeSizeLerp, _glowSizeGrowth, _smokeSizeGrowth, _glowAlphaMul, _smokeAlphaMul;

    // Meta
    static readonly int Tint = Shader.PropertyToID("_Tint");
    static readonly int Thickness = Shader.PropertyToID("_Thickness");
    static readonly int AlphaFactor = Shader.PropertyToID("_AlphaFactor");
    static readonly int Pinch = Shader.PropertyToID("_Pinch");
    static readonly int Rotation = Shader.PropertyToID("_Rotation");

    public static HVExplosion Spawn(ViewSystem views, Vector3 location, Color color, float size, float evolutionSpeed, float brightness = 1f) {
      var explosion = views.SpawnHeadless<HVExplosion>();
      explosion.Setup(location, color, size, evolutionSpeed, brightness);
      return explosion;
    }

    public void Setup(Vector3 location, Color color, float size, float evolutionSpeed, float brightness = 1f)
		{
			transform.position = location;

			_props = new MaterialPropertyBlock();
			_glowColor = color;
			_size = size;
			_glowRot = Randomness.Float(0f, 6.28f);
			_smokeRot = Randomness.Float(0f, 6.28f);
      _glowSize = _smokeSize = 0f;
      _glowAlpha = 3f * brightness;
      _smokeAlpha = 2.75f;
      _glowPinch = 1f;

      // The smoke sits 0.2 forward of the glow, jittered by up to 0.1 in any direction.
      smokeR.transform.localPosition = Vector3.forward * 0.2f + Random.insideUnitSphere * 0.1f;

      PrecalculateFactors(evolutionSpeed);
      UpdateView();
    }

		public void Move(Vector3 speed, float drag)
		{
			this._speed = speed;
			this._drag = drag;
		}

    void PrecalculateFactors(float evolutionSpeed) {
      // Per-frame factors are raised to evolutionSpeed, so speed 2 acts like two frames at speed
      // 1: the glow lerp is 1 − 0.91² ≈ 0.17 and the glow alpha factor 0.94² ≈ 0.88.
      _glowSizeLerp = 1f - Mathf.Pow(0.91f, evolutionSpeed);
      _smokeSizeLerp = 1f - Mathf.Pow(0.94f, evolutionSpeed);
      _glowSizeGrowth = 0.01f * evolutionSpeed;
      _smokeSizeGrowth = 0.011f * evolutionSpeed;
      _glowAlphaMul = Mathf.Pow(0.94f, evolutionSpeed);
      _smokeAlphaMul = Mathf.Pow(0.96f, evolutionSpeed);
    }

		void FixedUpdate()
		{
			transform.localPosition += _speed * Time.fixedDeltaTime;
			// Drag is a per-step multiplier: 1 keeps the speed, and 0.9 removes 10% each fixed
			// step.
			_speed *= _drag;
		}

    void Update() {
      _glowSize += Mathf.Max(0f, _size - _glowSize) * _glowSizeLerp;
      _glowSize += _glowSizeGrowth;
      // Smoke growth follows the glow's remaining gap to _size, not the smoke's own.
      _smokeSize += Mathf.Max(0f, _size - _glowSize) * _smokeSizeLerp;
      _smokeSize += _smokeSizeGrowth;
      if (_glowSize > _size * 0.5f) {
        _glowAlpha *= _glowAlphaMul;
        _smokeAlpha *= _smokeAlphaMul;
      }
      
      // At evolution speed 1, smoke alpha 2.75 drops below 0.0001 after about 251 fading frames,
      // since 0.96ⁿ must fall under 1/27500.
      if (_smokeAlpha < (1f / 10000f)) {
        // do not "destroy game object" because we need to return to pool
        Discard();
        return;
      }

      _glowPinch *= 1.005f;

      UpdateView();
    }

    void UpdateView() {
      _props.SetColor(Tint, _glowColor);
      _props.SetFloat(Thickness, _glowSize);
      _props.SetFloat(AlphaFactor, _glowAlpha);
      _props.SetFloat(Pinch, _glowPinch);
      _props.SetFloat(Rotation, _glowRot);
      glowR.SetPropertyBlock(_props);

      // The block still holds the glow's pinch, so the smoke renderer receives it too, while the
      // other values are overwritten.
      _props.SetColor(Tint, Color.white);
      _props.SetFloat(Thickness, _smokeSize);
      _props.SetFloat(AlphaFactor, _smokeAlpha);
      _props.SetFloat(Rotation, _smokeRot);
      smokeR.SetPropertyBlock(_props);
    }
  }
}
