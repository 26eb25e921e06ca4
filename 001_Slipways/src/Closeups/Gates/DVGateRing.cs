/*
 * Spins a ring transform around its local z axis and slides it along z. Setup records the starting
 * rotation and z distance as the base values. Punch sets the spin to -5 times the desired speed,
 * and Update then eases it back toward that speed each frame. At the same time, a tween pulls the
 * ring to half its base distance in 0.05 s and returns it over 0.8 s.
 */
using DG.Tweening;
using Slipways.General.Maths;
using UnityEngine;

namespace Slipways.Closeups.Gates
{
    public class DVGateRing: MonoBehaviour
    {
        public Transform ring;
        
        private Quaternion _baseRotation;
        private float _baseDistance;

        private float _rotationSpeed;
        private float _rotation;
        private float _desiredSpeed;
        private float _distance;

        public void Setup(float desiredRotationSpeed)
        {
            _desiredSpeed = desiredRotationSpeed;
            _baseRotation = ring.localRotation;
            _baseDistance = ring.localPosition.z;
            _distance = _baseDistance;
        }

        public void Punch()
        {
            _rotationSpeed = -5 * _desiredSpeed;
            DOTween.Kill(this);
            DOTween.Sequence()
                .Append(DOTween.To(() => _distance, v => _distance = v,  _baseDistance * 0.5f, 0.05f).SetEase(Ease.OutCirc))
                .Append(DOTween.To(() => _distance, v => _distance = v, _baseDistance, 0.8f).SetEase(Ease.InOutCubic))
                .SetId(this);
        }
        
        void Update()
        {
            _rotationSpeed = Lerps.DtLerp(_rotationSpeed, _desiredSpeed, 0.92f);
            _rotation += _rotationSpeed * Time.deltaTime;
            // The spin is applied on top of the stored base rotation, so the ring keeps its
            // authored orientation. Its x and y positions are forced to 0.
            ring.localRotation = Quaternion.Euler(0, 0, _rotation) * _baseRotation;
            ring.localPosition = new Vector3(0, 0, _distance);
        }
    }
}
