/*
 * Abstract Unity base component for an app: Awake reads preferences and the version from a
 * resource named after AppName, and subclasses start SetupAppCacheRoutine to switch Unity's write
 * cache to an app-specific folder. AppName must be valid before Awake runs, since both the
 * preferences path and the cache folder use it. Static members expose app-wide values and a
 * blocking connectivity check.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using UnityEngine;
using LEGO.ModelSDK.Providers;

namespace LEGO.ModelSDK
{
    public abstract class LEGOApplication : MonoBehaviour
    {
        protected abstract string AppName { get;}

        public static bool StandaloneMode { get; set; }

        public static string AuthToken { get; set; }

        public Cache AppCache { get; protected set; }

        public Version AppVersion { get; set; }

        public Preferences AppSettings {get;private set;}

		protected AssetProvider provider;
        public virtual AssetProvider Provider { get { return provider; } }

        protected bool storedAudioState = false;

        protected virtual void Awake()
        {
            // Expects a TextAsset at Resources path "<AppName>/Prefs" holding the "Version"
            // preference read next.
            AppSettings = new Preferences(Resources.Load<TextAsset>(AppName + "/Prefs").text);
            AppVersion = new Version(AppSettings.GetPrefAsString("Version"));
        }

        public static string PlatformTag
        {
            get { return "android"; }
        }

        public static int MemorySize
        {
            // Clamps system memory to 512–2048 MB, then rounds to the nearest power of two: 6000
            // gives 2048, 1500 gives 1024 and 300 gives 512.
            get { return Mathf.ClosestPowerOfTwo(Mathf.Clamp(SystemInfo.systemMemorySize, 512, 2048)); }
        }

        protected Coroutine SetupAppCacheRoutine()
        {
            return StartCoroutine(SetupCache());
        }

        IEnumerator SetupCache()
        {
            while (!Caching.ready)
            {
                yield return null;
            }

            // Places the app cache in a sibling of the default cache folder, named after AppName.
            string androidCachePath = Caching.defaultCache.path + Path.AltDirectorySeparatorChar + ".." + Path.AltDirectorySeparatorChar + AppName;

            Cache gamePersistentCache = Caching.GetCacheByPath(androidCachePath);
            if (gamePersistentCache.valid)
            {
                AppCache = gamePersistentCache;
            }
            else
            {
                var d = new DirectorySecurity();
                var allRights = FileSystemRights.FullControl;
                var allow = AccessControlType.Allow;
                IdentityReference everyone = new SecurityIdentifier(WellKnownSidType.CreatorOwnerSid, null);
                var rule = new FileSystemAccessRule(everyone, allRights, allow);
                d.AddAccessRule(rule);
                // Any existing folder at that path is deleted with its contents before being
                // recreated.
                if (Directory.Exists(androidCachePath))
                {
                    Directory.Delete(androidCachePath, true);
                }
                d.CreateDirectory(androidCachePath);

                AppCache = Caching.AddCache(androidCachePath);
            }

            // Waits for the new or reused cache to be ready before making it the write target.
            while (!AppCache.ready)
            {
                yield return null;
            };
            Caching.currentCacheForWriting = AppCache;
        }
        
        public static bool HasInternetConnection()
        {
            var timeout = 5000;
            var time = DateTime.Now;
            var r = false;

            var www = new WWW("http://connectivity-check.example");

            // Polls without yielding, which blocks the calling thread for up to 5000 ms; the
            // method returns true only if the request finished within that time and reported no
            // error.
            while (!www.isDone)
            {
                if ((DateTime.Now - time).TotalMilliseconds >= timeout)
                {
                    break;
                }
            }

            if ((DateTime.Now - time).TotalMilliseconds < timeout && www.error == null)
            {
                r = true;
            }

            return r;
        }
    }
}
