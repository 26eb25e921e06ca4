/*
 * PID controller that turns the offset returned by a targeting function into a steering vector.
 * ResetTarget installs the function and clears the integral, derivative and previous error; until
 * it is called, each update returns zero. Each update trims a small dead zone off the error,
 * scales the error by a blending weight, adds to a leaky integral, smooths the derivative, and
 * sums the three terms times their gains. It uses fixedDeltaTime as its step. TgtReachAndHold
 * builds a targeting function that aims at where the ship is heading rather than where it is.
 */
using System;
using UnityEngine;

namespace Slipways.Closeups.Scenes.ShipAndGate.Views
{
    public class ShipPidControl
    {
        public ShipPidControl(float proportionalGain, float integralGain, float differentialGain)
        {
            _proportionalGain = proportionalGain;
            _integralGain = integralGain;
            _differentialGain = differentialGain;
        }

        public void ResetTarget(Func<Rigidbody, Vector3> newTarget)
        {
            _targetingFn = newTarget;
            _errorIntegral = Vector3.zero;
            _errorDerivative = Vector3.zero;
            _currentError = null;
        }

        private float _proportionalGain;
        private float _integralGain;
        private float _differentialGain;
        private Func<Rigidbody, Vector3> _targetingFn;
        private float _maxSpeed;

        private Vector3 _errorIntegral;
        private Vector3 _errorDerivative;
        private Vector3? _currentError;

        public Vector3 UpdateStateAndReturnOutput(Rigidbody ship, float blendingWeight)
        {
            if (_targetingFn == null) return Vector3.zero;
            var distance = _targetingFn(ship);
            // Shortens the error by 0.02 units, never below zero: an error of 0.5 becomes 0.48,
            // and one of 0.01 becomes zero, leaving a small dead zone at the target.
            distance = distance.normalized * Mathf.Max(0f, distance.magnitude - 0.02f);
            distance *= blendingWeight;
            
            _errorIntegral += distance * Time.fixedDeltaTime;
            // The integral decays by 1% each step, so a steady error makes it level off instead of
            // growing forever.
            _errorIntegral *= 0.99f;

            // On the first step after a reset there is no previous error, so the derivative stays
            // zero instead of spiking.
            if (_currentError != null)
            {
                var currentDerivative = (distance - _currentError.Value) / Time.fixedDeltaTime;
                // Moves 30% of the way toward the raw derivative each step, which damps
                // step-to-step noise.
                _errorDerivative =
                    Vector3.Lerp(_errorDerivative, currentDerivative, 0.3f);
            }

            var result = _proportionalGain * distance + _integralGain * _errorIntegral + _differentialGain * _errorDerivative;
            _currentError = distance;

            return result;
        }

        public static Func<Rigidbody, Vector3> TgtReachAndHold(Vector3 position, float holdingTime, float maxSpeed) =>
            ship =>
            {
                // Estimated seconds until arrival at the current speed. The 0.01 avoids a division
                // by zero when the ship is still.
                var relativeReachingTime = (ship.position - position).magnitude / (ship.velocity.magnitude + 0.01f);
                var velocityProportion = ship.velocity.magnitude / maxSpeed;
                
                // 1 when arrival is immediate and 0 at 0.6 s or more. Near arrival it pushes
                // velocityProportion toward 1.
                var realHoldingTime = Mathf.Clamp01(Mathf.InverseLerp(0.6f, 0f, relativeReachingTime));
                relativeReachingTime = Mathf.Max(holdingTime, relativeReachingTime);
                velocityProportion = Mathf.Lerp(velocityProportion, 1f, realHoldingTime);

                // The predicted point looks at least holdingTime ahead, so the returned offset
                // keeps correcting the ship's future position as it closes in.
                var expectedPoint = ship.position + ship.velocity * relativeReachingTime * velocityProportion;
                return position - expectedPoint;
            };
    }
}
