// Stand-in for UnityEngine.GameObject: scene objects holding components, with activation and component lookup, written for this project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal Transform m_Transform;
        [NonSerialized] internal int m_SceneHandle;
        [NonSerialized] internal bool m_IsAsset;
        bool m_ActiveSelf = true;
        int m_Layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
            : this(name, PlayerLoop.BuildingAssets, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            PlayerLoop.Register(this);
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                {
                    AddComponent(type);
                }
            }
        }

        internal GameObject(string name, bool isAsset, bool rect)
        {
            this.name = name;
            m_IsAsset = isAsset;
            m_Transform = (Transform)PlayerLoop.CreateComponent(this, rect ? typeof(RectTransform) : typeof(Transform));
            m_Components.Add(m_Transform);
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public bool activeSelf => m_ActiveSelf;

        public bool active => activeInHierarchy;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return !m_Destroyed;
            }
        }

        /// <summary>
        /// Any value is stored, unlike Unity, which accepts only layers 0 to 31 and logs an error
        /// for others.
        /// </summary>
        public int layer
        {
            get => m_Layer;
            set => m_Layer = value;
        }

        internal void SetActiveSelfRaw(bool value) => m_ActiveSelf = value;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now)
            {
                PlayerLoop.ActivationChanged(this, now);
            }
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject go in PlayerLoop.LiveGameObjects())
            {
                if (name[0] == '/' && go.m_Transform.m_Parent != null)
                {
                    continue;
                }
                if (!go.activeInHierarchy || go.name != first)
                {
                    continue;
                }
                if (slash < 0)
                {
                    return go;
                }
                Transform found = go.m_Transform.Find(path.Substring(slash + 1));
                if (found != null && found.gameObject.activeInHierarchy)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds only a MeshFilter and a MeshRenderer with no mesh or material set; Unity also gives
        /// the primitive its mesh, a material and a collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            return go;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed)
            {
                return null;
            }
            if (componentType == typeof(RectTransform))
            {
                return ReplaceTransformWithRect();
            }
            if (componentType == typeof(Transform))
            {
                return m_Transform;
            }
            // Only the first type named by each attribute is added here, while Unity's
            // RequireComponent can name up to three.
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (require.m_Type0 != null && GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            if (PlayerLoop.NeedsRectTransform(componentType))
            {
                ReplaceTransformWithRect();
            }
            Component component = PlayerLoop.CreateComponent(this, componentType);
            m_Components.Add(component);
            PlayerLoop.ComponentAdded(component);
            return component;
        }

        RectTransform ReplaceTransformWithRect()
        {
            if (m_Transform is RectTransform rect)
            {
                return rect;
            }
            Transform old = m_Transform;
            rect = (RectTransform)PlayerLoop.CreateComponent(this, typeof(RectTransform));
            rect.TakeOver(old);
            m_Components[m_Components.IndexOf(old)] = rect;
            m_Transform = rect;
            old.m_Destroyed = true;
            return rect;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            CollectOwn(list);
            return list.ToArray();
        }

        internal void CollectOwn<T>(List<T> list)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && c is T t)
                {
                    list.Add(t);
                }
            }
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(m_Transform, list, includeInactive);
            return list.ToArray();
        }

        static void CollectInChildren<T>(Transform t, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !t.m_GameObject.activeInHierarchy)
            {
                return;
            }
            t.m_GameObject.CollectOwn(list);
            foreach (Transform child in t.m_Children.ToArray())
            {
                CollectInChildren(child, list, includeInactive);
            }
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            T[] all = GetComponentsInParent<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (includeInactive || t.m_GameObject.activeInHierarchy)
                {
                    t.m_GameObject.CollectOwn(list);
                }
            }
            return list.ToArray();
        }
    }
}
