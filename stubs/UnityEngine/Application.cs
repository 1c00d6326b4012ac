// Stand-in for the Unity engine: Application, SceneManager, PlayerPrefs, Resources, Input, Time,
// Screen, Debug, Handheld, Random and the enums the scripts use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.Driver;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, IPhonePlayer = 8, Android = 11 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum KeyCode { Escape = 27 }

    public static class Application
    {
        static string srcFolder;

        public static RuntimePlatform platform { get { return Engine.Platform; } }
        public static NetworkReachability internetReachability { get { return Engine.Reachability; } }
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(Engine.DataFolder);
                return Engine.DataFolder;
            }
        }

        /// <summary>The scripts' folder, src/, as Assets is in the editor.</summary>
        public static string dataPath
        {
            get
            {
                if (srcFolder == null)
                {
                    DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory);
                    while (d != null && !File.Exists(Path.Combine(d.FullName, "src", "Assembly-CSharp.csproj"))) d = d.Parent;
                    srcFolder = d == null ? AppContext.BaseDirectory : Path.Combine(d.FullName, "src");
                }
                return srcFolder;
            }
        }
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
        public static string loadedLevelName { get { return Engine.SceneName; } }

        public static void LoadLevel(string name) { Engine.RequestScene(name); }
        public static AsyncOperation LoadLevelAsync(string name)
        {
            AsyncOperation op = new AsyncOperation { scene = name };
            Engine.pendingAsync = op;
            return op;
        }
        /// <summary>
        /// OpenURL and Quit only pass a line to Engine.Report. Quit here never ends the program,
        /// unlike Unity's Application.Quit in a built player.
        /// </summary>
        public static void OpenURL(string url) { Engine.Report("open url " + url); }
        public static void Quit() { Engine.Report("quit"); }
    }

    public static class PlayerPrefs
    {
        static string loadedFrom;
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (loadedFrom != file)
                {
                    loadedFrom = file;
                    values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }
        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // Every SetString writes the whole file at once, whereas Unity keeps changes in memory
            // until Save or quit.
            Save();
        }
        public static void Save() { File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values)); }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        public static Object Load(string path)
        {
            GameObject prefab;
            return Engine.prefabs.TryGetValue(path, out prefab) ? prefab : null;
        }

        /// <summary>A sprite: a blank placeholder, as the art is not here.</summary>
        public static T Load<T>(string path) where T : Object
        {
            Sprite s;
            // Any path yields a cached blank Sprite, never null, unlike Unity's Resources.Load,
            // which returns null for a missing asset. A T other than Sprite fails the cast.
            if (!sprites.TryGetValue(path, out s)) sprites[path] = s = new Sprite { name = Path.GetFileName(path) };
            return (T)(Object)s;
        }

        /// <summary>
        /// Nothing is freed; the returned operation is already done.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }

    public static class Input
    {
        public static bool multiTouchEnabled = true;
        public static bool GetKeyDown(KeyCode key) { return Engine.keysDown.Contains(key); }
    }

    public static class Time
    {
        public static float time { get { return Engine.FrameTime; } }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.Error.WriteLine("Exception: " + e); }
    }

    public static class Handheld
    {
        public static void PlayFullScreenMovie(string path) { Engine.Report("movie " + path); }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public class Camera : Behaviour { }

    public class Sprite : Object { }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        /// <summary>A page image's size read from its PNG header; the pixels are not drawn here.</summary>
        internal static Texture2D FromPng(byte[] png)
        {
            Texture2D t = new Texture2D { name = "texture" };
            if (png != null && png.Length >= 24 && png[1] == 'P' && png[2] == 'N' && png[3] == 'G')
            {
                t.width = (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
                t.height = (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23];
            }
            return t;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.RequestScene(sceneName); }
    }
}
