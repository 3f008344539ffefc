// Stand-in for Unity's Input System package: binding overrides, their JSON and interactive rebinding. Not Unity's code.
// The overrides JSON is {"bindings":[{"action":"Jump","index":0,"path":"<Keyboard>/x"}, ...]}: one entry per overridden
// binding, naming the action and the binding's index in it. A rebind in progress is completed by InputRuntime.BeginFrame.
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        private class OverrideList
        {
            public List<OverrideEntry> bindings { get; set; } = new List<OverrideEntry>();
        }

        private class OverrideEntry
        {
            public string action { get; set; }
            public int index { get; set; }
            public string path { get; set; }
        }

        /// <summary>
        /// Only the override path of each binding is cleared; Unity's method also clears the
        /// interaction and processor overrides.
        /// </summary>
        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            for (int i = 0; i < action.bindingList.Count; i++)
            {
                InputBinding binding = action.bindingList[i];
                binding.overridePath = null;
                action.bindingList[i] = binding;
            }
        }

        /// <summary>
        /// Entries point at a binding by its index in the action, whereas Unity's JSON identifies
        /// each binding by its id and also saves interaction and processor overrides.
        /// </summary>
        public static string SaveBindingOverridesAsJson(this InputActionAsset actions)
        {
            OverrideList list = new OverrideList();
            foreach (InputAction action in actions.actionList)
            {
                for (int i = 0; i < action.bindingList.Count; i++)
                {
                    if (action.bindingList[i].overridePath != null)
                    {
                        list.bindings.Add(new OverrideEntry { action = action.name, index = i, path = action.bindingList[i].overridePath });
                    }
                }
            }
            return JsonSerializer.Serialize(list, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        // Replaces the asset's overrides by those in the JSON; entries naming no action or binding of the asset are skipped.
        public static void LoadBindingOverridesFromJson(this InputActionAsset actions, string json)
        {
            OverrideList list = JsonSerializer.Deserialize<OverrideList>(json);
            foreach (InputAction action in actions.actionList)
            {
                action.RemoveAllBindingOverrides();
            }
            foreach (OverrideEntry entry in list.bindings)
            {
                foreach (InputAction action in actions.actionList)
                {
                    if (action.name == entry.action && entry.index >= 0 && entry.index < action.bindingList.Count)
                    {
                        InputBinding binding = action.bindingList[entry.index];
                        binding.overridePath = entry.path;
                        action.bindingList[entry.index] = binding;
                    }
                }
            }
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex)
        {
            return new RebindingOperation(action, bindingIndex);
        }

        public sealed class RebindingOperation : IDisposable
        {
            private readonly InputAction action;
            private readonly int bindingIndex;
            private readonly List<string> includePaths = new List<string>();
            private readonly List<string> excludePaths = new List<string>();
            private Action<RebindingOperation> onComplete;

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                this.action = action;
                this.bindingIndex = bindingIndex;
            }

            public RebindingOperation WithControlsHavingToMatchPath(string path)
            {
                includePaths.Add(path);
                return this;
            }

            public RebindingOperation WithControlsExcluding(string path)
            {
                excludePaths.Add(path);
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                onComplete = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                if (!InputRuntime.rebinds.Contains(this))
                {
                    InputRuntime.rebinds.Add(this);
                }
                return this;
            }

            public void Dispose()
            {
                InputRuntime.rebinds.Remove(this);
            }

            // A control passes when it matches one of the required paths (if any) and none of the excluded ones.
            internal bool Accepts(string controlPath)
            {
                bool included = includePaths.Count == 0;
                foreach (string path in includePaths)
                {
                    included |= InputRuntime.MatchesPrefix(path, controlPath);
                }
                foreach (string path in excludePaths)
                {
                    included &= !InputRuntime.MatchesPrefix(path, controlPath);
                }
                return included;
            }

            internal void Complete(string controlPath)
            {
                InputRuntime.rebinds.Remove(this);
                InputBinding binding = action.bindingList[bindingIndex];
                binding.overridePath = controlPath;
                action.bindingList[bindingIndex] = binding;
                onComplete?.Invoke(this);
            }
        }
    }
}
