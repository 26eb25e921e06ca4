// Stand-in for the game engine's input (UnityEngine Input, KeyCode): standard input is the keyboard.
// Each character typed is one key press, one per frame; a newline is Return and {Name} presses the
// KeyCode of that name ({F5}, {Escape}); each key going down or up is also an Event sent to OnGUI.
// {Name:value} stands in for a pad's named axis: it holds that axis at that value for a few frames
// ({Axis6:1}). There is no mouse and no touch.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    public static class Input
    {
        // How many frames an axis typed as {Name:value} stays at its value.
        private const int AxisHeldFrames = 5;

        // The presses typed, one a frame; an axis held is queued as no key with the text "Name:value".
        private static readonly ConcurrentQueue<(KeyCode key, string text, bool shift)> s_typed = new ConcurrentQueue<(KeyCode, string, bool)>();
        // The axes held, with the frames left.
        private static readonly Dictionary<string, (float value, int frames)> s_axes = new Dictionary<string, (float, int)>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();

        /// <summary>What was typed in this frame.</summary>
        public static string inputString { get; private set; } = "";

        public static bool anyKey => s_held.Count > 0;
        public static bool anyKeyDown => s_down.Count > 0;

        /// <summary>
        /// The mouse and touch members always give zero, false or none here, where Unity reports
        /// the real pointer, buttons and touches.
        /// </summary>
        public static Vector3 mousePosition => Vector3.zero;
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool mousePresent => false;
        public static int touchCount => 0;

        /// <summary>
        /// GetKey here is true only in the single frame of a press, because BeginFrame clears the
        /// held keys at the start of every frame. In Unity, GetKey stays true for as long as the
        /// key is physically down. Here a typed key reads as down and held in one frame and as up
        /// in the next.
        /// </summary>
        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        /// <summary>
        /// GetKeyDown never reports LeftShift in this stub. An uppercase letter adds LeftShift only
        /// to the held keys, in the same frame as the letter, so GetKey(KeyCode.LeftShift) is true
        /// then but GetKeyDown is not. In Unity, Shift would go down in its own frame.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);

        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;

        /// <summary>
        /// GetAxis returns the raw value with no smoothing, unlike Unity, whose GetAxis eases
        /// keyboard axes toward their target. An axis name that is not currently held gives 0 here,
        /// where Unity throws an ArgumentException for a name not set up as an axis.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static float GetAxisRaw(string axisName) => s_axes.TryGetValue(axisName, out var held) ? held.value : 0f;

        /// <summary>
        /// GetJoystickNames is always empty in this stub, unlike Unity, which lists the connected
        /// controllers. Code that looks for a pad finds none even while a typed axis is held.
        /// </summary>
        public static string[] GetJoystickNames() => new string[0];

        // Reads the keyboard (standard input, or the given reader) on a background thread.
        internal static void ReadStandardInput(TextReader keyboard)
        {
            var thread = new Thread(() => ReadKeys(keyboard)) { IsBackground = true, Name = "Keyboard" };
            thread.Start();
        }

        private static void ReadKeys(TextReader keyboard)
        {
            try
            {
                int c;
                while ((c = keyboard.Read()) >= 0)
                {
                    if (c == '{')
                    {
                        var name = new System.Text.StringBuilder();
                        int n;
                        while ((n = keyboard.Read()) >= 0 && n != '}' && n != '\n' && name.Length < 32) name.Append((char)n);
                        if (n == '}' && Enum.TryParse(name.ToString(), out KeyCode named) && Enum.IsDefined(typeof(KeyCode), named))
                        {
                            s_typed.Enqueue((named, named == KeyCode.Return ? "\n" : named == KeyCode.Backspace ? "\b" : "", false));
                            continue;
                        }
                        var axis = name.ToString().Split(':');
                        if (n == '}' && axis.Length == 2 && float.TryParse(axis[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                        {
                            s_typed.Enqueue((KeyCode.None, axis[0] + ":" + value.ToString(CultureInfo.InvariantCulture), false));
                            continue;
                        }
                        foreach (char typed in "{" + name + (n >= 0 ? ((char)n).ToString() : "")) Type(typed);
                        continue;
                    }
                    Type((char)c);
                }
            }
            catch (IOException)
            {
                // The keyboard is gone: no more keys.
            }
        }

        private static void Type(char c)
        {
            if (c == '\r') return;
            if (c == '\n') s_typed.Enqueue((KeyCode.Return, "\n", false));
            else if (c == '\b' || c == (char)127) s_typed.Enqueue((KeyCode.Backspace, "\b", false));
            else if (c == '\t') s_typed.Enqueue((KeyCode.Tab, "\t", false));
            else if (c >= 'A' && c <= 'Z') s_typed.Enqueue((KeyCode.A + (c - 'A'), c.ToString(), true));
            else if (c >= ' ' && c < (char)127) s_typed.Enqueue(((KeyCode)c, c.ToString(), false));
            else s_typed.Enqueue((KeyCode.None, c.ToString(), false));
        }

        // A new frame: last frame's key goes up, the next typed key (if any) goes down.
        internal static readonly List<Event> s_events = new List<Event>();

        internal static void BeginFrame()
        {
            s_events.Clear();
            foreach (var key in s_held)
            {
                if (key != KeyCode.LeftShift) s_events.Add(new Event { type = EventType.KeyUp, keyCode = key });
            }
            s_up.Clear();
            s_up.UnionWith(s_held);
            s_held.Clear();
            s_down.Clear();
            inputString = "";
            foreach (var axis in new List<string>(s_axes.Keys))
            {
                var held = s_axes[axis];
                if (held.frames <= 1) s_axes.Remove(axis);
                else s_axes[axis] = (held.value, held.frames - 1);
            }
            if (s_typed.TryDequeue(out var press))
            {
                var colon = press.key == KeyCode.None ? press.text.IndexOf(':') : -1;
                if (colon > 0)
                {
                    s_axes[press.text.Substring(0, colon)] = (float.Parse(press.text.Substring(colon + 1), CultureInfo.InvariantCulture), AxisHeldFrames);
                    return;
                }
                inputString = press.text;
                if (press.key != KeyCode.None)
                {
                    s_down.Add(press.key);
                    s_held.Add(press.key);
                }
                if (press.shift) s_held.Add(KeyCode.LeftShift);
                s_events.Add(new Event
                {
                    type = EventType.KeyDown,
                    keyCode = press.key,
                    character = press.text.Length == 1 ? press.text[0] : '\0',
                    modifiers = press.shift ? EventModifiers.Shift : EventModifiers.None,
                });
            }
        }
    }

    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        Used = 12,
    }

    [Flags]
    public enum EventModifiers
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4,
        Command = 8,
        Numeric = 16,
        CapsLock = 32,
        FunctionKey = 64,
    }

    /// <summary>
    /// A user-interface event. The frame loop sends OnGUI to the live behaviours once for each key that
    /// goes down or up in the frame, with the event in Event.current.
    /// </summary>
    public class Event
    {
        public static Event current { get; internal set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public EventModifiers modifiers { get; set; }
        public string commandName { get; set; } = "";

        public bool shift => (modifiers & EventModifiers.Shift) != 0;
        public bool control => (modifiers & EventModifiers.Control) != 0;
        public bool alt => (modifiers & EventModifiers.Alt) != 0;
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;

        public void Use() => type = EventType.Used;
    }

    /// <summary>The engine's key codes, with its documented names and numbers.</summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Delete = 127,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        F13 = 294,
        F14 = 295,
        F15 = 296,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Exclaim = 33,
        DoubleQuote = 34,
        Hash = 35,
        Dollar = 36,
        Percent = 37,
        Ampersand = 38,
        Quote = 39,
        LeftParen = 40,
        RightParen = 41,
        Asterisk = 42,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Colon = 58,
        Semicolon = 59,
        Less = 60,
        Equals = 61,
        Greater = 62,
        Question = 63,
        At = 64,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        Caret = 94,
        Underscore = 95,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        LeftCurlyBracket = 123,
        Pipe = 124,
        RightCurlyBracket = 125,
        Tilde = 126,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightMeta = 309,
        RightCommand = 309,
        RightApple = 309,
        LeftMeta = 310,
        LeftCommand = 310,
        LeftApple = 310,
        LeftWindows = 311,
        RightWindows = 312,
        AltGr = 313,
        Help = 315,
        Print = 316,
        SysReq = 317,
        Break = 318,
        Menu = 319,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        Mouse3 = 326,
        Mouse4 = 327,
        Mouse5 = 328,
        Mouse6 = 329,
        JoystickButton0 = 330,
        JoystickButton1 = 331,
        JoystickButton2 = 332,
        JoystickButton3 = 333,
        JoystickButton4 = 334,
        JoystickButton5 = 335,
        JoystickButton6 = 336,
        JoystickButton7 = 337,
        JoystickButton8 = 338,
        JoystickButton9 = 339,
        JoystickButton10 = 340,
        JoystickButton11 = 341,
        JoystickButton12 = 342,
        JoystickButton13 = 343,
        JoystickButton14 = 344,
        JoystickButton15 = 345,
        JoystickButton16 = 346,
        JoystickButton17 = 347,
        JoystickButton18 = 348,
        JoystickButton19 = 349,
        Joystick1Button0 = 350,
        Joystick1Button1 = 351,
        Joystick1Button2 = 352,
        Joystick1Button3 = 353,
        Joystick1Button4 = 354,
        Joystick1Button5 = 355,
        Joystick1Button6 = 356,
        Joystick1Button7 = 357,
        Joystick1Button8 = 358,
        Joystick1Button9 = 359,
        Joystick1Button10 = 360,
        Joystick1Button11 = 361,
        Joystick1Button12 = 362,
        Joystick1Button13 = 363,
        Joystick1Button14 = 364,
        Joystick1Button15 = 365,
        Joystick1Button16 = 366,
        Joystick1Button17 = 367,
        Joystick1Button18 = 368,
        Joystick1Button19 = 369,
        Joystick2Button0 = 370,
        Joystick2Button1 = 371,
        Joystick2Button2 = 372,
        Joystick2Button3 = 373,
        Joystick2Button4 = 374,
        Joystick2Button5 = 375,
        Joystick2Button6 = 376,
        Joystick2Button7 = 377,
        Joystick2Button8 = 378,
        Joystick2Button9 = 379,
        Joystick2Button10 = 380,
        Joystick2Button11 = 381,
        Joystick2Button12 = 382,
        Joystick2Button13 = 383,
        Joystick2Button14 = 384,
        Joystick2Button15 = 385,
        Joystick2Button16 = 386,
        Joystick2Button17 = 387,
        Joystick2Button18 = 388,
        Joystick2Button19 = 389,
        Joystick3Button0 = 390,
        Joystick3Button1 = 391,
        Joystick3Button2 = 392,
        Joystick3Button3 = 393,
        Joystick3Button4 = 394,
        Joystick3Button5 = 395,
        Joystick3Button6 = 396,
        Joystick3Button7 = 397,
        Joystick3Button8 = 398,
        Joystick3Button9 = 399,
        Joystick3Button10 = 400,
        Joystick3Button11 = 401,
        Joystick3Button12 = 402,
        Joystick3Button13 = 403,
        Joystick3Button14 = 404,
        Joystick3Button15 = 405,
        Joystick3Button16 = 406,
        Joystick3Button17 = 407,
        Joystick3Button18 = 408,
        Joystick3Button19 = 409,
        Joystick4Button0 = 410,
        Joystick4Button1 = 411,
        Joystick4Button2 = 412,
        Joystick4Button3 = 413,
        Joystick4Button4 = 414,
        Joystick4Button5 = 415,
        Joystick4Button6 = 416,
        Joystick4Button7 = 417,
        Joystick4Button8 = 418,
        Joystick4Button9 = 419,
        Joystick4Button10 = 420,
        Joystick4Button11 = 421,
        Joystick4Button12 = 422,
        Joystick4Button13 = 423,
        Joystick4Button14 = 424,
        Joystick4Button15 = 425,
        Joystick4Button16 = 426,
        Joystick4Button17 = 427,
        Joystick4Button18 = 428,
        Joystick4Button19 = 429,
        Joystick5Button0 = 430,
        Joystick5Button1 = 431,
        Joystick5Button2 = 432,
        Joystick5Button3 = 433,
        Joystick5Button4 = 434,
        Joystick5Button5 = 435,
        Joystick5Button6 = 436,
        Joystick5Button7 = 437,
        Joystick5Button8 = 438,
        Joystick5Button9 = 439,
        Joystick5Button10 = 440,
        Joystick5Button11 = 441,
        Joystick5Button12 = 442,
        Joystick5Button13 = 443,
        Joystick5Button14 = 444,
        Joystick5Button15 = 445,
        Joystick5Button16 = 446,
        Joystick5Button17 = 447,
        Joystick5Button18 = 448,
        Joystick5Button19 = 449,
        Joystick6Button0 = 450,
        Joystick6Button1 = 451,
        Joystick6Button2 = 452,
        Joystick6Button3 = 453,
        Joystick6Button4 = 454,
        Joystick6Button5 = 455,
        Joystick6Button6 = 456,
        Joystick6Button7 = 457,
        Joystick6Button8 = 458,
        Joystick6Button9 = 459,
        Joystick6Button10 = 460,
        Joystick6Button11 = 461,
        Joystick6Button12 = 462,
        Joystick6Button13 = 463,
        Joystick6Button14 = 464,
        Joystick6Button15 = 465,
        Joystick6Button16 = 466,
        Joystick6Button17 = 467,
        Joystick6Button18 = 468,
        Joystick6Button19 = 469,
        Joystick7Button0 = 470,
        Joystick7Button1 = 471,
        Joystick7Button2 = 472,
        Joystick7Button3 = 473,
        Joystick7Button4 = 474,
        Joystick7Button5 = 475,
        Joystick7Button6 = 476,
        Joystick7Button7 = 477,
        Joystick7Button8 = 478,
        Joystick7Button9 = 479,
        Joystick7Button10 = 480,
        Joystick7Button11 = 481,
        Joystick7Button12 = 482,
        Joystick7Button13 = 483,
        Joystick7Button14 = 484,
        Joystick7Button15 = 485,
        Joystick7Button16 = 486,
        Joystick7Button17 = 487,
        Joystick7Button18 = 488,
        Joystick7Button19 = 489,
        Joystick8Button0 = 490,
        Joystick8Button1 = 491,
        Joystick8Button2 = 492,
        Joystick8Button3 = 493,
        Joystick8Button4 = 494,
        Joystick8Button5 = 495,
        Joystick8Button6 = 496,
        Joystick8Button7 = 497,
        Joystick8Button8 = 498,
        Joystick8Button9 = 499,
        Joystick8Button10 = 500,
        Joystick8Button11 = 501,
        Joystick8Button12 = 502,
        Joystick8Button13 = 503,
        Joystick8Button14 = 504,
        Joystick8Button15 = 505,
        Joystick8Button16 = 506,
        Joystick8Button17 = 507,
        Joystick8Button18 = 508,
        Joystick8Button19 = 509,
    }
}
