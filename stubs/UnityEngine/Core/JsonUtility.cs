// Stand-in for UnityEngine.JsonUtility: JSON by Unity's serialization rules (public and [SerializeField] fields, no properties), read and written with Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 10;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            Type type = obj.GetType();
            if (type.IsPrimitive || obj is string || obj is IEnumerable)
            {
                return "{}";
            }
            return WriteObject(obj, 0).ToString(prettyPrint ? Formatting.Indented : Formatting.None);
        }

        public static T FromJson<T>(string json)
        {
            Type type = typeof(T);
            if (string.IsNullOrEmpty(json))
            {
                return default;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{type.Name}.'");
            }
            if (type.IsArray || type.IsPrimitive || type == typeof(string) || typeof(IEnumerable).IsAssignableFrom(type))
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            object result = New(type);
            ReadObject(Parse(json), result, 0);
            return (T)result;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            if (objectToOverwrite == null)
            {
                throw new ArgumentNullException(nameof(objectToOverwrite));
            }
            ReadObject(Parse(json), objectToOverwrite, 0);
        }

        static JObject Parse(string json)
        {
            JToken token;
            try
            {
                token = JToken.Parse(json);
            }
            catch (JsonReaderException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            return token as JObject ?? throw new ArgumentException("JSON must represent an object type.");
        }

        static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_Fields)
            {
                if (!s_Fields.TryGetValue(type, out FieldInfo[] fields))
                {
                    var list = new List<FieldInfo>();
                    var chain = new Stack<Type>();
                    for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                    {
                        chain.Push(t);
                    }
                    foreach (Type t in chain)
                    {
                        foreach (FieldInfo f in t.GetFields(Fields))
                        {
                            if (Cloner.IsSerializedByUnity(f))
                            {
                                list.Add(f);
                            }
                        }
                    }
                    s_Fields[type] = fields = list.ToArray();
                }
                return fields;
            }
        }

        static object New(Type type) => type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(type, true)
            : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);

        static JObject WriteObject(object obj, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var result = new JObject();
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                result[f.Name] = WriteValue(f.GetValue(obj), f.FieldType, depth + 1);
            }
            return result;
        }

        static JToken WriteValue(object value, Type type, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                return new JObject { ["instanceID"] = value is Object o && o ? o.GetInstanceID() : 0 };
            }
            if (type == typeof(string))
            {
                return new JValue((string)value ?? "");
            }
            if (type.IsEnum)
            {
                return new JValue(Convert.ToInt64(value));
            }
            if (type.IsPrimitive)
            {
                return new JValue(value);
            }
            Type element = ElementType(type);
            if (element != null)
            {
                var array = new JArray();
                if (value != null)
                {
                    foreach (object item in (IEnumerable)value)
                    {
                        array.Add(WriteValue(item, element, depth));
                    }
                }
                return array;
            }
            if (depth > MaxDepth)
            {
                return new JObject();
            }
            return WriteObject(value ?? New(type), depth);
        }

        static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        static void ReadObject(JObject json, object target, int depth)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                JToken token = json[f.Name];
                if (token == null)
                {
                    foreach (FormerlySerializedAsAttribute former in f.GetCustomAttributes<FormerlySerializedAsAttribute>())
                    {
                        token = token ?? json[former.oldName];
                    }
                }
                if (token != null)
                {
                    f.SetValue(target, ReadValue(token, f.FieldType, f.GetValue(target), depth + 1));
                }
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static object ReadValue(JToken token, Type type, object existing, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                return existing;
            }
            if (type == typeof(string))
            {
                return token.Type == JTokenType.Null ? null : token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
            }
            if (type.IsEnum)
            {
                try
                {
                    return token.Type == JTokenType.String ? Enum.Parse(type, (string)token) : Enum.ToObject(type, (long)token);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    return existing;
                }
            }
            if (type.IsPrimitive)
            {
                try
                {
                    return token.ToObject(type);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidCastException || e is OverflowException || e is JsonException)
                {
                    return existing;
                }
            }
            Type element = ElementType(type);
            if (element != null)
            {
                var items = new List<object>();
                if (token is JArray array)
                {
                    foreach (JToken item in array)
                    {
                        items.Add(ReadValue(item, element, ElementDefault(element), depth));
                    }
                }
                if (type.IsArray)
                {
                    Array result = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        result.SetValue(items[i], i);
                    }
                    return result;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in items)
                {
                    list.Add(item);
                }
                return list;
            }
            object target = existing ?? New(type);
            if (token is JObject obj && depth <= MaxDepth)
            {
                ReadObject(obj, target, depth);
            }
            return target;
        }

        static object ElementDefault(Type element) => element.IsValueType ? Activator.CreateInstance(element) : null;
    }
}
