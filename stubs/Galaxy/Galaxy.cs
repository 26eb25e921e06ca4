// Stand-in for the GOG Galaxy store client library (Galaxy.Api): it starts, but no user signs in and
// nothing is owned; sign-in answers with a failure to the listeners; achievements are held in memory.
using System;
using System.Collections.Generic;

namespace Galaxy.Api
{
    public class InitParams
    {
        public InitParams(string clientID, string clientSecret)
        {
            ClientID = clientID;
            ClientSecret = clientSecret;
        }

        public string ClientID { get; }
        public string ClientSecret { get; }
    }

    public class GalaxyID
    {
        public GalaxyID(ulong value)
        {
            Value = value;
        }

        public ulong Value { get; }

        public override string ToString() => Value.ToString();
    }

    public abstract class IAuthListener
    {
        public enum FailureReason
        {
            FAILURE_REASON_UNDEFINED,
            FAILURE_REASON_GALAXY_SERVICE_NOT_SIGNED_IN,
        }

        public abstract void OnAuthSuccess();
        public abstract void OnAuthFailure(FailureReason failureReason);
        public abstract void OnAuthLost();
    }

    public abstract class IUserStatsAndAchievementsRetrieveListener
    {
        public enum FailureReason
        {
            FAILURE_REASON_UNDEFINED,
            FAILURE_REASON_CONNECTION_FAILURE,
        }

        public abstract void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID);
        public abstract void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason);
    }

    /// <summary>Hears every sign-in result from creation until disposed.</summary>
    public abstract class GlobalAuthListener : IAuthListener, IDisposable
    {
        protected GlobalAuthListener()
        {
            GalaxyInstance.Listeners.Add(this);
        }

        public void Dispose() => GalaxyInstance.Listeners.Remove(this);
    }

    /// <summary>Hears every stats request's result from creation until disposed.</summary>
    public abstract class GlobalUserStatsAndAchievementsRetrieveListener : IUserStatsAndAchievementsRetrieveListener, IDisposable
    {
        protected GlobalUserStatsAndAchievementsRetrieveListener()
        {
            GalaxyInstance.Listeners.Add(this);
        }

        public void Dispose() => GalaxyInstance.Listeners.Remove(this);
    }

    public class IUser
    {
        public void SignInGalaxy(bool requireOnline)
        {
            // No user is signed in to the client: the listeners hear a failure on the next ProcessData.
            GalaxyInstance.Pending.Enqueue(() =>
            {
                foreach (var listener in GalaxyInstance.Snapshot<IAuthListener>())
                {
                    listener.OnAuthFailure(IAuthListener.FailureReason.FAILURE_REASON_GALAXY_SERVICE_NOT_SIGNED_IN);
                }
            });
        }

        public bool SignedIn() => false;

        public bool IsLoggedOn() => false;

        public GalaxyID GetGalaxyID() => new GalaxyID(0);
    }

    public class IStats
    {
        private readonly HashSet<string> _unlocked = new HashSet<string>();

        public void RequestUserStatsAndAchievements(GalaxyID userID)
        {
            // The user is not signed in, so there are no stats to fetch.
            GalaxyInstance.Pending.Enqueue(() =>
            {
                foreach (var listener in GalaxyInstance.Snapshot<IUserStatsAndAchievementsRetrieveListener>())
                {
                    listener.OnUserStatsAndAchievementsRetrieveFailure(userID, IUserStatsAndAchievementsRetrieveListener.FailureReason.FAILURE_REASON_CONNECTION_FAILURE);
                }
            });
        }

        public void SetAchievement(string name) => _unlocked.Add(name);

        /// <summary>
        /// The real GetAchievement reports when an unlocked achievement was unlocked; here
        /// unlockTime is always 0.
        /// </summary>
        public void GetAchievement(string name, ref bool unlocked, ref uint unlockTime)
        {
            unlocked = _unlocked.Contains(name);
            unlockTime = 0;
        }

        /// <summary>
        /// Empty in this stub: nothing is stored and no listener is told, while the real call
        /// stores stats and achievements on Galaxy's servers. Here unlocks live only in this
        /// IStats, which Shutdown drops and a new Init replaces.
        /// </summary>
        public void StoreStatsAndAchievements()
        {
        }

        public void ResetStatsAndAchievements() => _unlocked.Clear();
    }

    public static class GalaxyInstance
    {
        internal static readonly List<object> Listeners = new List<object>();
        internal static readonly Queue<Action> Pending = new Queue<Action>();

        private static IUser s_user;
        private static IStats s_stats;

        public static void Init(InitParams initParams)
        {
            s_user = new IUser();
            s_stats = new IStats();
        }

        public static IUser User() => s_user ?? throw new InvalidOperationException("Galaxy is not initialized.");

        public static IStats Stats() => s_stats ?? throw new InvalidOperationException("Galaxy is not initialized.");

        /// <summary>Delivers the answers queued since the last call.</summary>
        public static void ProcessData()
        {
            while (Pending.Count > 0)
            {
                Pending.Dequeue()();
            }
        }

        public static void Shutdown(bool unloadModule)
        {
            s_user = null;
            s_stats = null;
            Pending.Clear();
        }

        internal static List<T> Snapshot<T>()
        {
            var found = new List<T>();
            foreach (var listener in Listeners)
            {
                if (listener is T typed) found.Add(typed);
            }
            return found;
        }
    }
}
