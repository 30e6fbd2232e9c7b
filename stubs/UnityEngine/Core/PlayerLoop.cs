// Stand-in for the engine's player loop: object registry, engine messages, frame order, the render stage and end-of-frame destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class PlayerLoop
    {
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<Component> s_Components = new List<Component>();
        static readonly List<Behaviour> s_Unstarted = new List<Behaviour>();
        static readonly List<Behaviour> s_Update = new List<Behaviour>();
        static readonly List<Behaviour> s_LateUpdate = new List<Behaviour>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Messages = new Dictionary<(Type, string, int), MethodInfo>();
        [ThreadStatic] static GameObject s_PendingOwner;
        static readonly Dictionary<Type, int> s_Order = new Dictionary<Type, int>();
        static readonly List<Component> s_Deferred = new List<Component>();
        static int s_AssetDepth;
        static int s_DeferDepth;
        static bool s_Compact;

        internal static bool BuildingAssets => s_AssetDepth > 0;

        internal static void BeginAssets() => s_AssetDepth++;

        internal static void EndAssets() => s_AssetDepth--;

        internal static void Reset()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (go.m_Transform.m_Parent == null)
                {
                    DestroyNow(go);
                }
            }
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                }
            }
            s_GameObjects.Clear();
            s_Components.Clear();
            s_Unstarted.Clear();
            s_Update.Clear();
            s_LateUpdate.Clear();
            s_PendingDestroy.Clear();
            s_Deferred.Clear();
            s_AssetDepth = 0;
            s_DeferDepth = 0;
        }

        // ---- registry ----

        internal static GameObject TakePendingOwner()
        {
            GameObject owner = s_PendingOwner;
            s_PendingOwner = null;
            return owner;
        }

        internal static Component CreateComponent(GameObject owner, Type type)
        {
            s_PendingOwner = owner;
            try
            {
                var component = (Component)Activator.CreateInstance(type, true);
                component.m_GameObject = owner;
                return component;
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            finally
            {
                s_PendingOwner = null;
            }
        }

        internal static bool NeedsRectTransform(Type type)
        {
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                if (t.Namespace == "UnityEngine.UI" || t.FullName == "UnityEngine.Canvas")
                {
                    return true;
                }
            }
            return false;
        }

        internal static void Register(GameObject go)
        {
            if (go.m_IsAsset)
            {
                return;
            }
            go.m_SceneHandle = SceneManagement.SceneManager.TargetSceneHandle;
            s_GameObjects.Add(go);
            foreach (Component c in go.m_Components)
            {
                AddOrdered(c);
            }
        }

        static int ExecutionOrder(Type type)
        {
            if (!s_Order.TryGetValue(type, out int order))
            {
                var attribute = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
                s_Order[type] = order = attribute?.order ?? 0;
            }
            return order;
        }

        /// <summary>Keeps the loop's list sorted by execution order, then by creation.</summary>
        static void AddOrdered(Component c)
        {
            Insert(s_Components, c);
            if (c is Behaviour b)
            {
                Insert(s_Unstarted, b);
                if (HasMessage(b, "Update"))
                {
                    Insert(s_Update, b);
                }
                if (HasMessage(b, "LateUpdate"))
                {
                    Insert(s_LateUpdate, b);
                }
            }
        }

        static void Insert<T>(List<T> list, T c) where T : Component
        {
            int order = ExecutionOrder(c.GetType());
            int index = list.Count;
            while (index > 0 && ExecutionOrder(list[index - 1].GetType()) > order)
            {
                index--;
            }
            list.Insert(index, c);
        }

        /// <summary>
        /// While a scene is built, Awake and OnEnable wait until the builder has finished (so that the references it
        /// sets are in place, as in a loaded scene), then run in execution order.
        /// </summary>
        internal static void BeginDeferredWake() => s_DeferDepth++;

        internal static void EndDeferredWake()
        {
            if (--s_DeferDepth > 0)
            {
                return;
            }
            var pending = new List<Component>(s_Deferred);
            s_Deferred.Clear();
            var ordered = new List<(int order, int index, Component c)>();
            for (int i = 0; i < pending.Count; i++)
            {
                ordered.Add((ExecutionOrder(pending[i].GetType()), i, pending[i]));
            }
            ordered.Sort((x, y) => x.order != y.order ? x.order.CompareTo(y.order) : x.index.CompareTo(y.index));
            foreach (var (_, _, c) in ordered)
            {
                if (!c.m_Destroyed && !c.m_Awoken && c.m_GameObject.activeInHierarchy)
                {
                    Wake(c);
                }
            }
        }

        /// <summary>Turns a tree built as a live object into an asset: it leaves the scene and the loop.</summary>
        internal static void MakeAsset(GameObject root)
        {
            foreach (Transform t in Subtree(root.m_Transform))
            {
                t.m_GameObject.m_IsAsset = true;
                s_GameObjects.Remove(t.m_GameObject);
                s_Components.RemoveAll(c => c.m_GameObject == t.m_GameObject);
                s_Unstarted.RemoveAll(c => c.m_GameObject == t.m_GameObject);
                s_Update.RemoveAll(c => c.m_GameObject == t.m_GameObject);
                s_LateUpdate.RemoveAll(c => c.m_GameObject == t.m_GameObject);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            GameObject go = c.m_GameObject;
            if (go.m_IsAsset)
            {
                return;
            }
            AddOrdered(c);
            if (go.activeInHierarchy)
            {
                Wake(c);
            }
        }

        static void Wake(Component c)
        {
            if (!c.m_Awoken)
            {
                if (s_DeferDepth > 0)
                {
                    s_Deferred.Add(c);
                    return;
                }
                c.m_Awoken = true;
                SendMessage(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !c.m_Destroyed && c.m_GameObject.activeInHierarchy)
            {
                SendMessage(c, "OnEnable");
            }
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed)
                {
                    yield return go;
                }
            }
        }

        /// <summary>
        /// Only components are searched, so a GameObject type finds nothing here, unlike Unity's
        /// FindObjectOfType and FindObjectsOfType, which also return loaded GameObjects.
        /// </summary>
        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (Component c in s_Components.ToArray())
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c) && c.m_GameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled))
                {
                    yield return c;
                }
            }
        }

        internal static List<Transform> RootsOf(Transform t)
        {
            int scene = t.m_GameObject.m_SceneHandle;
            var roots = new List<Transform>();
            foreach (GameObject go in s_GameObjects)
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_SceneHandle == scene)
                {
                    roots.Add(go.m_Transform);
                }
            }
            return roots;
        }

        internal static void ReorderRoots(List<Transform> ordered)
        {
            var slots = new List<int>();
            foreach (Transform t in ordered)
            {
                slots.Add(s_GameObjects.IndexOf(t.m_GameObject));
            }
            slots.Sort();
            for (int i = 0; i < ordered.Count; i++)
            {
                if (slots[i] >= 0)
                {
                    s_GameObjects[slots[i]] = ordered[i].m_GameObject;
                }
            }
        }

        internal static List<Transform> Subtree(Transform root)
        {
            var list = new List<Transform>();
            var stack = new Stack<Transform>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                list.Add(t);
                for (int i = t.m_Children.Count - 1; i >= 0; i--)
                {
                    stack.Push(t.m_Children[i]);
                }
            }
            return list;
        }

        // ---- activation ----

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (go.m_IsAsset)
            {
                return;
            }
            foreach (GameObject g in ChangedSubtree(go))
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_Destroyed || g.activeInHierarchy != nowActive)
                    {
                        continue;
                    }
                    if (nowActive)
                    {
                        Wake(c);
                    }
                    else
                    {
                        if (c is Behaviour b && b.enabled && c.m_Awoken)
                        {
                            SendMessage(c, "OnDisable");
                        }
                        if (c is MonoBehaviour mb)
                        {
                            Coroutines.Stop(mb, r => true);
                        }
                    }
                }
            }
        }

        /// <summary>The objects under <paramref name="go"/> whose activeInHierarchy follows go's, top-down.</summary>
        static List<GameObject> ChangedSubtree(GameObject go)
        {
            var list = new List<GameObject>();
            var stack = new Stack<Transform>();
            stack.Push(go.m_Transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                list.Add(t.m_GameObject);
                for (int i = t.m_Children.Count - 1; i >= 0; i--)
                {
                    if (t.m_Children[i].m_GameObject.activeSelf)
                    {
                        stack.Push(t.m_Children[i]);
                    }
                }
            }
            return list;
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            if (s_Messages.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Object) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameterCount)
                    {
                        found = m;
                        break;
                    }
                }
            }
            s_Messages[key] = found;
            return found;
        }

        internal static bool HasMessage(Object target, string name) => FindMethod(target.GetType(), name, 0) != null;

        internal static object SendMessage(Object target, string name, params object[] args)
        {
            MethodInfo method = FindMethod(target.GetType(), name, args.Length);
            if (method == null)
            {
                return null;
            }
            try
            {
                object result = method.Invoke(target, args.Length == 0 ? null : args);
                // Any message whose method returns IEnumerator is run as a coroutine here,
                // including Awake and Update, whereas Unity does this only for Start and certain
                // event messages.
                if (result is IEnumerator routine && target is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    Coroutines.Start(mb, routine, null);
                }
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return null;
        }

        internal static void SendMessageToAll(GameObject go, string name)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_Awoken && !c.m_Destroyed)
                {
                    SendMessage(c, name);
                }
            }
        }

        internal static void SendMessageToActive(string name, params object[] args)
        {
            foreach (Component c in s_Components.ToArray())
            {
                if (c is MonoBehaviour b && b.m_Awoken && !b.m_Destroyed && b.isActiveAndEnabled)
                {
                    SendMessage(b, name, args);
                }
            }
        }

        // ---- frame ----

        internal static void Step(float deltaTime)
        {
            // A frame here has no FixedUpdate or physics stage, which Unity runs before Update.
            SceneManagement.SceneManager.ProcessPending();
            Time.Advance(deltaTime);
            Input.BeginFrame();
            RunStarts();
            ForEachActive(s_Update, "Update");
            Coroutines.RunInvokes();
            Coroutines.ResumeFrame();
            AsyncOperation.PollAll();
            ForEachActive(s_LateUpdate, "LateUpdate");
            Canvas.ForceUpdateCanvases();
            if (Rendering.OnDemandRendering.willCurrentFrameRender)
            {
                Render();
            }
            Coroutines.ResumeEndOfFrame();
            // Pending Destroy calls are carried out only after the render stage and the
            // end-of-frame coroutines, whereas Unity finishes them after the Update loop and
            // before rendering.
            ProcessDestroys();
            Input.EndFrame();
            if (s_Compact)
            {
                s_Compact = false;
                s_GameObjects.RemoveAll(g => g.m_Destroyed);
                s_Components.RemoveAll(c => c.m_Destroyed);
                s_Unstarted.RemoveAll(c => c.m_Destroyed);
                s_Update.RemoveAll(c => c.m_Destroyed);
                s_LateUpdate.RemoveAll(c => c.m_Destroyed);
            }
        }

        static void RunStarts()
        {
            bool any = true;
            for (int pass = 0; any && pass < 16; pass++)
            {
                any = false;
                foreach (Behaviour b in s_Unstarted.ToArray())
                {
                    if (!b.m_Started && b.isActiveAndEnabled)
                    {
                        b.m_Started = true;
                        any = true;
                        SendMessage(b, "Start");
                    }
                }
                s_Unstarted.RemoveAll(b => b.m_Started || b.m_Destroyed);
            }
        }

        /// <summary>
        /// The render stage: each enabled camera, lowest depth first, draws nothing and hands the frame to its
        /// components' OnRenderImage, with its target texture as the destination (null for the screen).
        /// </summary>
        static void Render()
        {
            var cameras = new List<Camera>();
            foreach (Component c in s_Components)
            {
                if (c is Camera camera && !c.m_Destroyed && camera.isActiveAndEnabled)
                {
                    cameras.Add(camera);
                }
            }
            foreach (Camera camera in cameras.OrderBy(c => c.depth))
            {
                Rect pixels = camera.pixelRect;
                RenderTexture source = RenderTexture.GetTemporary(Mathf.Max(1, (int)pixels.width), Mathf.Max(1, (int)pixels.height));
                foreach (Component c in camera.m_GameObject.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.enabled && c.m_Awoken && !c.m_Destroyed && camera.isActiveAndEnabled)
                    {
                        SendMessage(c, "OnRenderImage", source, camera.targetTexture);
                    }
                }
                RenderTexture.ReleaseTemporary(source);
            }
        }

        static void ForEachActive(List<Behaviour> list, string message)
        {
            foreach (Behaviour b in list.ToArray())
            {
                if (b.m_Started && b.isActiveAndEnabled)
                {
                    SendMessage(b, message);
                }
            }
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj) => s_PendingDestroy.Add(obj);

        static void ProcessDestroys()
        {
            Object[] due = s_PendingDestroy.ToArray();
            s_PendingDestroy.Clear();
            foreach (Object obj in due)
            {
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            s_Compact = true;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                case ScriptableObject so:
                    SendMessage(so, "OnDisable");
                    SendMessage(so, "OnDestroy");
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            List<Transform> subtree = Subtree(go.m_Transform);
            bool live = !go.m_IsAsset;
            if (live && go.activeInHierarchy)
            {
                foreach (Transform t in subtree)
                {
                    if (!t.m_GameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    foreach (Component c in t.m_GameObject.m_Components.ToArray())
                    {
                        if (c is Behaviour b && b.enabled && c.m_Awoken && !c.m_Destroyed)
                        {
                            SendMessage(c, "OnDisable");
                        }
                    }
                }
            }
            foreach (Transform t in subtree)
            {
                foreach (Component c in t.m_GameObject.m_Components.ToArray())
                {
                    if (live && c.m_Awoken && !c.m_Destroyed)
                    {
                        SendMessage(c, "OnDestroy");
                    }
                    if (c is MonoBehaviour mb)
                    {
                        Coroutines.Forget(mb);
                    }
                }
            }
            go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
            go.m_Transform.m_Parent = null;
            foreach (Transform t in subtree)
            {
                foreach (Component c in t.m_GameObject.m_Components)
                {
                    c.m_Destroyed = true;
                }
                t.m_GameObject.m_Destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            bool live = !c.m_GameObject.m_IsAsset;
            if (live && c is Behaviour b && b.enabled && c.m_Awoken && c.m_GameObject.activeInHierarchy)
            {
                SendMessage(c, "OnDisable");
            }
            if (live && c.m_Awoken)
            {
                SendMessage(c, "OnDestroy");
            }
            if (c is MonoBehaviour mb)
            {
                Coroutines.Forget(mb);
            }
            c.m_GameObject.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        /// <summary>Destroys every root object of a scene (scene unload or a Single-mode load).</summary>
        internal static void DestroyScene(int handle)
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && go.m_SceneHandle == handle)
                {
                    DestroyNow(go);
                }
            }
        }
    }
}
