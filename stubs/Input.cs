// Заглушка Unity (не сам движок и не устройства): Input System — клавиатура и мышь, которые
// хост добавляет (InputSystem.AddDevice) и нажимает (KeyControl.Press/Release, Vector2Control.Set).
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        /// <summary>
        /// Only these keys exist, and their numbers differ from the Input System's Key enum, which
        /// has many more. An unlisted name makes Enum.Parse in Example.Run throw.
        /// </summary>
        None, Space, Enter, Escape, Tab,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift, RightShift, LeftArrow, RightArrow, UpArrow, DownArrow
    }

    public abstract class InputDevice { }

    public static class InputSystem
    {
        public static T AddDevice<T>() where T : InputDevice, new()
        {
            var device = new T();
            if (device is Keyboard k) Keyboard.current = k;
            if (device is Mouse m) Mouse.current = m;
            return device;
        }
    }

    public class Keyboard : InputDevice
    {
        readonly Dictionary<Key, KeyControl> _keys = new Dictionary<Key, KeyControl>();

        public static Keyboard current { get; internal set; }

        public KeyControl this[Key key]
        {
            get
            {
                if (!_keys.TryGetValue(key, out var control)) _keys[key] = control = new KeyControl();
                return control;
            }
        }

        public KeyControl wKey => this[Key.W];
        public KeyControl aKey => this[Key.A];
        public KeyControl sKey => this[Key.S];
        public KeyControl dKey => this[Key.D];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl rightShiftKey => this[Key.RightShift];
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; internal set; }
        /// <summary>
        /// The delta keeps its value across frames until Set is called again. The Input System's
        /// mouse delta returns to zero each frame without new motion.
        /// </summary>
        public Vector2Control delta { get; } = new Vector2Control();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        int _pressFrame = -1;

        public bool isPressed { get; private set; }

        /// <summary>Нажата с прошлого кадра.</summary>
        public bool wasPressedThisFrame => isPressed && _pressFrame == Time.frameCount;

        public void Press()
        {
            if (isPressed) return;
            isPressed = true;
            _pressFrame = Time.frameCount + 1;
        }

        public void Release() => isPressed = false;
    }

    public class Vector2Control
    {
        Vector2 _value;

        public Vector2 ReadValue() => _value;
        public void Set(Vector2 value) => _value = value;
    }
}
