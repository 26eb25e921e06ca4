/*
 * Turns the application focus callback into an ApplicationFocusChanged event that carries the new
 * focus state. The EventSystem is looked up on the first focus change and cached, and no event is
 * sent while it cannot be found.
 */
using Meve.Worlds.Events;
using Meve.Worlds.Services;


namespace Slipways.General.UI
{
    public class AppEventsService : MonoBehaviourService
    {
        public static class Events
        {
            public static readonly Event<bool> ApplicationFocusChanged = new Event<bool>("ApplicationFocusChanged");
        }

        private EventSystem _eventSys;

        private void OnApplicationFocus(bool hasFocus)
        {
            if (_eventSys == null)
            {
                _eventSys = Services?.Get<EventSystem>();
            }

            _eventSys?.Trigger(this, Events.ApplicationFocusChanged, hasFocus);
        }
    }
}
