// Stand-in for the device and player that host the engine: the calls the start and the tests use to run frames and feed input.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Drives the engine from outside: folders, frames, scenes and registered assets, and the user's input.
    /// <code>
    /// Host.Reset(); Host.SetFolders(persistent, streaming, data, resources);
    /// Host.RegisterScene("Main", BuildMain); var prefab = Host.BuildAsset(() => BuildCard()); Host.RegisterResource("UI/Card", prefab);
    /// SceneManager.LoadScene("Main"); Host.Step(); Host.RunUntil(() => ready, 10f);
    /// </code>
    /// </summary>
    public static partial class Host
    {
        internal static string PersistentDataPath { get; private set; } = "";

        internal static string StreamingAssetsPath { get; private set; } = "";

        internal static string DataPath { get; private set; } = "";

        internal static string ResourcesPath { get; private set; } = "";

        /// <summary>What Application.platform answers (by default the desktop player this runs as).</summary>
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxPlayer;

        /// <summary>What Application.version answers.</summary>
        public static string Version { get; set; } = "1.0.0";

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Every URL passed to Application.OpenURL, in order.</summary>
        public static List<string> OpenedUrls { get; } = new List<string>();

        /// <summary>The name of every clip an AudioSource played, in order.</summary>
        public static List<string> PlayedSounds { get; } = new List<string>();

        /// <summary>How many times Handheld.Vibrate shook the phone.</summary>
        public static int Vibrations { get; set; }

        /// <summary>Every exception the engine caught from project code (messages, coroutines, callbacks) and logged.</summary>
        public static List<Exception> Exceptions { get; } = new List<Exception>();

        /// <summary>When true, Debug.Log and LogWarning print nothing (errors still print).</summary>
        public static bool QuietLog { get; set; }

        /// <summary>Destroys every object (OnDisable, OnDestroy, as when the process ends), then clears every scene, coroutine, registered asset, PlayerPrefs cache, input and time.</summary>
        public static void Reset()
        {
            PlayerLoop.Reset();
            Coroutines.Reset();
            AsyncOperation.Reset();
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            Input.Reset();
            Screen.Reset();
            Time.Reset();
            Random.Reset();
            Android.Permission.Granted.Clear();
            Android.Permission.GrantOnRequest = true;
            QuitRequested = false;
            OpenedUrls.Clear();
            PlayedSounds.Clear();
            Vibrations = 0;
            Exceptions.Clear();
        }

        /// <summary>Sets the folders behind Application's paths and Resources.Load; creates the persistent one.</summary>
        public static void SetFolders(string persistentDataPath, string streamingAssetsPath, string dataPath, string resourcesPath)
        {
            PersistentDataPath = persistentDataPath ?? "";
            StreamingAssetsPath = streamingAssetsPath ?? "";
            DataPath = dataPath ?? "";
            ResourcesPath = resourcesPath ?? "";
            if (PersistentDataPath.Length > 0)
            {
                System.IO.Directory.CreateDirectory(PersistentDataPath);
            }
            PlayerPrefs.Reset();
        }

        /// <summary>
        /// Runs one frame of 1/30 s: pending scene loads, time (Time.realtimeSinceStartup is the unscaled time of the
        /// frames run), input, Start, Update, invokes, coroutines, AsyncOperation.completed, LateUpdate, the canvases
        /// brought up to date (layout), end of frame, destroys.
        /// </summary>
        public static void Step() => PlayerLoop.Step(1f / 30f);

        /// <summary>
        /// Runs frames of 1/30 s until <paramref name="seconds"/> of unscaled time have passed. While an operation
        /// finished outside the loop (a web request) is in flight, each frame waits for it up to a frame's real time.
        /// </summary>
        public static void RunFor(float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds - 1e-4f;
            do
            {
                Step();
                AsyncOperation.WaitForPending(33);
            }
            while (Time.realtimeSinceStartup < end);
        }

        /// <summary>Runs frames as RunFor does until <paramref name="done"/> answers true (checked before each frame); false on timeout.</summary>
        public static bool RunUntil(Func<bool> done, float timeoutSeconds)
        {
            float end = Time.realtimeSinceStartup + timeoutSeconds;
            while (!done())
            {
                if (Time.realtimeSinceStartup >= end)
                {
                    return false;
                }
                Step();
                AsyncOperation.WaitForPending(33);
            }
            return true;
        }

        /// <summary>
        /// Registers the code that builds a scene; SceneManager.LoadScene(Async) runs it at the start of the next frame.
        /// Objects it creates belong to that scene, and their Awake/OnEnable wait until it returns (so the references it
        /// sets are in place), then run in execution order.
        /// </summary>
        public static void RegisterScene(string name, Action build) => SceneManager.Register(name, build);

        /// <summary>
        /// Builds objects as assets (prefabs): GameObjects created inside are kept out of the scene and the loop
        /// (no Awake, Update or Find) until Instantiate copies them.
        /// </summary>
        public static T BuildAsset<T>(Func<T> build)
        {
            PlayerLoop.BeginAssets();
            try
            {
                return build();
            }
            finally
            {
                PlayerLoop.EndAssets();
            }
        }

        /// <summary>Makes an object loadable by Resources.Load(path); a live GameObject tree becomes an asset.</summary>
        public static void RegisterResource(string path, Object asset)
        {
            if (asset is GameObject go && !go.m_IsAsset)
            {
                PlayerLoop.MakeAsset(go);
            }
            Resources.Register(path, asset);
        }

        /// <summary>Whether the user grants the permissions the app asks for (Android.Permission.RequestUserPermission).</summary>
        public static bool GrantPermissionRequests
        {
            get => Android.Permission.GrantOnRequest;
            set => Android.Permission.GrantOnRequest = value;
        }

        /// <summary>Sets the touches that Input reports from the next frame on (none: no finger down).</summary>
        public static void SetTouches(params Touch[] touches) => Input.SetTouches(touches);

        /// <summary>Presses and releases a key: GetKeyUp answers true during the next frame.</summary>
        public static void PressKey(KeyCode key) => Input.PressKey(key);

        /// <summary>Moves the mouse and sets its left button from the next frame on.</summary>
        public static void SetMouse(Vector2 position, bool down) => Input.SetMouse(position, down);

        /// <summary>Sets the screen size in pixels and its dpi; safeArea follows.</summary>
        public static void SetScreen(int width, int height, float dpi) => Screen.Set(width, height, dpi);

        /// <summary>
        /// The app going to the background (paused) or coming back to the front: OnApplicationPause(paused) is sent to
        /// each active and enabled behaviour that has it; the app has the focus while it is in front.
        /// </summary>
        public static void Pause(bool paused)
        {
            Application.isFocused = !paused;
            PlayerLoop.SendMessageToActive("OnApplicationPause", paused);
        }

        /// <summary>
        /// A message from the device to the app, as a native plug-in sends it (UnitySendMessage): the method of the
        /// scripts on the active object with that name is called with the value; an exception it throws is logged and
        /// the app runs on.
        /// </summary>
        public static void SendMessage(string objectName, string method, string value)
        {
            GameObject go = GameObject.Find(objectName);
            if (go != null)
            {
                foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>())
                {
                    PlayerLoop.SendMessage(script, method, value);
                }
            }
        }
    }
}
