/*
 * Sets up and triggers the whole slipgate closeup. The inner and outer rings turn at the same
 * speed in opposite directions, and Punch fires every part's pulse at once along with 10 flare
 * particles.
 */
using UnityEngine;

namespace Slipways.Closeups.Gates
{
    public class DVSlipgateCloseup: MonoBehaviour
    {
        public float rotationSpeed = 25;
        public DVGateRing innerRing, outerRing;
        public DVGateNexus nexus;

        public DVGateRay ray;
        public ParticleSystem flare;

        public void Setup()
        {
            innerRing.Setup(rotationSpeed);
            outerRing.Setup(-rotationSpeed);
            nexus.Setup();
            ray.Setup();
        }

        [NaughtyAttributes.Button("Punch")]
        public void Punch()
        {
            innerRing.Punch();
            outerRing.Punch();
            nexus.Punch();
            ray.Punch();
            flare.Emit(10);
        }
    }
}
