// Stand-in for UnityEngine's application services (Application, Screen, PlayerPrefs, Debug), SceneManagement
// and Addressables. Not Unity's code: plain replacements written from what the game's scripts call.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// Always true here, while Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;

        /// <summary>Taken from the UNITY_PERSISTENT_DATA_PATH setting, so tests and tries keep their own folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-standin");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void Quit() => StandInHost.QuitRequested = true;
    }

    public static class Screen
    {
        public static bool fullScreen;
        public static int width = 1920, height = 1080;

        /// <summary>
        /// The new size shows at once here; Unity applies a resolution change only when the current
        /// frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    /// <summary>Kept in one file of key=value lines under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        private static Dictionary<string, string> Read()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (!File.Exists(FilePath)) return values;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                int i = line.IndexOf('=');
                if (i > 0) values[line.Substring(0, i)] = line.Substring(i + 1);
            }
            return values;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Read().TryGetValue(key, out string s) && int.TryParse(s, out int v) ? v : defaultValue;
        }

        /// <summary>
        /// Each call rewrites the whole file at once, whereas Unity keeps the change in memory
        /// until PlayerPrefs.Save or quitting writes it.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            Dictionary<string, string> values = Read();
            values[key] = value.ToString();
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in values) lines.Add(pair.Key + "=" + pair.Value);
            File.WriteAllLines(FilePath, lines);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => StandInHost.Report("log: " + message);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame, through the builder the host registered for the name.</summary>
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        private readonly bool valid;
        public TObject Result { get; }

        internal AsyncOperationHandle(TObject result)
        {
            valid = true;
            Result = result;
        }

        public bool IsValid() => valid;
        public TObject WaitForCompletion() => Result;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            if (StandInHost.assets.TryGetValue(key.ToString(), out Object asset) && asset is TObject t) return new AsyncOperationHandle<TObject>(t);
            StandInHost.Report("error: no addressable asset for key " + key);
            return new AsyncOperationHandle<TObject>(default(TObject));
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) { }
    }
}
