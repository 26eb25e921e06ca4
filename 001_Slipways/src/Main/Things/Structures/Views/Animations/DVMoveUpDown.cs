/*
 * Bobs a transform along local up around its starting position, offsetting it by amplitude ×
 * sin(time × speed) each frame.
 */
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Animations {
  public class DVMoveUpDown : MonoBehaviour {
    public float speed = 1;
    public float amplitude = 1;
    public Transform movedTransform;

    private Vector3 _referencePos;

    private void Start() {
      _referencePos = movedTransform.localPosition;
    }

    private void Update() {
      var sine = Mathf.Sin(Time.time * speed);
      movedTransform.localPosition = _referencePos + Vector3.up * amplitude * sine;
    }
  }
}
