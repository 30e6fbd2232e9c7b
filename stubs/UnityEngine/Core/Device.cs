// Stand-in for UnityEngine's device facilities (SystemInfo, Handheld, SleepTimeout, TouchScreenKeyboard, QualitySettings,
// Random, Profiling.Profiler, Android permissions and Java calls): a plain desktop device, written for this project's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>
        /// A fixed model name, unlike Unity, which reports the device's own model.
        /// </summary>
        public static string deviceModel => "Desktop";

        public static string deviceName => Environment.MachineName;

        /// <summary>The system of the device the start runs as: Unity's form of it on a phone, the host's otherwise.</summary>
        public static string operatingSystem => Application.platform == RuntimePlatform.Android ? "Android OS 13 / API-33 (TQ3A/1)"
            : Application.platform == RuntimePlatform.IPhonePlayer ? "iOS 17.0" : Environment.OSVersion.ToString();

        public static string graphicsDeviceName => "Null Device";

        public static int graphicsShaderLevel => 50;

        public static bool supports32bitsIndexBuffer => true;

        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        /// <summary>
        /// Answers true for any format, unlike Unity, which asks the graphics device.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }

    public static class Handheld
    {
        public static void Vibrate()
        {
            Host.Vibrations++;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0,
        NumberPad = 4
    }

    public class TouchScreenKeyboard
    {
        static TouchScreenKeyboard s_Current;

        public bool active
        {
            get => s_Current == this;
            set => s_Current = value ? this : s_Current == this ? null : s_Current;
        }

        public static bool visible => s_Current != null;

        /// <summary>
        /// The arguments are ignored and no keyboard appears; the new keyboard only becomes the
        /// active one.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert)
        {
            s_Current = new TouchScreenKeyboard();
            return s_Current;
        }
    }

    public class QualitySettings : Object
    {
        /// <summary>
        /// Does nothing here; Unity switches the quality level.
        /// </summary>
        public static void SetQualityLevel(int index)
        {
        }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with zero, so every run and each Host.Reset give the same sequence, unlike Unity,
        /// which seeds differently at each start.
        /// </summary>
        static System.Random s_Random = new System.Random(0);

        internal static void Reset() => s_Random = new System.Random(0);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)s_Random.NextDouble() * (maxInclusive - minInclusive);

        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : s_Random.Next(minInclusive, maxExclusive);
    }

    /// <summary>A Java object reference; there is no Java here, so calls do nothing and answer defaults (objects answer inert objects).</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public void Call(string methodName, params object[] args)
        {
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args) => Default<ReturnType>(methodName);

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => Default<ReturnType>(methodName);

        public FieldType Get<FieldType>(string fieldName) => Default<FieldType>(fieldName);

        public FieldType GetStatic<FieldType>(string fieldName) => Default<FieldType>(fieldName);

        static T Default<T>(string member) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(member) : default;

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetMonoHeapSizeLong() => GC.GetTotalMemory(false);

        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalAllocatedBytes();

        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().HeapSizeBytes;

        public static long GetTotalUnusedReservedMemoryLong() => Math.Max(0, GC.GetGCMemoryInfo().HeapSizeBytes - GC.GetTotalMemory(false));
    }
}

namespace UnityEngine.Android
{
    public struct Permission
    {
        public const string Camera = "android.permission.CAMERA";

        internal static readonly HashSet<string> Granted = new HashSet<string>();

        /// <summary>Whether a permission request is granted (the user's answer to the system dialog).</summary>
        internal static bool GrantOnRequest = true;

        public static bool HasUserAuthorizedPermission(string permission) => Granted.Contains(permission);

        /// <summary>
        /// Decides at once from GrantOnRequest, with none of the system dialog that Unity shows on
        /// a phone.
        /// </summary>
        public static void RequestUserPermission(string permission)
        {
            if (GrantOnRequest)
            {
                Granted.Add(permission);
            }
        }
    }
}
