// Stand-in of the Unity engine for this build (not Unity's code): application facts, logging, screen, and the assets this build holds
// (text files under Assets/ next to the binaries; prefabs, textures, sprites and clips are engine assets that it does not hold).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Application
    {
        static string persistent;

        /// <summary>Where the game writes its saves; settable by the host (default: a folder under the user's data folder).</summary>
        public static string persistentDataPath
        {
            get => persistent ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), productName);
            set => persistent = value;
        }

        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Assets");
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name ?? "Game";

        public static event Action<string, string, LogType> logMessageReceived;

        public static void Quit() { }

        internal static void Log(LogType type, string message)
        {
            Console.Error.WriteLine($"[{type}] {message}");
            // The stack trace argument is always empty in this stub, unlike Unity, which passes
            // the trace there; here a trace appears only inside the message, as LogException's
            // e.ToString().
            logMessageReceived?.Invoke(message, "", type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(LogType.Log, message?.ToString());
        public static void LogWarning(object message) => Application.Log(LogType.Warning, message?.ToString());
        public static void LogError(object message) => Application.Log(LogType.Error, message?.ToString());
        public static void LogException(Exception e) => Application.Log(LogType.Exception, e.ToString());
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.Windowed;
        public static Resolution[] resolutions { get; set; } = { new() { width = 1280, height = 720 }, new() { width = 1920, height = 1080 } };

        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = mode;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes) => this.bytes = bytes;
        public byte[] bytes { get; }
        public string text => new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF');
    }

    internal static class AssetFiles
    {
        /// <summary>The file Assets/&lt;folder&gt;/&lt;key&gt;.&lt;any extension&gt; next to the binaries, or null.</summary>
        public static string FindFile(string folder, string key)
        {
            var path = Path.Combine(Application.dataPath, folder, key);
            var dir = Path.GetDirectoryName(path);
            return Directory.Exists(dir)
                ? Directory.EnumerateFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault()
                : null;
        }

        /// <summary>A prefab the host added under the key, else the text file, else null.</summary>
        public static Object Load(string folder, string key, Type type)
        {
            if (key != null && Engine.assets.TryGetValue(key, out var asset)) return type.IsInstanceOfType(asset) ? asset : null;
            var file = type.IsAssignableFrom(typeof(TextAsset)) ? FindFile(folder, key) : null;
            return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(key) };
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            var asset = AssetFiles.Load("Resources", path, type);
            // Unity returns null for a missing resource without logging; this stub also warns
            // unless a TextAsset was asked for.
            if (asset == null && type != typeof(TextAsset)) Debug.LogWarning($"Resources: no {type.Name} '{path}' in this build");
            return asset;
        }

        public static ResourceRequest LoadAsync(string path) => new() { asset = Load(path) };
        public static void UnloadAsset(Object asset) { }
        public static AsyncOperation UnloadUnusedAssets() => new();
    }
}
