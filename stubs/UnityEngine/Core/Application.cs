// Stand-in for UnityEngine.Application: paths, platform and app-level requests, set by the host, written for this project's callers.
namespace UnityEngine
{
    /// <summary>
    /// OpenURL only records links and Quit only sets a Host flag; Unity opens links or quits the
    /// player.
    /// </summary>
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application
    {
        public delegate void LowMemoryCallback();

        public static event LowMemoryCallback lowMemory;

        public static string persistentDataPath => Host.PersistentDataPath;

        public static string streamingAssetsPath => Host.StreamingAssetsPath;

        public static string dataPath => Host.DataPath;

        public static RuntimePlatform platform => Host.Platform;

        public static bool isMobilePlatform => Host.Platform == RuntimePlatform.Android || Host.Platform == RuntimePlatform.IPhonePlayer;

        public static string version => Host.Version;

        public static int targetFrameRate { get; set; } = -1;

        public static bool isFocused { get; internal set; } = true;

        public static void OpenURL(string url) => Host.OpenedUrls.Add(url);

        public static void Quit() => Host.QuitRequested = true;
    }
}
