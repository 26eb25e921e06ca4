/*
 * Plays the AudioSource on the same GameObject when its inspector button is pressed.
 */
using UnityEngine;

namespace Slipways.Debugging
{
    public class DebugAudioPlay : MonoBehaviour
    {

        [NaughtyAttributes.Button]
        public void PlayIt()
        {
            GetComponent<AudioSource>().Play();
        }
    }
}
