// Stand-in for UnityEngine.Object: the engine's base object (identity, destroyed-means-null, Instantiate, Destroy), written for this project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextInstanceId;

        [NonSerialized] internal int m_InstanceId;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] string m_Name;

        public Object()
        {
            m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextInstanceId);
            m_Name = string.Empty;
        }

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        /// <summary>
        /// The base getter still returns the stored name after the object is destroyed, whereas
        /// Unity throws when the name of a destroyed object is read.
        /// </summary>
        internal virtual string GetName() => m_Name;

        internal virtual void SetName(string value) => m_Name = value ?? string.Empty;

        public int GetInstanceID() => m_InstanceId;

        internal static void RenewId(Object obj) => obj.m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextInstanceId);

        /// <summary>Called on a copy made by Instantiate after its fields are copied, before Awake.</summary>
        internal virtual void OnCloned(Object original)
        {
        }

        internal Object ShallowCopy() => (Object)MemberwiseClone();

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);

        public override int GetHashCode() => m_InstanceId;

        public override string ToString() => IsAlive(this) ? $"{name} ({GetType().FullName})" : "null";

        internal static bool IsAlive(Object obj) => !ReferenceEquals(obj, null) && !obj.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x), yAlive = IsAlive(y);
            if (!xAlive || !yAlive)
            {
                return !xAlive && !yAlive;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public static void Destroy(Object obj)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            PlayerLoop.ScheduleDestroy(obj);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// allowDestroyingAssets is ignored, so this never refuses an asset, unlike Unity, which
        /// logs an error and keeps an asset unless this is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            PlayerLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsAlive(go))
            {
                return;
            }
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_SceneHandle = SceneManagement.SceneManager.DontDestroyOnLoadHandle;
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object obj in PlayerLoop.FindObjects(type))
            {
                return obj;
            }
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Object obj in PlayerLoop.FindObjects(typeof(T)))
            {
                list.Add((T)obj);
            }
            return list.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Cloner.Instantiate(original, parent, worldPositionStays, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Instantiate(original, null, true, (position, rotation));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Cloner.Instantiate(original, parent, true, (position, rotation));
    }
}
