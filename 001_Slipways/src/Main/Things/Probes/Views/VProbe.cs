/*
 * Flies a launched probe from its start position toward its target with Unity physics and calls
 * Scan once it has passed the target. Setup applies two velocity kicks, and after a short delay
 * FixedUpdate steers the probe with forces.
 */
namespace Slipways.Main.Things.Probes.Views;

using Slipways.General.Audio;

using UnityEngine;
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Views;

/// <summary>
/// The type of probe that actually flies around.
/// </summary>
public class VProbe : View<Probe>
{
    public float delay = 0.6f;
    
    /// <summary>
    /// Force of this probe.
    /// </summary>
    public float acceleration;

    private Rigidbody _rb;
    private float _time;
    
    protected override void OnInitialize()
    {
        transform.position = Target.StartPosition;

        _rb = GetComponent<Rigidbody>();
        _rb.position = transform.position;

        var diff = Target.TargetPosition - Target.StartPosition;
        // Example: a distance of 5 gives 1, and a distance of 10 gives 4, which is capped to 2.2.
        // The backward kick therefore grows with distance up to a limit.
        var dist2 = Mathf.Pow(diff.magnitude / 5, 2); // lowering the acceleration for closer flights and causing a pause at distances
        dist2 = Mathf.Min(dist2, 2.2f); 

        var backupForce = Vector3.back * acceleration * 0.25f * dist2;
        // VelocityChange sets the starting speed directly, without regard to mass.
        _rb.AddForce(backupForce, ForceMode.VelocityChange);
        
        var lookForce = diff.normalized * acceleration * 0.2f;
        _rb.AddForce(lookForce, ForceMode.VelocityChange);

        AnimateIn();
        SoundCue.ProbeLaunched.Play();
        HackRenderQueues();
    }

    private void HackRenderQueues()
    {
        foreach (var mr in GetComponentsInChildren<MeshRenderer>())
        {
            // Renderer.materials returns instances for this renderer, so raising their queue to
            // 3001 affects only this probe.
            foreach (var mat in mr.materials)
            {
                mat.renderQueue = 3001;
            }
        }
    }

    private void AnimateIn()
    {
        transform.localScale = Vector3.zero;
        transform.DOScale(Vector3.one, 0.2f);
    }

    private void FixedUpdate()
    {
        var diff = Target.TargetPosition - transform.position;
        var acc = diff.normalized * acceleration;
        
        // Before delay seconds have passed the probe coasts on its kicks. After that it
        // accelerates toward the target and is pulled back toward z = 0 in proportion to its
        // depth.
        if (_time > delay)
        {
            _rb.AddForce(acc * 5, ForceMode.Acceleration);
            _rb.AddForce(Vector3.back * transform.position.z * acceleration * 0.4f, ForceMode.Acceleration);
        }
        
        _time += Time.fixedDeltaTime;
        transform.rotation = Quaternions.SafeLook(diff, Vector3.back);
        
        diff.z = 0;
        // Once the remaining planar offset points against the launch direction, the probe has
        // passed the target and Scan is called.
        if (Vector3.Dot(diff, Target.TargetPosition - Target.StartPosition) < 0)
        {
            Target.Scan();
        }
    }
}
