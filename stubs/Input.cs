// Stand-in for Unity's Input System package (UnityEngine.InputSystem): action assets, maps and
// actions, the keyboard's F3 and F4 keys and the mouse. Members marked "host" are how the example
// plays the devices: it sets an action's value, holds a key, moves the mouse.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();

        /// <summary>
        /// Matches the map name exactly and case-sensitively, with no ID lookup; the Input System
        /// also accepts a map ID or a name in other letter case.
        /// </summary>
        public InputActionMap FindActionMap(string nameOrId) => maps.Find(m => m.name == nameOrId);

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            maps.Add(map);
            return map;
        }
    }

    public sealed class InputActionMap
    {
        readonly List<InputAction> actions = new List<InputAction>();

        public InputActionMap(string name) { this.name = name; }

        public string name { get; }
        public bool enabled { get; private set; }

        public InputAction FindAction(string actionNameOrId) => actions.Find(a => a.name == actionNameOrId);

        public InputAction AddAction(string name)
        {
            var action = new InputAction(name) { actionMap = this };
            actions.Add(action);
            return action;
        }

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
    }

    /// <summary>
    /// Its state is sampled once a frame; a disabled action reads as released and zero. It counts
    /// as pressed from a value of 0.5.
    /// </summary>
    public sealed class InputAction
    {
        Vector2 value;
        bool down;
        bool pressedThisFrame;

        public InputAction(string name)
        {
            this.name = name;
            InputSystem.actions.Add(this);
        }

        public string name { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled => actionMap != null && actionMap.enabled;

        public TValue ReadValue<TValue>() where TValue : struct
        {
            // Reading a float gives the x component here, whereas the Input System throws when the
            // requested type is not the action's value type.
            object read = typeof(TValue) == typeof(Vector2) ? value : value.x;
            return enabled ? (TValue)read : default;
        }

        public bool IsPressed() => enabled && down;
        public bool WasPressedThisFrame() => enabled && pressedThisFrame;

        /// <summary>host: the value the bound control has from now on.</summary>
        public void Set(Vector2 newValue) => value = newValue;
        public void Set(float newValue) => value = new Vector2(newValue, 0f);

        internal void Sample()
        {
            bool now = value.magnitude >= 0.5f;
            pressedThisFrame = now && !down;
            down = now;
        }
    }

    public struct InputActionProperty
    {
        public InputActionProperty(InputAction action) { this.action = action; }

        public InputAction action { get; }
    }

    public class Keyboard
    {
        public static Keyboard current { get; internal set; }

        public KeyControl f3Key { get; } = new KeyControl();
        public KeyControl f4Key { get; } = new KeyControl();
    }

    public class Mouse
    {
        public static Mouse current { get; internal set; }

        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
    }

    public static class InputSystem
    {
        internal static readonly List<InputAction> actions = new List<InputAction>();

        internal static void Reset()
        {
            actions.Clear();
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
        }

        internal static void Update()
        {
            foreach (var action in actions) action.Sample();
            Keyboard.current.f3Key.Sample();
            Keyboard.current.f4Key.Sample();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        bool wasDown;

        /// <summary>host: held down from now on.</summary>
        public bool isPressed { get; set; }
        public bool wasPressedThisFrame { get; private set; }

        internal void Sample()
        {
            wasPressedThisFrame = isPressed && !wasDown;
            wasDown = isPressed;
        }
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        /// <summary>host: settable.</summary>
        public Vector2 value { get; set; }
        /// <summary>
        /// Each access builds a new control holding the value at that moment, whereas in the Input
        /// System x is a lasting child control that reads the current state.
        /// </summary>
        public AxisControl x => new AxisControl(value.x);
    }

    public class AxisControl
    {
        readonly float value;

        internal AxisControl(float value) { this.value = value; }

        public float ReadValue() => value;
    }
}
