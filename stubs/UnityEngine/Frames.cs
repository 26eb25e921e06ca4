// Stand-in for the game engine's player loop (UnityEngine): MonoBehaviour messages, coroutines, Time,
// and EngineHost, the host that runs frames for run/Program.cs and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_registered;
        internal bool m_awoken;
        internal bool m_started;
        // OnEnable has been sent and OnDisable not since: the behaviour takes part in the frame.
        internal bool m_live;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return EngineHost.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine) => EngineHost.StopCoroutines(this, c => c == routine);

        public void StopCoroutine(IEnumerator routine) => EngineHost.StopCoroutines(this, c => c.m_routine == routine);

        public void StopAllCoroutines() => EngineHost.StopCoroutines(this, c => true);
    }

    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine: a stack of enumerators (nested IEnumerators run inside it).</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_waitingFor;
        internal int m_waitFrame;
        internal float m_resumeAt;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
            m_stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float _until = -1f;

        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                if (_until < 0f) _until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < _until) return true;
                _until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => _predicate();
    }

    /// <summary>Frame time. Every frame lasts a fixed 1/60 s so that runs repeat exactly.</summary>
    public static class Time
    {
        internal const float FrameDuration = 1f / 60f;
        internal static bool s_inFixedStep;
        internal static float s_time;
        internal static float s_unscaledTime;
        internal static float s_fixedTime;
        internal static float s_levelLoadTime;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }

        public static float deltaTime => s_inFixedStep ? fixedDeltaTime : FrameDuration * timeScale;
        public static float unscaledDeltaTime => FrameDuration;
        /// <summary>
        /// Unity smooths this over recent frames; here it is just deltaTime.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float time => s_inFixedStep ? s_fixedTime : s_time;
        public static float unscaledTime => s_unscaledTime;
        public static float fixedTime => s_fixedTime;
        public static float timeSinceLevelLoad => s_time - s_levelLoadTime;
        // Counted in frames too, so that runs repeat.
        public static float realtimeSinceStartup => s_unscaledTime;
    }

    /// <summary>
    /// The engine's host: the player loop. run/Program.cs and the tests drive the stand-in engine through
    /// it: Setup(), LoadScene(name), RunFrame() / RunFrames(n) / Run(maxFrames), IsQuitting.
    /// One frame: Start for new behaviours, FixedUpdate and the bodies' moves (as many fixed steps as the
    /// frame's time holds), Update, coroutines, the continuations that awaits posted from the main thread,
    /// tweens (DOTween), LateUpdate, OnGUI for each key event, end-of-frame coroutines, then the deferred
    /// destroys and a scene load asked for during the frame. An exception in a callback is logged and the frame goes on.
    /// </summary>
    public static class EngineHost
    {
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, float at)> s_destroyQueue = new List<(Object, float)>();
        private static string s_pendingScene;
        private static bool s_inFrame;

        private static int s_mainThread = Environment.CurrentManagedThreadId;

        internal static bool IsMainThread => Environment.CurrentManagedThreadId == s_mainThread;

        /// <summary>
        /// The main thread's synchronization context, as the engine has one: what an await on the main
        /// thread posts runs on the main thread in the next frame.
        /// </summary>
        private sealed class MainThreadContext : System.Threading.SynchronizationContext
        {
            internal readonly System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback callback, object state)> Posted = new();

            /// <summary>
            /// Send is not overridden, so it runs the callback at once on the calling thread;
            /// Unity's context queues a Send from another thread for the main thread and waits for
            /// it.
            /// </summary>
            public override void Post(System.Threading.SendOrPostCallback d, object state) => Posted.Enqueue((d, state));

            public override System.Threading.SynchronizationContext CreateCopy() => this;
        }

        private static readonly MainThreadContext s_context = new MainThreadContext();

        /// <summary>Set by Application.Quit(): the loop ends after the current frame.</summary>
        public static bool IsQuitting { get; internal set; }

        /// <summary>Prepares the engine: the player log, the keyboard (standard input unless a reader
        /// is given), and no tween left running from an earlier start.</summary>
        public static void Setup(System.IO.TextReader keyboard = null)
        {
            IsQuitting = false;
            s_mainThread = Environment.CurrentManagedThreadId;
            System.Threading.SynchronizationContext.SetSynchronizationContext(s_context);
            Application.s_persistentDataPath = null;
            Debug.OpenPlayerLog();
            Input.ReadStandardInput(keyboard ?? Console.In);
            DG.Tweening.Core.TweenManager.Clear();
        }

        /// <summary>The MonoBehaviour class that a scene of this name is made from, or null.</summary>
        public static Type FindSceneClass(string sceneName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                var found = types.FirstOrDefault(t => t.Name == sceneName && !t.IsAbstract && typeof(MonoBehaviour).IsAssignableFrom(t));
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Loads a scene now (outside a frame) or at the end of the current frame.</summary>
        public static void LoadScene(string sceneName)
        {
            if (s_inFrame) s_pendingScene = sceneName;
            else DoLoadScene(sceneName);
        }

        private static void DoLoadScene(string sceneName)
        {
            var old = SceneManagement.SceneManager.GetActiveScene();
            foreach (var go in Objects.All)
            {
                if (!go.m_destroyed && go.transform.parent == null && go.m_scene == old) DestroyNow(go);
            }
            SceneManagement.SceneManager.s_active = SceneManagement.SceneManager.NewScene(sceneName);
            Time.s_levelLoadTime = Time.s_time;
            // Unity loads a scene asset listed in the build settings; here a scene is only a new
            // root GameObject with the MonoBehaviour class of the same name added to it.
            var type = FindSceneClass(sceneName);
            if (type == null)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded: no class of that name.");
                return;
            }
            new GameObject(sceneName).AddComponent(type);
        }

        /// <summary>Runs frames until Application.Quit() or maxFrames frames; returns the frames run.</summary>
        public static int Run(int? maxFrames = null)
        {
            int frames = 0;
            while (!IsQuitting && (maxFrames == null || frames < maxFrames.Value))
            {
                RunFrame();
                frames++;
            }
            return frames;
        }

        public static void RunFrames(int count) => Run(count);

        public static void RunFrame()
        {
            if (IsQuitting) return;
            s_mainThread = Environment.CurrentManagedThreadId;
            System.Threading.SynchronizationContext.SetSynchronizationContext(s_context);
            s_inFrame = true;
            try
            {
                Time.frameCount++;
                Time.s_unscaledTime += Time.FrameDuration;
                Time.s_time += Time.FrameDuration * Time.timeScale;
                Input.BeginFrame();

                RunStarts();
                // OnApplicationFocus(true) is sent once, on the first frame; nothing here sends
                // later focus changes as Unity does.
                if (Time.frameCount == 1) SendToAll("OnApplicationFocus", b => b.m_live, true);
                while (Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time)
                {
                    Time.s_fixedTime += Time.fixedDeltaTime;
                    Time.s_inFixedStep = true;
                    SendToAll("FixedUpdate", b => b.m_started && b.m_live);
                    Rigidbody.Simulate(Time.fixedDeltaTime);
                    ResumeCoroutines(c => c.m_waitingFor is WaitForFixedUpdate);
                    Time.s_inFixedStep = false;
                }
                RunStarts();
                SendToAll("Update", b => b.m_started && b.m_live);
                ResumeCoroutines(IsReadyAfterUpdate);
                for (int waiting = s_context.Posted.Count; waiting > 0 && s_context.Posted.TryDequeue(out var posted); waiting--)
                {
                    try
                    {
                        posted.callback(posted.state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                try
                {
                    DG.Tweening.DOTween.ManualUpdate(Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                SendToAll("LateUpdate", b => b.m_started && b.m_live);
                // Unity also calls OnGUI for layout and repaint events every frame; here it runs
                // only once per queued input event, so a frame without input sends no OnGUI.
                foreach (var e in Input.s_events)
                {
                    Event.current = e;
                    SendToAll("OnGUI", b => b.m_started && b.m_live);
                }
                Event.current = null;
                ResumeCoroutines(c => c.m_waitingFor is WaitForEndOfFrame);
                RunDestroys();
            }
            finally
            {
                s_inFrame = false;
            }
            if (s_pendingScene != null)
            {
                var scene = s_pendingScene;
                s_pendingScene = null;
                DoLoadScene(scene);
            }
        }

        // --- Messages ---

        private sealed class Messages
        {
            private readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();

            internal Messages(Type type)
            {
                foreach (var name in new[] { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "FixedUpdate", "OnDisable", "OnDestroy", "OnApplicationFocus", "OnGUI" })
                {
                    int parameters = name == "OnApplicationFocus" ? 1 : 0;
                    // The engine finds messages by name, private ones of base classes too.
                    for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        var method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition);
                        if (method != null)
                        {
                            _methods[name] = method;
                            break;
                        }
                    }
                }
            }

            internal MethodInfo Get(string name) => _methods.TryGetValue(name, out var m) ? m : null;
        }

        private static readonly Dictionary<Type, Messages> s_messages = new Dictionary<Type, Messages>();

        private static MethodInfo MessageOf(MonoBehaviour b, string name)
        {
            var type = b.GetType();
            if (!s_messages.TryGetValue(type, out var messages)) s_messages[type] = messages = new Messages(type);
            return messages.Get(name);
        }

        private static void Send(MonoBehaviour b, string name, params object[] args)
        {
            var method = MessageOf(b, name);
            if (method == null) return;
            object result;
            try
            {
                result = method.Invoke(b, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, b);
                return;
            }
            // A Start that is a coroutine runs as one.
            if (result is IEnumerator routine && !b.m_destroyed && b.gameObject.activeInHierarchy) StartCoroutine(b, routine);
        }

        private static void SendToAll(string name, Func<MonoBehaviour, bool> filter, params object[] args)
        {
            foreach (var b in s_behaviours.ToArray())
            {
                if (!b.m_destroyed && filter(b) && MessageOf(b, name) != null) Send(b, name, args);
            }
        }

        private static void RunStarts()
        {
            foreach (var b in s_behaviours.ToArray())
            {
                if (b.m_destroyed || b.m_started || !b.m_live) continue;
                b.m_started = true;
                Send(b, "Start");
            }
        }

        // --- Life cycle ---

        private static void Register(MonoBehaviour b)
        {
            if (b.m_registered) return;
            b.m_registered = true;
            s_behaviours.Add(b);
        }

        internal static void ComponentAdded(Component component)
        {
            if (!(component is MonoBehaviour b) || component.gameObject.m_isAsset) return;
            Register(b);
            if (b.gameObject.activeInHierarchy) Activate(b);
        }

        // Awake (once), then OnEnable when enabled.
        private static void Activate(MonoBehaviour b)
        {
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                Send(b, "Awake");
            }
            if (b.m_enabled && !b.m_live && !b.m_destroyed && b.gameObject.activeInHierarchy)
            {
                b.m_live = true;
                Send(b, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour b)
        {
            if (!b.m_live) return;
            b.m_live = false;
            Send(b, "OnDisable");
        }

        internal static void SetEnabled(Behaviour behaviour, bool value)
        {
            if (behaviour.m_enabled == value) return;
            behaviour.m_enabled = value;
            if (!(behaviour is MonoBehaviour b) || !b.m_awoken || b.m_destroyed || !b.gameObject.activeInHierarchy) return;
            if (value) Activate(b);
            else Deactivate(b);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_activeSelf == value) return;
            bool wasActive = go.activeInHierarchy;
            go.m_activeSelf = value;
            ActiveStateMayHaveChanged(go, wasActive);
        }

        internal static void ActiveStateMayHaveChanged(GameObject go, bool wasActive)
        {
            if (go.m_isAsset || go.m_destroyed) return;
            bool active = go.activeInHierarchy;
            if (active == wasActive) return;
            foreach (var b in BehavioursInActiveTree(go))
            {
                if (active)
                {
                    Register(b);
                    Activate(b);
                }
                else
                {
                    Deactivate(b);
                    StopCoroutines(b, c => true);
                }
            }
        }

        /// <summary>Sends Awake/OnEnable through a newly instantiated tree.</summary>
        internal static void Awaken(GameObject root)
        {
            foreach (var b in root.GetComponentsInChildren<MonoBehaviour>(true)) Register(b);
            if (root.activeInHierarchy)
            {
                foreach (var b in BehavioursInActiveTree(root)) Activate(b);
            }
        }

        // The behaviours of an object and of its children that are active themselves, in tree order.
        private static IEnumerable<MonoBehaviour> BehavioursInActiveTree(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour b && !b.m_destroyed) yield return b;
            }
            foreach (var child in go.transform.m_children.ToArray())
            {
                if (!child.gameObject.m_activeSelf) continue;
                foreach (var b in BehavioursInActiveTree(child.gameObject)) yield return b;
            }
        }

        // --- Destroying ---

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj == null) return;
            s_destroyQueue.Add((obj, delay > 0f ? Time.s_time + delay : float.MinValue));
        }

        private static void RunDestroys()
        {
            // Destroys asked for by OnDestroy handlers run in the same pass.
            for (int round = 0; round < 100; round++)
            {
                var due = s_destroyQueue.Where(d => d.at <= Time.s_time).ToList();
                if (due.Count == 0) return;
                s_destroyQueue.RemoveAll(d => d.at <= Time.s_time);
                foreach (var (obj, _) in due) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform _:
                    Debug.LogError("Can't destroy Transform component. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour b) DestroyBehaviour(b);
                    c.gameObject.m_components.Remove(c);
                    c.m_destroyed = true;
                    break;
                default:
                    obj.m_destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            var tree = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList();
            foreach (var each in tree)
            {
                foreach (var c in each.m_components.ToArray())
                {
                    if (c is MonoBehaviour b) Deactivate(b);
                }
            }
            foreach (var each in tree)
            {
                foreach (var c in each.m_components.ToArray())
                {
                    if (c is MonoBehaviour b) DestroyBehaviour(b);
                }
            }
            go.transform.parent?.m_children.Remove(go.transform);
            foreach (var each in tree)
            {
                foreach (var c in each.m_components) c.m_destroyed = true;
                each.m_destroyed = true;
                Objects.Unregister(each);
            }
        }

        private static void DestroyBehaviour(MonoBehaviour b)
        {
            Deactivate(b);
            StopCoroutines(b, c => true);
            if (b.m_awoken && !b.m_destroyed) Send(b, "OnDestroy");
            s_behaviours.Remove(b);
            b.m_destroyed = true;
        }

        // --- Coroutines ---

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            s_coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in s_coroutines.ToArray())
            {
                if (c.m_owner == (object)owner && which(c))
                {
                    c.m_done = true;
                    s_coroutines.Remove(c);
                }
            }
        }

        private static bool IsReadyAfterUpdate(Coroutine c)
        {
            if (c.m_waitFrame >= Time.frameCount) return false;
            switch (c.m_waitingFor)
            {
                case WaitForEndOfFrame _:
                case WaitForFixedUpdate _:
                    return false;
                case WaitForSeconds _:
                    return Time.s_time >= c.m_resumeAt;
                case Coroutine other:
                    return other.m_done;
                case IEnumerator custom:
                    return !custom.MoveNext();
                case null:
                    return true;
            }
            // An asynchronous operation (web request, loading): resumes once it is done.
            var isDone = c.m_waitingFor.GetType().GetProperty("isDone");
            return isDone == null || (bool)isDone.GetValue(c.m_waitingFor);
        }

        private static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (var c in s_coroutines.ToArray())
            {
                if (!c.m_done && ready(c)) Step(c);
            }
        }

        private static void Step(Coroutine c)
        {
            while (!c.m_done)
            {
                var top = c.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_owner);
                    Finish(c);
                    return;
                }
                if (c.m_done) return;
                if (!moved)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                var yielded = top.Current;
                if (yielded is IEnumerator nested && !(yielded is CustomYieldInstruction))
                {
                    c.m_stack.Push(nested);
                    continue;
                }
                c.m_waitingFor = yielded;
                c.m_waitFrame = Time.frameCount;
                if (yielded is WaitForSeconds seconds) c.m_resumeAt = Time.s_time + seconds.m_Seconds;
                return;
            }
        }

        private static void Finish(Coroutine c)
        {
            c.m_done = true;
            s_coroutines.Remove(c);
        }
    }
}
