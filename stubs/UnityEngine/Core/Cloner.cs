// Stand-in for the engine's Instantiate: copies an object tree by the engine's serialization rules, remapping references inside the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Instantiate copies a GameObject, or a component's whole GameObject, with its subtree in
    /// three passes. First it makes a GameObject for each node and a new component of the same type
    /// for each live component other than Transform, pairing originals with copies in a
    /// reference-keyed map. Next it rebuilds parent and child links from that map. Last it copies
    /// serialized fields, swapping any reference to a mapped object for its copy, then places the
    /// root and, unless building assets, registers the tree. Other objects go through CloneAsset,
    /// which copies fields with an empty map. SerializedFields caches, per type, the
    /// engine-assembly fields not marked NonSerialized plus the script fields that
    /// IsSerializedByUnity accepts.
    /// </summary>
    internal static class Cloner
    {
        const int MaxDepth = 10;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, (Vector3 position, Quaternion rotation)? placement)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                return CloneAsset(original);
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Transform> subtree = PlayerLoop.Subtree(source.m_Transform);
            var pairs = new List<(Component from, Component to)>();
            foreach (Transform t in subtree)
            {
                GameObject from = t.m_GameObject;
                var to = new GameObject(from.name, true, t is RectTransform);
                to.layer = from.layer;
                to.SetActiveSelfRaw(from.activeSelf);
                map[from] = to;
                map[t] = to.m_Transform;
                pairs.Add((t, to.m_Transform));
                foreach (Component c in from.m_Components)
                {
                    if (c is Transform || c.m_Destroyed)
                    {
                        continue;
                    }
                    Component copy = PlayerLoop.CreateComponent(to, c.GetType());
                    to.m_Components.Add(copy);
                    map[c] = copy;
                    pairs.Add((c, copy));
                }
            }
            foreach (Transform t in subtree)
            {
                var to = (Transform)map[t];
                foreach (Transform child in t.m_Children)
                {
                    var childCopy = (Transform)map[child];
                    childCopy.m_Parent = to;
                    to.m_Children.Add(childCopy);
                }
            }
            foreach (var (from, to) in pairs)
            {
                (from as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                CopyFields(from, to, map, 0);
                (to as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                to.OnCloned(from);
            }

            GameObject root = (GameObject)map[source];
            root.name = source.name + "(Clone)";
            Transform rt = root.m_Transform;
            Transform st = source.m_Transform;
            bool asset = PlayerLoop.BuildingAssets || (parent != null && parent.m_GameObject.m_IsAsset);
            if (placement.HasValue || (worldPositionStays && parent != null))
            {
                Vector3 position = placement?.position ?? st.position;
                Quaternion rotation = placement?.rotation ?? st.rotation;
                Vector3 scale = st.lossyScale;
                Attach(rt, parent);
                rt.rotation = rotation;
                rt.position = position;
                if (!placement.HasValue && parent != null)
                {
                    Vector3 p = parent.lossyScale;
                    rt.m_LocalScale = new Vector3(Transform.Div(scale.x, p.x), Transform.Div(scale.y, p.y), Transform.Div(scale.z, p.z));
                }
            }
            else
            {
                Attach(rt, parent);
            }

            if (!asset)
            {
                foreach (Transform t in PlayerLoop.Subtree(rt))
                {
                    t.m_GameObject.m_IsAsset = false;
                    PlayerLoop.Register(t.m_GameObject);
                }
                if (root.activeInHierarchy)
                {
                    PlayerLoop.ActivationChanged(root, true);
                }
            }
            return map[original];
        }

        static void Attach(Transform t, Transform parent)
        {
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
        }

        /// <summary>Copies an object that is not part of a scene (a ScriptableObject, material, texture...).</summary>
        static Object CloneAsset(Object original)
        {
            Object copy = original.ShallowCopy();
            Object.RenewId(copy);
            copy.m_Destroyed = false;
            CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance), 0);
            copy.name = original.name + "(Clone)";
            copy.OnCloned(original);
            if (copy is ScriptableObject)
            {
                PlayerLoop.SendMessage(copy, "Awake");
                PlayerLoop.SendMessage(copy, "OnEnable");
            }
            return copy;
        }

        static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] cached))
                {
                    return cached;
                }
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(Fields))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral)
                        {
                            continue;
                        }
                        bool engine = f.DeclaringType.Assembly == s_Engine;
                        if (engine || IsSerializedByUnity(f))
                        {
                            list.Add(f);
                        }
                    }
                }
                return s_Fields[type] = list.ToArray();
            }
        }

        /// <summary>Unity's rule for script fields: public or [SerializeField], not readonly, of a type it can serialize.</summary>
        internal static bool IsSerializedByUnity(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
            {
                return false;
            }
            return IsSerializableType(f.FieldType, true);
        }

        internal static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
            }
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t == typeof(object))
            {
                return false;
            }
            if (t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)))
            {
                return false;
            }
            return t.Assembly == s_Engine || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth, f.DeclaringType.Assembly == s_Engine));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth, bool engineField)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                case string _:
                    return value;
                case Delegate d:
                    return engineField ? Remap(d, map) : null;
                case UnityEventBase e:
                    var copy = (UnityEventBase)Activator.CreateInstance(e.GetType(), true);
                    CopyFields(e, copy, map, depth + 1);
                    foreach (Delegate listener in e.m_Listeners)
                    {
                        copy.m_Listeners.Add(Remap(listener, map));
                    }
                    return copy;
                // Arrays of structs are cloned shallowly, and plain structs are returned as they
                // are further down, so Object references inside them still point into the original
                // tree and lists inside them stay shared. Unity's Instantiate remaps such
                // references to the copies.
                case Array array when array.GetType().GetElementType().IsValueType || array is string[]:
                    return array.Clone();
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(CopyValue(array.GetValue(i), map, depth + 1, engineField), i);
                    }
                    return newArray;
            }
            Type type = value.GetType();
            if (type.IsValueType)
            {
                return value;
            }
            if (depth >= MaxDepth)
            {
                return null;
            }
            if (value is IList list && type.IsGenericType)
            {
                var newList = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    newList.Add(CopyValue(item, map, depth + 1, engineField));
                }
                return newList;
            }
            if (value is IDictionary dictionary && engineField && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var newDictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in dictionary)
                {
                    newDictionary[entry.Key] = CopyValue(entry.Value, map, depth + 1, engineField);
                }
                return newDictionary;
            }
            if (IsSerializableType(type, false) && !(engineField && type.Assembly != s_Engine && !type.IsDefined(typeof(SerializableAttribute), false)))
            {
                object newObject = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, newObject, map, depth + 1);
                return newObject;
            }
            return value;
        }

        static Delegate Remap(Delegate d, Dictionary<Object, Object> map)
        {
            Delegate result = null;
            foreach (Delegate single in d.GetInvocationList())
            {
                Delegate next = single;
                if (single.Target is Object target && map.TryGetValue(target, out Object mapped))
                {
                    next = Delegate.CreateDelegate(single.GetType(), mapped, single.Method);
                }
                result = Delegate.Combine(result, next);
            }
            return result;
        }
    }
}
