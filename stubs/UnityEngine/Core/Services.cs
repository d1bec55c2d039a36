// Stand-in for Unity's Time, Input, Application, Screen, Display, SystemInfo, Debug and Resources.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal static float m_DeltaTime;
        public static float time { get; internal set; }
        public static float deltaTime => Engine.inFixed ? fixedDeltaTime : m_DeltaTime;
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// Fixed here; in Unity it can also be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { Escape = 27, O = 111, P = 112 }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static string version { get; internal set; } = "1.0.0";
        /// <summary>
        /// Only desktop players are reported here; Unity also reports mobile platforms.
        /// </summary>
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isPlaying => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath { get; internal set; } = "";
        /// <summary>
        /// Only logs the link here; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        public static void Quit() => Engine.quitRequested = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed sizes here; Unity reports the real screen.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;
    }

    public static class SystemInfo
    {
        internal static string m_DeviceId;
        static string FilePath => Path.Combine(Application.persistentDataPath, "device_id");

        /// <summary>
        /// Here a random identifier kept in a file; Unity takes it from the device.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (m_DeviceId != null) return m_DeviceId;
                if (File.Exists(FilePath)) return m_DeviceId = File.ReadAllText(FilePath).Trim();
                File.WriteAllText(FilePath, m_DeviceId = Guid.NewGuid().ToString("N"));
                return m_DeviceId;
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogFormat(string format, params object[] args) => Console.WriteLine(format, args);
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
        public static void LogException(Exception exception) => Console.WriteLine("[Exception] " + exception);
    }

    public static class Resources
    {
        public static Object Load(string path) => Engine.resources.TryGetValue(path, out Object o) && o ? o : null;

        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }
}
