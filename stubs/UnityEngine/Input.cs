// Stand-in for UnityEngine.Input, KeyCode and the IMGUI Event, as the `key`, `keydown`, `keyup` and
// `mouse` commands set them: a key or button pressed shows as down in the next frame (and as a KeyDown or
// MouseDown event to OnGUI), held until let go, and up in the frame after it is let go.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262,
        Keypad7 = 263, Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268,
        KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279,
        PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291,
        F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55,
        Alpha8 = 56, Alpha9 = 57,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108,
        M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120,
        Y = 121, Z = 122,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305,
        LeftControl = 306, RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310,
        LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317,
        Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool press)> queued = new List<(KeyCode, bool)>();
        static readonly List<Event> events = new List<Event>();
        static Vector3 mouse, lastMouse, queuedMouse;
        static Vector2 scroll;

        /// <summary>
        /// Unity reads the live pointer, but here the position changes only when a frame begins,
        /// and then to the last point given by a mouse command.
        /// </summary>
        public static Vector3 mousePosition => mouse;
        public static Vector2 mouseScrollDelta => scroll;
        public static string inputString { get; private set; } = "";

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>
        /// Unity smooths GetAxis for keyboard axes over several frames; this stub returns the raw
        /// value at once, so Horizontal jumps straight between -1, 0 and 1.
        /// </summary>
        public static float GetAxis(string name) => GetAxisRaw(name);

        public static float GetAxisRaw(string name)
        {
            switch (name)
            {
                case "Horizontal": return Pair(KeyCode.RightArrow, KeyCode.D) - Pair(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical": return Pair(KeyCode.UpArrow, KeyCode.W) - Pair(KeyCode.DownArrow, KeyCode.S);
                case "Mouse X": return (mouse.x - lastMouse.x) * 0.1f;
                case "Mouse Y": return (mouse.y - lastMouse.y) * 0.1f;
                case "Mouse ScrollWheel": return scroll.y * 0.1f;
                // An axis name that is not in this list gives 0 here, unlike Unity, which throws
                // an ArgumentException for an axis that is not set up.
                default: return 0;
            }
        }

        static float Pair(KeyCode a, KeyCode b) => held.Contains(a) || held.Contains(b) ? 1 : 0;

        public static void ResetInputAxes()
        {
            held.Clear();
            down.Clear();
            up.Clear();
            scroll = Vector2.zero;
        }

        static bool TryKey(string name, out KeyCode key)
        {
            key = KeyCode.None;
            if (string.IsNullOrEmpty(name)) return false;
            if (name.Length == 1 && char.IsDigit(name[0])) { key = KeyCode.Alpha0 + (name[0] - '0'); return true; }
            if (!char.IsDigit(name[0]) && Enum.TryParse(name, true, out key)) return true;
            switch (name.ToLowerInvariant())
            {
                case "enter": key = KeyCode.Return; return true;
                case "esc": key = KeyCode.Escape; return true;
                case "up": key = KeyCode.UpArrow; return true;
                case "down": key = KeyCode.DownArrow; return true;
                case "left": key = KeyCode.LeftArrow; return true;
                case "right": key = KeyCode.RightArrow; return true;
                case "left ctrl": key = KeyCode.LeftControl; return true;
                case "right ctrl": key = KeyCode.RightControl; return true;
                case "left shift": key = KeyCode.LeftShift; return true;
                case "right shift": key = KeyCode.RightShift; return true;
            }
            return false;
        }

        /// <summary>Queues a press (true) or a release (false) of a key or mouse button for the next frame.</summary>
        public static void Queue(KeyCode key, bool press) => queued.Add((key, press));

        /// <summary>Queues a press for the next frame and its release for the frame after.</summary>
        public static void QueueTap(KeyCode key)
        {
            Queue(key, true);
            Queue(key, false);
        }

        internal static void BeginFrame()
        {
            lastMouse = mouse;
            mouse = queuedMouse;
            var seen = new HashSet<KeyCode>();
            var rest = new List<(KeyCode, bool)>();
            foreach (var (key, press) in queued)
            {
                if (seen.Contains(key)) { rest.Add((key, press)); continue; }
                seen.Add(key);
                if (press && !held.Contains(key))
                {
                    held.Add(key);
                    down.Add(key);
                    var e = key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6
                        ? new Event { type = EventType.MouseDown, button = key - KeyCode.Mouse0, mousePosition = GuiPoint() }
                        : new Event { type = EventType.KeyDown, keyCode = key, character = Character(key) };
                    events.Add(e);
                    if (e.character != '\0') inputString += e.character;
                }
                else if (!press && held.Contains(key))
                {
                    held.Remove(key);
                    up.Add(key);
                    events.Add(key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6
                        ? new Event { type = EventType.MouseUp, button = key - KeyCode.Mouse0, mousePosition = GuiPoint() }
                        : new Event { type = EventType.KeyUp, keyCode = key });
                }
            }
            queued.Clear();
            queued.AddRange(rest);
        }

        static Vector2 GuiPoint() => new Vector2(mouse.x, Screen.height - mouse.y);

        /// <summary>
        /// Letters always come out lowercase, even with Shift held, and Backspace and Return add
        /// nothing to inputString. Unity gives uppercase under Shift and puts the backspace and
        /// newline characters into inputString.
        /// </summary>
        static char Character(KeyCode k)
        {
            if (k >= KeyCode.A && k <= KeyCode.Z) return (char)('a' + (k - KeyCode.A));
            if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) return (char)('0' + (k - KeyCode.Alpha0));
            if (k == KeyCode.Space) return ' ';
            return '\0';
        }

        internal static List<Event> TakeEvents()
        {
            var r = events.ToList();
            events.Clear();
            return r;
        }

        internal static void Reset()
        {
            ResetInputAxes();
            queued.Clear();
            events.Clear();
            mouse = lastMouse = queuedMouse = Vector3.zero;
        }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            scroll = Vector2.zero;
            inputString = "";
        }

        static KeyCode Key(string[] args, string verb)
        {
            var name = string.Join(" ", args);
            if (TryKey(name, out var k)) return k;
            Host.Error($"{verb}: unknown key '{name}'");
            return KeyCode.None;
        }

        [Command("key")]
        static void KeyCommand(string[] args)
        {
            var k = Key(args, "key");
            if (k != KeyCode.None) QueueTap(k);
        }

        [Command("keydown")]
        static void KeyDownCommand(string[] args)
        {
            var k = Key(args, "keydown");
            if (k != KeyCode.None) Queue(k, true);
        }

        [Command("keyup")]
        static void KeyUpCommand(string[] args)
        {
            var k = Key(args, "keyup");
            if (k != KeyCode.None) Queue(k, false);
        }

        /// <summary>`mouse X Y [BUTTON]`: moves the pointer (screen pixels, origin bottom-left); with a button
        /// (0/1/2 or left/right/middle) a click: down in the next frame, up in the one after.
        /// `mouse X Y scroll D` turns the wheel by D.</summary>
        [Command("mouse")]
        static void MouseCommand(string[] args)
        {
            if (args.Length < 2 || !float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                || !float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
            {
                Host.Error("mouse: X Y [BUTTON] expected");
                return;
            }
            queuedMouse = new Vector3(x, y, 0);
            if (args.Length < 3) return;
            if (args[2] == "scroll" && args.Length > 3)
            {
                scroll = new Vector2(0, float.Parse(args[3], CultureInfo.InvariantCulture));
                return;
            }
            int button;
            switch (args[2].ToLowerInvariant())
            {
                case "left": button = 0; break;
                case "right": button = 1; break;
                case "middle": button = 2; break;
                default:
                    if (!int.TryParse(args[2], out button) || button < 0 || button > 6) { Host.Error("mouse: unknown button " + args[2]); return; }
                    break;
            }
            QueueTap(KeyCode.Mouse0 + button);
        }
    }
}
