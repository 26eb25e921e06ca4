/*
 * Logs a value, optionally as "label: value", and returns it unchanged, so a call can wrap an
 * expression inline.
 */
using UnityEngine;

namespace Slipways.Debugging
{
    public class Logging
    {
        public static T Logged<T>(T something) {
            Debug.Log(something);
            return something;
        }
        public static T Logged<T>(string label, T something) {
            Debug.Log($"{label}: {something}");
            return something;
        }
    }
}
