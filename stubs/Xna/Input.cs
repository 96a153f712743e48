// Stand-in for the Microsoft XNA Framework 3.1 (Input and GamerServices). The keyboard reports the key typed
// in the terminal as down for a moment, and while the terminal repeats it; no game pad is connected.
// Tests set both states themselves.
// GamerServices is a billing and sign-in service: the game is unpaid (trial) and nobody is signed in.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    // The values are those of the console's keys.
    public enum Keys
    {
        None = 0, Back = 8, Enter = 13, Escape = 27, Space = 32, Up = 38, Down = 40,
        A = 65, D = 68, S = 83, W = 87
    }

    [Flags]
    public enum Buttons
    {
        DPadUp = 1, DPadDown = 2, Start = 16, Back = 32, A = 4096, B = 8192,
        LeftThumbstickUp = 0x10000000, LeftThumbstickDown = 0x20000000
    }

    public enum GamePadDeadZone { None, IndependentAxes, Circular }

    public struct KeyboardState
    {
        Keys[] pressedKeys;

        public KeyboardState(params Keys[] keys) { pressedKeys = keys; }

        public bool IsKeyDown(Keys key) { return pressedKeys != null && Array.IndexOf(pressedKeys, key) >= 0; }
        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
    }

    public static class Keyboard
    {
        // A typed key is down for this long, and for as long as the terminal repeats it.
        const long keyHoldMilliseconds = 150;
        static KeyboardState state;
        static Keys heldKey;
        static long heldUntil;

        public static KeyboardState GetState() { return state; }

        public static void SetState(KeyboardState keyboardState) { state = keyboardState; }

        // Once a frame: the key last typed in the terminal.
        internal static void PollConsole()
        {
            if (Console.IsInputRedirected)
                return;
            while (Console.KeyAvailable)
            {
                heldKey = (Keys)(int)Console.ReadKey(true).Key;
                heldUntil = Environment.TickCount64 + keyHoldMilliseconds;
            }
            state = Environment.TickCount64 < heldUntil ? new KeyboardState(heldKey) : new KeyboardState();
        }
    }

    public struct GamePadThumbSticks
    {
        public GamePadThumbSticks(Vector2 leftThumbstick, Vector2 rightThumbstick) : this()
        {
            Left = leftThumbstick;
            Right = rightThumbstick;
        }

        public Vector2 Left { get; private set; }
        public Vector2 Right { get; private set; }
    }

    public struct GamePadState
    {
        Buttons buttons;

        public GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger,
            params Buttons[] buttons) : this()
        {
            ThumbSticks = new GamePadThumbSticks(leftThumbStick, rightThumbStick);
            foreach (Buttons button in buttons)
                this.buttons |= button;
            if (leftThumbStick.Y > 0.5f)
                this.buttons |= Buttons.LeftThumbstickUp;
            if (leftThumbStick.Y < -0.5f)
                this.buttons |= Buttons.LeftThumbstickDown;
            IsConnected = true;
        }

        public bool IsConnected { get; private set; }
        public GamePadThumbSticks ThumbSticks { get; private set; }

        public bool IsButtonDown(Buttons button) { return (buttons & button) == button; }
        public bool IsButtonUp(Buttons button) { return !IsButtonDown(button); }
    }

    public static class GamePad
    {
        static GamePadState[] states = new GamePadState[4];
        static Vector2[] vibrations = new Vector2[4];

        public static GamePadState GetState(PlayerIndex playerIndex) { return states[(int)playerIndex]; }

        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZone)
        {
            return states[(int)playerIndex];
        }

        public static void SetState(PlayerIndex playerIndex, GamePadState state) { states[(int)playerIndex] = state; }

        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            if (!states[(int)playerIndex].IsConnected)
                return false;
            vibrations[(int)playerIndex] = new Vector2(leftMotor, rightMotor);
            return true;
        }

        // The motor speeds last set, for the tests.
        internal static Vector2 GetVibration(PlayerIndex playerIndex) { return vibrations[(int)playerIndex]; }
    }
}

namespace Microsoft.Xna.Framework.Input.Touch
{
    // The project names this namespace and uses nothing from it.
    public static class TouchPanel { }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public static class Guide
    {
        static Guide() { IsTrialMode = true; }

        // Unpaid; only a test may change that.
        public static bool IsTrialMode { get; internal set; }

        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new InvalidOperationException("No gamer is signed in.");
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text,
            IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            return null;
        }
    }
}
