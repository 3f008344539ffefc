// Stand-in for Unity's Input System package: gamepad device types and control path display names. Not Unity's code.
// Gamepad.current is the gamepad the host connected (InputRuntime.ConnectGamepad), null when none.
using System.Text;

namespace UnityEngine.InputSystem
{
    public class Gamepad
    {
        public static Gamepad current { get; internal set; }
    }

    public static class InputControlPath
    {
        /// <summary>
        /// Only None exists in this stub. Unity's enum also has OmitDevice and UseShortNames.
        /// </summary>
        public enum HumanReadableStringOptions
        {
            None = 0,
        }

        // "<Keyboard>/upArrow" -> "Up Arrow [Keyboard]", "<Gamepad>/leftStick/up" -> "Left Stick/Up [Gamepad]".
        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }
            string device = null;
            string controls = path;
            if (path.StartsWith("<"))
            {
                int close = path.IndexOf('>');
                device = path.Substring(1, close - 1);
                controls = path.Substring(close + 1).TrimStart('/');
            }

            string[] parts = controls.Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = DisplayName(parts[i]);
            }
            string result = string.Join("/", parts);
            if (device != null)
            {
                result += " [" + device + "]";
            }
            return result;
        }

        // A control's name in words: "buttonSouth" -> "Button South", "z" -> "Z", "dpad" -> "D-Pad", "digit1" -> "1".
        private static string DisplayName(string control)
        {
            // Display names are built from the path text alone here, while Unity takes them from
            // the control layouts.
            if (control.ToLowerInvariant() == "dpad")
            {
                return "D-Pad";
            }
            if (control.StartsWith("digit") && control.Length > 5)
            {
                return control.Substring(5);
            }
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < control.Length; i++)
            {
                char c = control[i];
                if (i == 0)
                {
                    builder.Append(char.ToUpperInvariant(c));
                }
                else
                {
                    if (char.IsUpper(c))
                    {
                        builder.Append(' ');
                    }
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad { }
}

namespace UnityEngine.InputSystem.XInput
{
    public class XInputController : Gamepad { }
}

namespace UnityEngine.InputSystem.Switch
{
    public class SwitchProControllerHID : Gamepad { }
}
