/*
 * Spawns and animates loose asteroid debris. Create clones a prefab several times per source part,
 * pushes and spins each clone away from the parent view, and calls Setup to record its starting
 * scale and color. FixedUpdate then darkens, slows and shrinks the clone until it destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Meve.Randomizing;
using Meve.Async;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Explosions;
using Slipways.General.UI;
using Slipways.Rendering.Holograms;
using Slipways.Main.Things.Nodes.Views.Chromes;
using Slipways.General.Audio;
using Slipways.Closeups.Scenes.PlanetCloseup.Models;
using Slipways.Main.Things.Structures.Views;
using TMPro;
using Slipways.General.Maths;

namespace Slipways.Main.Things.Structures.Views.Individual.Asteroids {
  public class DVAsteroidDebris : MonoBehaviour {
	public float shrinkTime = 0.5f;
	public float disappearTime = 1f;
	public float initialSpeed = 3f;
	public float torque = 2f;
	public float dragFactor = 0.93f;
	public float blackenTime = 0.5f;
	private float _time;
	private Rigidbody _rigidbody;
	private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
	public MeshRenderer renderer;
	private Vector3 _initialScale;
	private MaterialPropertyBlock _props;
	private Color _initialColor;

	public static IEnumerable<DVAsteroidDebris> Create(View parent, IEnumerable<Transform> parts, int multiplier) {
	  var retVal = new List<DVAsteroidDebris>();
	  var prefab = Resources.Load<GameObject>("Main/Asteroids/AsteroidDebris");
	  // Copy i is scaled by 0.8 * scaleF^(i+1), so copies get smaller in turn. With multiplier 5,
	  // scaleF is about 0.925, and the copies run from about 0.74 down to 0.54 of the part's
	  // scale.
	  float scaleF = Mathf.Pow(0.625f, 1f / (multiplier + 1));
	  foreach (var part in parts) {
		for (int i = 0; i < multiplier; i++) {
		  var obj = Instantiate(prefab);
		  var t = obj.transform;
		  var rb = obj.GetComponent<Rigidbody>();
		  var ast = obj.GetComponent<DVAsteroidDebris>();
		  // The clone has no parent, so these local values take on the part's world position and
		  // rotation.
		  t.localPosition = part.position;
		  t.localRotation = part.rotation;
		  t.localScale = part.localScale;
		  t.localScale *= 0.8f * Mathf.Pow(scaleF, i + 1);
		  t.localPosition += UnityEngine.Random.insideUnitSphere * 0.1f;
		  t.localRotation *= Quaternion.AngleAxis(i * 45f, UnityEngine.Random.onUnitSphere);
		  // The push points away from the parent view's position, at initialSpeed times a random
		  // 0.6–1. Its depth component is then cut to 40%.
		  var direction = (t.localPosition - parent.transform.position).normalized * ast.initialSpeed * Randomness.Float(0.6f, 1f);
		  direction.z *= 0.4f;
		  rb.AddForce(direction, ForceMode.VelocityChange);
		  rb.AddTorque(UnityEngine.Random.onUnitSphere * ast.torque * Randomness.Float(0.6f, 1f), ForceMode.VelocityChange);
		  // Setup must run after the scale is set, because it stores that scale as the one
		  // FixedUpdate shrinks from. FixedUpdate also relies on the rigidbody and property block
		  // that Setup creates.
		  ast.Setup();
		  retVal.Add(ast);
		}
	  }
	  return retVal;
	}

	public void Setup() {
	  _rigidbody = GetComponent<Rigidbody>();
	  _initialScale = transform.localScale;
	  _initialColor = renderer.sharedMaterial.GetColor(BaseColor);
	  _props = new MaterialPropertyBlock();
	}

	private void FixedUpdate() {
	  _time += Time.fixedDeltaTime;
	  float blacken = Mathf.Clamp01(_time / blackenTime);
	  _props.SetColor(BaseColor, _initialColor * (1f - blacken));
	  renderer.SetPropertyBlock(_props);
	  // This applies once per physics step, so with 0.93 the speed falls to about 48% after ten
	  // steps.
	  _rigidbody.velocity *= dragFactor;
	  // A clamped InverseLerp from disappearTime down to shrinkTime. With the defaults, the scale
	  // stays full until 0.5 s, is half at 0.75 s, and reaches zero at 1 s, when the object is
	  // destroyed.
	  float trans = Mathf.InverseLerp(disappearTime, shrinkTime, _time);
	  transform.localScale = _initialScale * trans;
	  if (trans <= 0f) {
		Destroy(gameObject);
	  }
	}
  }
}
