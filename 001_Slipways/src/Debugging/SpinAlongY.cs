/*
 * Spins the object about its local Y axis at spinSpeed degrees per second, replacing its local
 * rotation every frame.
 */
using UnityEngine;
using Random = System.Random;

namespace Slipways.Debugging
{
    public class SpinAlongY : MonoBehaviour
    {
        public float spinSpeed = 5;
        
        private float _degrees;

        private void Update()
        {
            transform.localRotation = Quaternion.Euler(0, _degrees,0);
            
            _degrees += Time.deltaTime * spinSpeed;
        }
    }
}
