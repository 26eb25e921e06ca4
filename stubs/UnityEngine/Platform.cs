// Stand-in for the game engine's platform layer (UnityEngine Debug, Application, Screen, SystemInfo,
// QualitySettings, Cursor, clipboard, immediate-mode GUI, serialization attributes): logs go to standard
// output and the player log; the rest holds what is set on it.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Debug
    {
        private static readonly object s_lock = new object();
        private static StreamWriter s_playerLog;
        [ThreadStatic] private static bool s_dispatching;

        /// <summary>
        /// Always false here; Unity gives true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;

        // The player log: Player.log in the persistent data folder, started afresh each run.
        internal static void OpenPlayerLog()
        {
            lock (s_lock)
            {
                if (s_playerLog != null) return;
                try
                {
                    s_playerLog = new StreamWriter(Path.Combine(Application.persistentDataPath, "Player.log"), false) { AutoFlush = true };
                }
                catch (IOException)
                {
                    // No player log then: standard output still has every line.
                }
            }
        }

        public static void Log(object message) => Write(LogType.Log, message, null);
        /// <summary>
        /// The context object is ignored here, as in every overload that takes one; in the Unity
        /// editor it chooses the object that a console entry highlights.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message, null);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, null);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);

        public static void LogException(Exception exception) => LogException(exception, null);

        public static void LogException(Exception exception, Object context) =>
            Write(LogType.Exception, $"{exception.GetType().FullName}: {exception.Message}", exception.StackTrace ?? "");

        public static void Assert(bool condition)
        {
            if (!condition) Write(LogType.Assert, "Assertion failed", null);
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition) Write(LogType.Assert, message, null);
        }

        // Nothing is drawn.
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }

        private static void Write(LogType type, object message, string stackTrace)
        {
            string text = message?.ToString() ?? "Null";
            stackTrace ??= type == LogType.Log ? "" : Environment.StackTrace;
            string line = type switch
            {
                LogType.Warning => "Warning: " + text,
                LogType.Error => "Error: " + text,
                LogType.Assert => "Assert: " + text,
                LogType.Exception => text + Environment.NewLine + stackTrace,
                _ => text,
            };
            lock (s_lock)
            {
                Console.Out.WriteLine(line);
                s_playerLog?.WriteLine(line);
            }
            Application.Dispatch(text, stackTrace, type, ref s_dispatching);
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        // Read again at each EngineHost.Setup.
        internal static string s_persistentDataPath;

        /// <summary>From the environment variable PERSISTENT_DATA_PATH, else a folder under the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_persistentDataPath == null)
                {
                    var path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(path))
                    {
                        path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game-data");
                    }
                    Directory.CreateDirectory(path);
                    s_persistentDataPath = Path.GetFullPath(path);
                }
                return s_persistentDataPath;
            }
        }

        /// <summary>The working folder: it holds Data/.</summary>
        public static string dataPath => Directory.GetCurrentDirectory();

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static string absoluteURL => "";

        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer :
            OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// A fixed string here; Unity gives the version set in the project's player settings.
        /// </summary>
        public static string version => "1.0";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>
        /// Always true here; Unity reports whether the player window has focus.
        /// </summary>
        public static bool isFocused => true;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>Ends the frame loop after the current frame.</summary>
        public static void Quit() => EngineHost.IsQuitting = true;

        // No browser is opened: the address is logged.
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        internal static void Dispatch(string condition, string stackTrace, LogType type, ref bool dispatching)
        {
            if (dispatching) return;
            dispatching = true;
            try
            {
                // As in the engine, logMessageReceived hears only the main thread (the frame loop's).
                if (EngineHost.IsMainThread) logMessageReceived?.Invoke(condition, stackTrace, type);
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("Exception in a log handler: " + e);
            }
            finally
            {
                dispatching = false;
            }
        }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3,
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    /// <summary>A fixed 1920x1080 screen; SetResolution holds what it is given.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// A fixed 96 here; Unity reports the display's own value, or 0 when it cannot tell.
        /// </summary>
        public static float dpi => 96f;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // The new size shows at once here; Unity applies a resolution change only when the
            // current frame has finished.
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A fixed 4096 here; Unity reports the graphics card's memory in megabytes.
        /// </summary>
        public static int graphicsMemorySize => 4096;
        public static string graphicsDeviceName => "None (engine stand-in)";
        public static string operatingSystem => Environment.OSVersion.ToString();
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1,
    }

    /// <summary>The mouse cursor: there is no mouse, so it holds the image it is given.</summary>
    public static class Cursor
    {
        internal static Texture2D s_texture;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => s_texture = texture;
    }

    /// <summary>The clipboard, held in memory.</summary>
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public sealed class GUILayoutOption
    {
    }

    // The immediate-mode interface draws nothing.
    public static class GUILayout
    {
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Label(string text, params GUILayoutOption[] options) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ColorUsageAttribute : PropertyAttribute
    {
        public readonly bool showAlpha;
        public readonly bool hdr;

        public ColorUsageAttribute(bool showAlpha) { this.showAlpha = showAlpha; }
        public ColorUsageAttribute(bool showAlpha, bool hdr) : this(showAlpha) { this.hdr = hdr; }
    }
}
