// Stand-in for Unity's Input System package: the control state the host drives. Not Unity's code.
// Controls are named by path ("<Keyboard>/z", "<Gamepad>/buttonSouth", "<Gamepad>/leftStick/up"),
// each holding a float the host sets. BeginFrame latches the values set since the last frame,
// so every reader sees one value per frame; gamepad controls read 0 while no gamepad is connected.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.Switch;
using UnityEngine.InputSystem.XInput;

namespace UnityEngine.InputSystem
{
    internal static class InputRuntime
    {
        // A control counts as pressed from this value up, as a button's default press point.
        internal const float PressPoint = 0.5f;

        private static Dictionary<string, float> pending = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        private static Dictionary<string, float> latched = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        internal static List<InputAction> enabledActions = new List<InputAction>();
        internal static List<InputActionRebindingExtensions.RebindingOperation> rebinds = new List<InputActionRebindingExtensions.RebindingOperation>();

        internal static int frame;
        internal static string lastScheme = "Keyboard";

        public static void SetControl(string path, float value)
        {
            pending[path] = value;
        }

        public static void ConnectGamepad(string kind)
        {
            switch (kind)
            {
                case null: Gamepad.current = null; break;
                case "dualshock": Gamepad.current = new DualShockGamepad(); break;
                case "xinput": Gamepad.current = new XInputController(); break;
                case "switch": Gamepad.current = new SwitchProControllerHID(); break;
                default: Gamepad.current = new Gamepad(); break;
            }
        }

        public static void BeginFrame()
        {
            frame++;

            Dictionary<string, float> previous = latched;
            latched = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            List<string> actuated = new List<string>();
            foreach (KeyValuePair<string, float> control in pending)
            {
                float value = IsGamepadPath(control.Key) && Gamepad.current == null ? 0f : control.Value;
                latched[control.Key] = value;

                previous.TryGetValue(control.Key, out float before);
                if (value >= PressPoint && before < PressPoint)
                {
                    actuated.Add(control.Key);
                }
            }

            // The device last actuated decides PlayerInput.currentControlScheme.
            foreach (string path in actuated)
            {
                lastScheme = IsGamepadPath(path) ? "Gamepad" : "Keyboard";
            }

            // An interactive rebind takes the first newly actuated control that passes its filters.
            foreach (InputActionRebindingExtensions.RebindingOperation rebind in rebinds.ToArray())
            {
                if (!rebinds.Contains(rebind))
                {
                    continue;
                }
                foreach (string path in actuated)
                {
                    if (rebind.Accepts(path))
                    {
                        rebind.Complete(path);
                        break;
                    }
                }
            }

            foreach (InputAction action in enabledActions.ToArray())
            {
                action.UpdateState();
            }
        }

        public static void Reset()
        {
            pending.Clear();
            latched.Clear();
            foreach (InputAction action in enabledActions.ToArray())
            {
                action.Disable();
            }
            enabledActions.Clear();
            rebinds.Clear();
            frame = 0;
            lastScheme = "Keyboard";
            Gamepad.current = null;
        }

        internal static float Value(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return 0f;
            }
            latched.TryGetValue(path, out float value);
            return value;
        }

        internal static bool IsGamepadPath(string path)
        {
            return path.StartsWith("<Gamepad>", StringComparison.OrdinalIgnoreCase);
        }

        // True when path names the control itself or one of its parents ("<Gamepad>" or
        // "<Gamepad>/dpad" match "<Gamepad>/dpad/up").
        internal static bool MatchesPrefix(string prefix, string path)
        {
            if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return path.Length == prefix.Length || path[prefix.Length] == '/';
        }
    }
}
