// Stand-in for XNA 3.1, which no registry serves: keyboard, mouse and game pad, fed by the
// commands on standard input. The game pad is always disconnected.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released = 0, Pressed = 1 }

    /// <summary>
    /// Here the members take the values 0 to 13 in order, so A is 0 and no two can be combined. In
    /// XNA, Buttons is a flags enum that gives each button its own bit.
    /// </summary>
    public enum Buttons { A, B, X, Y, Back, Start, LeftShoulder, RightShoulder, LeftStick, RightStick, DPadUp, DPadDown, DPadLeft, DPadRight }

    public enum Keys
    {
        None = 0, Back = 8, Tab = 9, Enter = 13, Pause = 19, CapsLock = 20, Escape = 27, Space = 32,
        PageUp = 33, PageDown = 34, End = 35, Home = 36, Left = 37, Up = 38, Right = 39, Down = 40,
        Insert = 45, Delete = 46,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 106, Add, Separator, Subtract, Decimal, Divide,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift = 160, RightShift, LeftControl, RightControl, LeftAlt, RightAlt
    }

    public struct KeyboardState
    {
        private readonly Keys[] m_aKeys;

        public KeyboardState(params Keys[] keys)
        {
            m_aKeys = keys;
        }

        public bool IsKeyDown(Keys key)
        {
            return m_aKeys != null && System.Array.IndexOf(m_aKeys, key) >= 0;
        }

        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }

    }

    public static class Keyboard
    {
        internal static readonly HashSet<Keys> Held = new HashSet<Keys>();

        public static KeyboardState GetState()
        {
            Keys[] keys = new Keys[Held.Count];
            Held.CopyTo(keys);
            return new KeyboardState(keys);
        }

        public static KeyboardState GetState(PlayerIndex index) { return GetState(); }
    }

    public struct MouseState
    {
        private readonly int m_iX, m_iY;
        private readonly ButtonState m_left, m_right;

        public MouseState(int x, int y, ButtonState left, ButtonState right)
        {
            m_iX = x;
            m_iY = y;
            m_left = left;
            m_right = right;
        }

        public int X { get { return m_iX; } }
        public int Y { get { return m_iY; } }
        public ButtonState LeftButton { get { return m_left; } }
        public ButtonState RightButton { get { return m_right; } }
    }

    public static class Mouse
    {
        internal static int X, Y;
        internal static bool Left, Right;

        public static MouseState GetState()
        {
            return new MouseState(X, Y, Left ? ButtonState.Pressed : ButtonState.Released, Right ? ButtonState.Pressed : ButtonState.Released);
        }

        /// <summary>The next GetState sees the new position.</summary>
        public static void SetPosition(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public struct GamePadButtons
    {
        public ButtonState A { get { return ButtonState.Released; } }
        public ButtonState B { get { return ButtonState.Released; } }
        public ButtonState X { get { return ButtonState.Released; } }
        public ButtonState Back { get { return ButtonState.Released; } }
        public ButtonState Start { get { return ButtonState.Released; } }
        public ButtonState LeftShoulder { get { return ButtonState.Released; } }
        public ButtonState RightShoulder { get { return ButtonState.Released; } }
        public ButtonState RightStick { get { return ButtonState.Released; } }
    }

    public struct GamePadDPad
    {
        public ButtonState Up { get { return ButtonState.Released; } }
        public ButtonState Down { get { return ButtonState.Released; } }
        public ButtonState Left { get { return ButtonState.Released; } }
        public ButtonState Right { get { return ButtonState.Released; } }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get { return Vector2.Zero; } }
        public Vector2 Right { get { return Vector2.Zero; } }
    }

    public struct GamePadTriggers
    {
        public float Left { get { return 0; } }
        public float Right { get { return 0; } }
    }

    public struct GamePadState
    {
        public GamePadButtons Buttons { get { return new GamePadButtons(); } }
        public GamePadDPad DPad { get { return new GamePadDPad(); } }
        public GamePadThumbSticks ThumbSticks { get { return new GamePadThumbSticks(); } }
        public GamePadTriggers Triggers { get { return new GamePadTriggers(); } }
    }

    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex index) { return new GamePadState(); }
    }
}
