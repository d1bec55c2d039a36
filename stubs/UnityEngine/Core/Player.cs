// Stand-in for the Unity player itself: the driver that the start program and the tests use to run frames.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Player
    {
        public static void Reset(string persistentDataPath, string version = "1.0.0")
        {
            Engine.Reset();
            Directory.CreateDirectory(persistentDataPath);
            Application.persistentDataPath = persistentDataPath;
            Application.version = version;
            SystemInfo.m_DeviceId = null;
            PlayerPrefs.Load();
        }

        public static void RegisterScene(string name, Action build) => Engine.sceneBuilders[name] = build;
        public static void RegisterResource(string path, Object asset) => Engine.resources[path] = asset;

        public static GameObject BuildAsset(Func<GameObject> build)
        {
            Engine.buildingAsset++;
            try
            {
                return build();
            }
            finally
            {
                Engine.buildingAsset--;
            }
        }

        public static void LoadScene(string name)
        {
            AsyncOperation op = SceneManager.LoadSceneAsync(name, LoadSceneMode.Single) ?? throw new ArgumentException("Scene not registered: " + name);
            while (!op.isDone) Frame();
        }

        public static void Frame() => Engine.Frame(1f / 60f);

        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > timeoutSeconds) return condition();
                Frame();
                Thread.Sleep(1);
            }
            return true;
        }

        public static void RunFor(float gameSeconds)
        {
            for (int i = (int)Math.Round(gameSeconds * 60); i > 0; i--)
            {
                Frame();
                Thread.Sleep(1);
            }
        }

        public static void PressKey(KeyCode key) => Engine.keysPressed.Add(key);
        public static void SendApplicationQuit() => Engine.Broadcast(cb => cb.Quit, true);
        // As the engine does when the app goes to the background and back (OnApplicationFocus, OnApplicationPause).
        public static void SendApplicationMessage(string message, bool value)
        {
            foreach (GameObject go in Engine.AllObjects(true).ToArray()) go.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
        }

        public static bool QuitRequested => Engine.quitRequested;
        public static IEnumerable<GameObject> SceneObjects => Engine.AllObjects(false).ToArray();
    }
}
