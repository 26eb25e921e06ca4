/*
 * Flickers a billboard by sampling the green channel of a noise texture along its vertical centre
 * line over time. The sample is shifted into the range -0.5 to 0.5 and scaled by amplitude. It
 * then drives an alpha factor of 1 + n and a move along local back from the starting position.
 */
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Animations {
  public class DVBillboardFlicker : MonoBehaviour {
    private static readonly int PropAlpha = Shader.PropertyToID("_AlphaFactor");
    private static readonly int PropSize = Shader.PropertyToID("_SizeFactor");

    public MeshRenderer billboard;
    public Texture2D noise;
    public float speed = 1;
    public float amplitude = 1;
    public float move = 0.2f;

    private Transform _transform;
    private Vector3 _referencePos;
    private MaterialPropertyBlock _props;

    private void Start() {
      _props = new MaterialPropertyBlock();
      _transform = billboard.transform;
      _referencePos = _transform.localPosition;
    }

    private void Update() {
      // Nothing is drawn until Start has created the property block and captured the reference
      // position.
      if (_props == null) {
        return;
      }

      // Green 0.8 with amplitude 1 gives n = 0.3, an alpha factor of 1.3 and a move of 0.06
      // backwards with the default move of 0.2.
      var nValue = noise.GetPixelBilinear(0.5f, Time.time * speed).g - 0.5f;

      nValue *= amplitude;
      _props.SetFloat(PropAlpha, 1 + nValue);

      billboard.SetPropertyBlock(_props);
      _transform.localPosition = _referencePos + Vector3.back * move * nValue;
    }
  }
}
