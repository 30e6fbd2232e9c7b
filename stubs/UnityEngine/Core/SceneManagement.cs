// Stand-in for UnityEngine.SceneManagement: scenes built by builders the host registers, loaded and unloaded by the player loop.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        internal int handle => m_Handle;

        public string name => SceneManager.Find(m_Handle)?.Name;

        public bool IsValid() => SceneManager.Find(m_Handle) != null;
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int Handle;
            public string Name;
        }

        sealed class PendingLoad
        {
            public string Name;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
        }

        internal const int DontDestroyOnLoadHandle = -1;

        static readonly List<SceneData> s_Scenes = new List<SceneData>();
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        static int s_NextHandle;
        static int s_Active;
        static int s_Building;

        static SceneManager()
        {
            Reset();
        }

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_Builders.Clear();
            s_Pending.Clear();
            s_Building = 0;
            s_Active = NewScene("Untitled").Handle;
        }

        static SceneData NewScene(string name)
        {
            var data = new SceneData { Handle = ++s_NextHandle, Name = name };
            s_Scenes.Add(data);
            return data;
        }

        internal static SceneData Find(int handle) => s_Scenes.Find(s => s.Handle == handle);

        internal static void Register(string name, Action build) => s_Builders[name] = build;

        /// <summary>The scene that objects created now belong to: the one being built, else the active one.</summary>
        internal static int TargetSceneHandle => s_Building != 0 ? s_Building : s_Active;

        public static int sceneCount => s_Scenes.Count;

        public static Scene GetActiveScene() => new Scene(s_Active);

        public static Scene GetSceneByName(string name)
        {
            SceneData data = s_Scenes.Find(s => s.Name == name);
            return new Scene(data?.Handle ?? 0);
        }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = Find(scene.handle);
            if (data == null)
            {
                return false;
            }
            s_Active = data.Handle;
            return true;
        }

        public static void LoadScene(string sceneName) => Queue(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode)?.Operation;

        static PendingLoad Queue(string sceneName, LoadSceneMode mode)
        {
            if (!s_Builders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var load = new PendingLoad { Name = sceneName, Mode = mode, Operation = new AsyncOperation() };
            s_Pending.Add(load);
            return load;
        }

        /// <summary>
        /// The scene is unloaded at once and the operation returned is already done. Unity unloads
        /// asynchronously over later frames.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneData data = s_Scenes.Find(s => s.Name == sceneName);
            if (data == null || s_Scenes.Count == 1)
            {
                Debug.LogError($"Scene '{sceneName}' can't be unloaded.");
                return null;
            }
            Unload(data);
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }

        static void Unload(SceneData data)
        {
            PlayerLoop.DestroyScene(data.Handle);
            s_Scenes.Remove(data);
            if (s_Active == data.Handle)
            {
                s_Active = s_Scenes.Count > 0 ? s_Scenes[0].Handle : 0;
            }
        }

        /// <summary>Runs the loads asked for since the last frame.</summary>
        internal static void ProcessPending()
        {
            while (s_Pending.Count > 0)
            {
                PendingLoad load = s_Pending[0];
                s_Pending.RemoveAt(0);
                Load(load);
            }
        }

        static void Load(PendingLoad load)
        {
            SceneData data = NewScene(load.Name);
            if (load.Mode == LoadSceneMode.Single)
            {
                s_Active = data.Handle;
                foreach (SceneData old in s_Scenes.ToArray())
                {
                    if (old != data)
                    {
                        Unload(old);
                    }
                }
            }
            int previous = s_Building;
            s_Building = data.Handle;
            PlayerLoop.BeginDeferredWake();
            try
            {
                s_Builders[load.Name]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_Building = previous;
                PlayerLoop.EndDeferredWake();
            }
            load.Operation.SetDone();
        }
    }
}
