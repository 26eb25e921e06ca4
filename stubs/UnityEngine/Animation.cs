// Stand-in for the game engine's animation (UnityEngine, UnityEngine.Playables): the animator
// holds the parameters set on it and animates nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> _params = new Dictionary<string, object>();
        private readonly HashSet<string> _triggers = new HashSet<string>();

        public void SetInteger(string name, int value) => _params[name] = value;
        public void SetFloat(string name, float value) => _params[name] = value;
        public void SetBool(string name, bool value) => _params[name] = value;
        public void SetTrigger(string name) => _triggers.Add(name);
        public void ResetTrigger(string name) => _triggers.Remove(name);

        /// <summary>Advances the animator by deltaTime: a pass consumes the triggers set.</summary>
        public void Update(float deltaTime) => _triggers.Clear();
        public void StopPlayback() { }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1 }
}
