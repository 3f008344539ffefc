// Stand-in for the Unity editor/player's own driving of the engine: the calls that only host/ and the
// tests make (load a scene, run frames, press a control, register an asset). The game's code never calls it.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class StandInHost
    {
        private static readonly Dictionary<string, Action<string>> scenes = new Dictionary<string, Action<string>>();
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        private static readonly List<string> reports = new List<string>();

        public static string CurrentScene { get; private set; }
        public static bool QuitRequested { get; internal set; }

        /// <summary>Destroys everything and forgets scenes, assets, time, input and reports, and seeds Random the same way each time: a fresh start for a test.</summary>
        public static void Reset()
        {
            Engine.Clear();
            scenes.Clear();
            assets.Clear();
            reports.Clear();
            InputRuntime.Reset();
            Random.InitState(0);
            CurrentScene = null;
            QuitRequested = false;
        }

        /// <summary>Registers a scene builder. A name ending in '*' answers every scene whose name starts with the rest.</summary>
        public static void RegisterScene(string name, Action<string> build) => scenes[name] = build;
        public static void RegisterScene(string name, Action build) => scenes[name] = _ => build();

        /// <summary>Loads a scene at once: the old scene's objects are destroyed, then the builder runs with Awake deferred.</summary>
        public static void LoadScene(string name)
        {
            Action<string> build = FindScene(name);
            if (build == null)
            {
                Report("error: Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            Engine.DestroyScene();
            CurrentScene = name;
            Report("scene: " + name);
            Build(() => build(name));
        }

        private static Action<string> FindScene(string name)
        {
            if (scenes.TryGetValue(name, out Action<string> build)) return build;
            foreach (KeyValuePair<string, Action<string>> pair in scenes)
            {
                if (pair.Key.EndsWith("*") && name.StartsWith(pair.Key.Substring(0, pair.Key.Length - 1))) return pair.Value;
            }
            return null;
        }

        /// <summary>Runs a builder as a scene file loads: Awake and OnEnable wait until it returns, so it can fill serialized fields first.</summary>
        public static void Build(Action build)
        {
            Engine.loading++;
            try
            {
                build();
            }
            finally
            {
                Engine.EndLoading();
            }
        }

        public static T Build<T>(Func<T> build)
        {
            T result = default;
            Build(() => { result = build(); });
            return result;
        }

        /// <summary>Turns a hierarchy into an asset (a prefab): out of the scene, no lifecycle calls, kept across scene loads.</summary>
        public static GameObject Prefab(GameObject root)
        {
            foreach (GameObject g in Engine.Subtree(root))
            {
                g.isAsset = true;
                Engine.objects.Remove(g);
                foreach (Component c in g.components)
                {
                    if (c is MonoBehaviour mb)
                    {
                        Engine.behaviours.Remove(mb);
                        Engine.pendingWake.Remove(mb);
                    }
                }
            }
            return root;
        }

        /// <summary>Registers an asset that Addressables answers by key; a GameObject becomes a prefab.</summary>
        public static void RegisterAsset(string key, Object asset)
        {
            if (asset is GameObject go) Prefab(go);
            assets[key] = asset;
        }

        public static void Frame() => Engine.Frame();

        public static void Frames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++) Engine.Frame();
        }

        public static void Seconds(float seconds) => Frames((int)Math.Ceiling(seconds / Engine.FrameTime - 1e-4));

        /// <summary>Sets a control by path, e.g. ("&lt;Keyboard&gt;/z", 1) to press and (.., 0) to release.</summary>
        public static void SetControl(string path, float value) => InputRuntime.SetControl(path, value);

        /// <summary>Connects a gamepad: "dualshock", "xinput" or "switch"; null disconnects it.</summary>
        public static void ConnectGamepad(string kind) => InputRuntime.ConnectGamepad(kind);

        internal static void Report(string line) => reports.Add(line);

        /// <summary>Debug.Log lines, sounds played, scene loads and exceptions since the last call.</summary>
        public static List<string> TakeReports()
        {
            List<string> list = new List<string>(reports);
            reports.Clear();
            return list;
        }
    }
}
