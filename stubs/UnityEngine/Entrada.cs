// Stand-in for Unity written for this project (not Unity's code): Input reads the state the host sets through
// HostInput (no Unity API); Screen, Cursor, Display (one) and the Input System's Mouse.current.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, UpArrow, DownArrow, RightArrow, LeftArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    public static class HostInput
    {
        public static Vector3 mousePosition;   // screen pixels
        public static float scroll;            // for the next frame
        static readonly HashSet<KeyCode> teclas = new HashSet<KeyCode>(), descidas = new HashSet<KeyCode>(), subidas = new HashSet<KeyCode>();
        internal static readonly bool[] botoes = new bool[3], botoesDescidos = new bool[3], botoesSubidos = new bool[3];

        public static void KeyDown(KeyCode k) { teclas.Add(k); descidas.Add(k); }
        public static void KeyUp(KeyCode k) { teclas.Remove(k); subidas.Add(k); }
        public static void MouseDown(int b) { botoes[b] = true; botoesDescidos[b] = true; }
        public static void MouseUp(int b) { botoes[b] = false; botoesSubidos[b] = true; }

        internal static bool Tecla(KeyCode k) => teclas.Contains(k);
        internal static bool Descida(KeyCode k) => descidas.Contains(k);
        internal static bool Subida(KeyCode k) => subidas.Contains(k);

        // End of a frame: the Down/Up events and the scroll were seen for one frame.
        internal static void FimDeQuadro()
        {
            descidas.Clear(); subidas.Clear(); scroll = 0;
            for (int i = 0; i < 3; i++) botoesDescidos[i] = botoesSubidos[i] = false;
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition => HostInput.mousePosition;
        public static Vector2 mouseScrollDelta => new Vector2(0, HostInput.scroll);
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool GetKey(KeyCode key) => HostInput.Tecla(key);
        public static bool GetKeyDown(KeyCode key) => HostInput.Descida(key);
        public static bool GetKeyUp(KeyCode key) => HostInput.Subida(key);
        public static bool GetMouseButton(int button) => HostInput.botoes[button];
        public static bool GetMouseButtonDown(int button) => HostInput.botoesDescidos[button];
        public static bool GetMouseButtonUp(int button) => HostInput.botoesSubidos[button];
        /// <summary>
        /// Any axis name other than "Mouse ScrollWheel" gives 0 here; Unity returns values for its
        /// set-up axes and throws for names that are not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? HostInput.scroll : 0f;
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        /// <summary>
        /// This stub's SetCursor does nothing; Unity replaces the cursor image with the given
        /// texture.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        public static int width { get; private set; } = 1200;
        public static int height { get; private set; } = 900;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        /// <summary>
        /// The fullscreen argument is ignored here, and only the stored width and height change;
        /// Unity also switches the window's fullscreen state.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { SetResolution(width, height, true); fullScreenMode = fullscreenMode; }
    }

    // One display, the size the radar sets for its window.
    public class Display
    {
        public static Display[] displays { get; } = { new Display() };
        public bool active { get; private set; } = true;
        /// <summary>
        /// The monitor size is fixed at 1200 by 900 here; Unity reports the display's native
        /// resolution.
        /// </summary>
        public int systemWidth => 1200;
        public int systemHeight => 900;
        public void Activate() { active = true; }
    }
}

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public void WarpCursorPosition(Vector2 position) { HostInput.mousePosition = position; }
    }
}
