// Stand-in for Unity's static services: Time, Application, Debug, Input (headless), Screen,
// SystemInfo, Cursor, LayerMask, Resources, SceneManager and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

        internal static void Advance(float dt)
        {
            // deltaTime comes from the step length the caller passes to Advance, not from the
            // measured frame time as in Unity.
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset() { deltaTime = 0f; time = 0f; frameCount = 0; timeScale = 1f; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        internal static bool quitting;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying { get { return true; } }

        public static string persistentDataPath
        {
            get
            {
                // Resolves to a "persistent" folder under the working directory, created on every
                // read, instead of Unity's per-platform user data folder.
                var path = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Only sets a flag; Unity's Quit ends the running player.
        /// </summary>
        public static void Quit() { quitting = true; }

        internal static void Log(string message, LogType type)
        {
            var handler = logMessageReceived;
            if (handler != null) handler(message, "", type);
        }
    }

    public static class Debug
    {
        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
            Application.Log(text, type);
        }

        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogException(Exception e) { Write(e, LogType.Exception); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    /// <summary>Headless input: no mouse and no keys unless a test sets them.</summary>
    public static class Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static bool mousePresent { get; set; }
        public static Vector3 mousePosition { get; set; }
        /// <summary>
        /// An axis that was never set reads 0 here, unlike Unity, which throws ArgumentException
        /// for an axis missing from the input settings. The three button queries below always give
        /// false.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
        public static bool GetButton(string buttonName) { return false; }
        public static bool GetButtonDown(string buttonName) { return false; }
        public static bool GetButtonUp(string buttonName) { return false; }
        /// <summary>The keys pressed this frame: a caller adds a key, steps a frame, and removes it.</summary>
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>The mouse buttons pressed this frame (0 left, 1 right), set as keysDown is.</summary>
        public static readonly HashSet<int> mouseButtonsDown = new HashSet<int>();
        public static bool GetMouseButtonDown(int button) { return mouseButtonsDown.Contains(button); }
        internal static void Reset() { axes.Clear(); keysDown.Clear(); mouseButtonsDown.Clear(); mousePresent = false; mousePosition = Vector3.zero; }
    }

    public enum KeyCode { Return = 13 }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
        public static void SetResolution(int w, int h, bool fullscreen, int preferredRefreshRate) { width = w; height = h; }
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static string deviceModel { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Player", "NPC", "Interactable", "Ground", "Dead", "GoodNPC", "Item" };

        public int value;

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    public static class Resources
    {
        public static Object Load(string path) { Object o; return EngineLoop.resources.TryGetValue(path, out o) ? o : null; }
        public static Object Load(string path, Type systemTypeInstance) { var o = Load(path); return systemTypeInstance.IsInstanceOfType(o) ? o : null; }
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public abstract class PropertyAttribute : Attribute { }
    public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    public sealed class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class RequireComponent : Attribute { public RequireComponent(Type t) { } }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { EngineLoop.LoadScene(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return EngineLoop.LoadSceneAsync(sceneName); }
        public static Scene GetActiveScene() { return new Scene { name = EngineLoop.ActiveSceneName }; }
    }
}
