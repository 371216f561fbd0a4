// Stand-in of the Unity engine for this build (not Unity's code): Input System devices (keyboard, gamepad) driven by the caller.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    // Any control or device: only its labels.
    public class InputControl
    {
        public string displayName { get; set; }
        public string shortDisplayName { get; set; }
    }

    // A device remembers the frame its state last changed. A change made between frames N and N+1
    // (or during frame N) is seen in frame N+1, as Unity feeds input events at the start of a frame.
    public class InputDevice : InputControl
    {
        internal int updatedFrame = int.MinValue;
        internal static int NextFrame => Time.frameCount + 1;
        public bool wasUpdatedThisFrame => updatedFrame == Time.frameCount;
    }

    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow,
        Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        OEM1, OEM2, OEM3, OEM4, OEM5, IMESelected,
    }

    // Stand-in keyboard, always connected (set `current` to null to unplug it).
    // Callers drive it with Press(key) / Release(key) between Engine.Step calls.
    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; set; } = new Keyboard();

        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();
        private readonly List<KeyControl> all = new List<KeyControl>();

        public Keyboard()
        {
            displayName = "Keyboard";
            foreach (Key k in Enum.GetValues(typeof(Key)))
            {
                var c = new KeyControl(k, this);
                keys[k] = c;
                if (k != Key.None && k != Key.IMESelected) all.Add(c);
            }
        }

        public KeyControl this[Key key] => keys[key];
        public IReadOnlyList<KeyControl> allKeys => all;
        public KeyControl leftArrowKey => keys[Key.LeftArrow];
        public KeyControl rightArrowKey => keys[Key.RightArrow];
        public KeyControl upArrowKey => keys[Key.UpArrow];
        public KeyControl downArrowKey => keys[Key.DownArrow];

        public void Press(Key key) => keys[key].Set(true);
        public void Release(Key key) => keys[key].Set(false);
    }

    // Stand-in gamepad, always connected (set `current` to null to unplug it).
    // Callers drive it with Press(button) / Release(button) / SetStick(value, right) between Engine.Step calls.
    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; set; } = new Gamepad();

        private readonly Dictionary<GamepadButton, ButtonControl> buttons = new Dictionary<GamepadButton, ButtonControl>();
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }

        public Gamepad()
        {
            displayName = "Gamepad";
            foreach (GamepadButton b in Enum.GetValues(typeof(GamepadButton)))
                buttons[b] = new ButtonControl(this) { displayName = b.ToString() };
            leftStick = new StickControl(this) { displayName = "Left Stick" };
            rightStick = new StickControl(this) { displayName = "Right Stick" };
        }

        public ButtonControl this[GamepadButton button] => buttons[button];

        public void Press(GamepadButton button) => buttons[button].Set(true);
        public void Release(GamepadButton button) => buttons[button].Set(false);
        public void SetStick(Vector2 value, bool right = false) => (right ? rightStick : leftStick).Set(value);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    // A button: pressed state and the frame it last changed.
    public class ButtonControl : InputControl
    {
        private readonly InputDevice device;
        private bool pressed;
        private int changedFrame = int.MinValue;

        internal ButtonControl(InputDevice device) { this.device = device; }

        public bool isPressed => pressed;
        public bool wasPressedThisFrame => pressed && changedFrame == Time.frameCount;

        internal void Set(bool value)
        {
            device.updatedFrame = InputDevice.NextFrame;
            if (pressed == value) return;
            pressed = value;
            changedFrame = InputDevice.NextFrame;
        }
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; }

        internal KeyControl(Key key, InputDevice device) : base(device)
        {
            keyCode = key;
            displayName = key.ToString();
        }
    }

    // A 2D stick; its four directions act as buttons pressed past half way.
    public class StickControl : InputControl
    {
        private readonly InputDevice device;
        private Vector2 value;
        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        internal StickControl(InputDevice device)
        {
            this.device = device;
            up = new ButtonControl(device) { displayName = "Up" };
            down = new ButtonControl(device) { displayName = "Down" };
            left = new ButtonControl(device) { displayName = "Left" };
            right = new ButtonControl(device) { displayName = "Right" };
        }

        public Vector2 ReadUnprocessedValue() => value;

        internal void Set(Vector2 v)
        {
            value = v;
            device.updatedFrame = InputDevice.NextFrame;
            up.Set(v.y >= 0.5f);
            down.Set(v.y <= -0.5f);
            left.Set(v.x <= -0.5f);
            right.Set(v.x >= 0.5f);
        }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    // Values keep their order: config code treats buttons from North on as assignable.
    public enum GamepadButton
    {
        DpadUp = 0, DpadDown = 1, DpadLeft = 2, DpadRight = 3,
        North = 4, East = 5, South = 6, West = 7,
        LeftStick = 8, RightStick = 9, LeftShoulder = 10, RightShoulder = 11,
        Start = 12, Select = 13, LeftTrigger = 32, RightTrigger = 33,
    }
}
