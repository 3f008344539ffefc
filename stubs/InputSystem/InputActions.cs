// Stand-in for Unity's Input System package: actions, bindings, action assets and PlayerInput. Not Unity's code.
// Stand-in extras for the host: InputActionAsset.AddAction(name); InputActionSetupExtensions.AddBinding(path) and
// AddCompositeBinding("2DVector").With("Up", path)... as in Unity; InputActionReference.Create(action) as in Unity.
// An action reads the controls its bindings' effectivePath names (InputRuntime); a 2D composite is read as digital
// parts (up, down, left, right) giving a normalized vector; among several bindings the most actuated one wins.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => overridePath ?? path;
    }

    public class InputAction
    {
        internal List<InputBinding> bindingList = new List<InputBinding>();
        private bool pressed;
        private int pressedFrame = -1;

        public InputAction(string name = null)
        {
            this.name = name;
        }

        public string name { get; }
        public bool enabled { get; private set; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(bindingList.ToArray());

        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
            InputRuntime.enabledActions.Add(this);
            // A control already held when the action is enabled does not count as a press.
            pressed = Actuation() >= InputRuntime.PressPoint;
            pressedFrame = -1;
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            enabled = false;
            InputRuntime.enabledActions.Remove(this);
            pressed = false;
        }

        public bool WasPressedThisFrame()
        {
            return enabled && pressedFrame == InputRuntime.frame;
        }

        public bool IsPressed()
        {
            return enabled && pressed;
        }

        /// <summary>
        /// Only Vector2 can be read from an action in this stub; any other type throws. Unity also
        /// reads float and the other value types the bound controls give.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (typeof(TValue) != typeof(Vector2))
            {
                throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from action '{name}'");
            }
            if (!enabled)
            {
                return default;
            }
            Vector2 best = new Vector2(0f, 0f);
            float bestMagnitude = 0f;
            for (int i = 0; i < bindingList.Count; i++)
            {
                float x, y;
                ReadGroup(ref i, out x, out y);
                float magnitude = (float)Math.Sqrt(x * x + y * y);
                if (magnitude > bestMagnitude)
                {
                    bestMagnitude = magnitude;
                    best = new Vector2(x, y);
                }
            }
            return (TValue)(object)best;
        }

        // Called by InputRuntime.BeginFrame for every enabled action, after the controls are latched.
        internal void UpdateState()
        {
            bool now = Actuation() >= InputRuntime.PressPoint;
            if (now && !pressed)
            {
                pressedFrame = InputRuntime.frame;
            }
            pressed = now;
        }

        // The largest actuation among the action's bindings (a composite counts as one).
        private float Actuation()
        {
            float best = 0f;
            for (int i = 0; i < bindingList.Count; i++)
            {
                bool composite = bindingList[i].isComposite;
                string path = bindingList[i].effectivePath;
                float x, y;
                ReadGroup(ref i, out x, out y);
                float magnitude = (float)Math.Sqrt(x * x + y * y);
                if (!composite)
                {
                    magnitude = Math.Max(magnitude, InputRuntime.Value(path));
                }
                best = Math.Max(best, magnitude);
            }
            return best;
        }

        // Reads the binding at i as a vector: a composite with its parts (i is moved past them), or a
        // stick/dpad-like control from its up/down/left/right children.
        private void ReadGroup(ref int i, out float x, out float y)
        {
            if (bindingList[i].isComposite)
            {
                float up = 0f, down = 0f, left = 0f, right = 0f;
                while (i + 1 < bindingList.Count && bindingList[i + 1].isPartOfComposite)
                {
                    i++;
                    float part = InputRuntime.Value(bindingList[i].effectivePath) >= InputRuntime.PressPoint ? 1f : 0f;
                    switch (bindingList[i].name?.ToLowerInvariant())
                    {
                        case "up": up = Math.Max(up, part); break;
                        case "down": down = Math.Max(down, part); break;
                        case "left": left = Math.Max(left, part); break;
                        case "right": right = Math.Max(right, part); break;
                    }
                }
                x = right - left;
                y = up - down;
                float magnitude = (float)Math.Sqrt(x * x + y * y);
                if (magnitude > 0f)
                {
                    x /= magnitude;
                    y /= magnitude;
                }
                return;
            }
            string path = bindingList[i].effectivePath;
            if (string.IsNullOrEmpty(path))
            {
                x = 0f;
                y = 0f;
                return;
            }
            x = InputRuntime.Value(path + "/right") - InputRuntime.Value(path + "/left");
            y = InputRuntime.Value(path + "/up") - InputRuntime.Value(path + "/down");
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        internal List<InputAction> actionList = new List<InputAction>();

        public InputAction this[string actionNameOrId]
        {
            get
            {
                // Only a plain action name matches here. Unity's indexer also finds an action by
                // "map/action" or by its ID.
                foreach (InputAction action in actionList)
                {
                    if (string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase))
                    {
                        return action;
                    }
                }
                throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{this}'");
            }
        }

        // Stand-in extra (Unity adds actions through action maps): adds an action with no bindings.
        public InputAction AddAction(string name)
        {
            InputAction action = new InputAction(name);
            actionList.Add(action);
            return action;
        }

        public void Enable()
        {
            foreach (InputAction action in actionList)
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputAction action in actionList)
            {
                action.Disable();
            }
        }
    }

    public class InputActionReference : ScriptableObject
    {
        private InputAction referencedAction;

        public InputAction action => referencedAction;

        public static InputActionReference Create(InputAction action)
        {
            InputActionReference reference = CreateInstance<InputActionReference>();
            reference.referencedAction = action;
            reference.name = action?.name;
            return reference;
        }
    }

    public static class InputActionSetupExtensions
    {
        /// <summary>
        /// Returns nothing in this stub, while Unity's AddBinding returns a BindingSyntax for
        /// further setup.
        /// </summary>
        public static void AddBinding(this InputAction action, string path)
        {
            action.bindingList.Add(new InputBinding { path = path });
        }

        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite)
        {
            action.bindingList.Add(new InputBinding { name = composite, path = composite, isComposite = true });
            return new CompositeSyntax(action);
        }

        public struct CompositeSyntax
        {
            private readonly InputAction action;

            internal CompositeSyntax(InputAction action)
            {
                this.action = action;
            }

            public CompositeSyntax With(string name, string binding)
            {
                action.bindingList.Add(new InputBinding { name = name, path = binding, isPartOfComposite = true });
                return this;
            }
        }
    }

    /// <summary>
    /// This stub enables the whole asset. Unity's PlayerInput enables its default action map.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        private InputActionAsset actionAsset;
        private bool inputActive;

        public InputActionAsset actions
        {
            get => actionAsset;
            set
            {
                if (inputActive)
                {
                    actionAsset?.Disable();
                    value?.Enable();
                }
                actionAsset = value;
            }
        }

        // "Keyboard" or "Gamepad", by the device the host actuated last.
        public string currentControlScheme => InputRuntime.lastScheme;

        private void OnEnable()
        {
            inputActive = true;
            actionAsset?.Enable();
        }

        private void OnDisable()
        {
            inputActive = false;
            actionAsset?.Disable();
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>
    /// Only an indexer here. Unity's ReadOnlyArray also has Count and can be enumerated.
    /// </summary>
    public struct ReadOnlyArray<TValue>
    {
        private readonly TValue[] array;

        public ReadOnlyArray(TValue[] array)
        {
            this.array = array;
        }

        public TValue this[int index] => array[index];
    }
}
