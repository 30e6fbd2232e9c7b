/*
 * Keeps downloaded assets on disk under the persistent data path, each in a file with a random
 * GUID name. A dictionary maps each url to its file name, dates and size, and is stored as JSON in
 * PlayerPrefs. Queued downloads are written one at a time on a background thread. When a write
 * ends, a 0.1 second timer starts; once Update has counted it down, the metadata is saved and the
 * next queued write begins. A shared lock guards the dictionary between the main and writer
 * threads, and lookups treat missing files or past expiration dates as misses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

namespace LEGO.CollectAndBuild.RDS.AssetCache
{
  public class AssetCacher : MonoBehaviour
  {
    /// <summary>
    /// PlayerPrefs key that holds the JSON form of detailsHolder; Reset deletes it.
    /// </summary>
    private static string pathKey = "paths";
    /// <summary>
    /// In-memory text with one "url size" line per url first recorded in this run;
    /// WriteCacheDetailsFile dumps it.
    /// </summary>
    private static string cacheStats = "";

    // allow 0.1 seconds per write to complete (should be more than enough?)
    private static readonly float ASSETS_WRITE_DELAY_SEC = 0.1f;

    /// <summary>
    /// While false, queued downloads stay in the queue; EnableWriteToStorage(true) resumes them.
    /// </summary>
    private static bool canSaveToStorage = true;
    /// <summary>
    /// Set while a write runs so only one writer starts at a time; it is cleared after each write,
    /// even a failed one.
    /// </summary>
    private static bool savingToStorageInProgress = false;

    /// <summary>
    /// Guards detailsHolder, which the writer thread changes while main-thread lookups read it. C#
    /// locks are re-entrant, so the nested locking in RemoveFromCache and SaveCacheDetailsToPrefs
    /// does not deadlock.
    /// </summary>
    private static readonly object recordsLock = new object();

    public static AssetCacher Instance;

    private CacheDetailsHolder detailsHolder;

    private string firstRunKey = "firstRun";
    private static string cacheSaveLocation;

    private Queue<AssetFileSaveData> saveToStorageQueue = new Queue<AssetFileSaveData>();
    /// <summary>
    /// Set after each write; when Update takes it below zero, the metadata is saved and the next
    /// queued item is started.
    /// </summary>
    private float checkNextAssetToWriteTimer;

    private static Action saveThreadEnded;

    private bool initialized = false;

    private Regex imageUrlRegex = new Regex("(http(s?):)([/|.|\\w|\\s|-])*\\.(?:jpg|jpeg|gif|png)",
      RegexOptions.IgnoreCase);

    /// <summary>
    /// The static methods and the writer thread all go through Instance and cacheSaveLocation, so
    /// Awake must run before any cache call.
    /// </summary>
    private void Awake()
    {
      Instance = this;

      cacheSaveLocation = Application.persistentDataPath + "/cache";

      CheckForCacheDirectory();
      LoadCacheDetailsFromPrefs();

      saveThreadEnded += SaveCacheDetailsToPrefs;

      initialized = true;
    }

    public bool IsReady()
    {
      return initialized;
    }

    public void Update()
    {
      if (checkNextAssetToWriteTimer > 0)
      {
        checkNextAssetToWriteTimer -= Time.deltaTime;
        if (checkNextAssetToWriteTimer < 0)
        {
          // Check if more assets need to be written
          CheckForAssetsToWriteToStorage(true);
        }
      }
    }

    /// <summary>
    /// Directory.Delete without the recursive flag needs an empty folder, which is why the files
    /// are deleted first.
    /// </summary>
    public void Reset()
    {
      if (Directory.Exists(cacheSaveLocation))
      {
        string[] files = Directory.GetFiles(cacheSaveLocation);
        foreach (var file in files)
        {
          File.Delete(file);
        }

        Directory.Delete(cacheSaveLocation);
      }

      // Reset the metadata
      PlayerPrefs.DeleteKey(pathKey);
      PlayerPrefs.DeleteKey(firstRunKey);

      CheckForCacheDirectory();
    }

    private void CheckForCacheDirectory()
    {
      if (!Directory.Exists(cacheSaveLocation))
      {
        Directory.CreateDirectory(cacheSaveLocation);
      }
    }

    /// <summary>
    /// Copies the dictionary to JSON under the lock so the writer thread cannot change it mid-copy.
    /// </summary>
    private static void SaveCacheDetailsToPrefs()
    {
      string json;
      lock (recordsLock)
      {
        json = JsonUtility.ToJson(Instance.detailsHolder, true);
      }
      PlayerPrefs.SetString(pathKey, json);
      PlayerPrefs.Save();
    }

    /// <summary>
    /// Writes at once on the calling thread, ignoring the queue and canSaveToStorage. Both dates
    /// become one year from now as a long date string, and the timer restart inside the write leads
    /// to a metadata save on a later Update.
    /// </summary>
    public void AddToCache(string url, byte[] data)
    {
      url = GetCleanImageUrl(url);
      AssetFileSaveData fileData = new AssetFileSaveData
      {
        url = url,
        size = data.Length,
        data = data
      };

      // we don't have a way of doing this, so let's just add 1 year to current date
      var oneYearExpiration = DateTime.Now.AddYears(1);
      fileData.expirationDate = oneYearExpiration.ToLongDateString();
      fileData.lastModifiedDate = fileData.expirationDate;
      WriteCacheFileThread(fileData);
    }

    /// <summary>
    /// Dates and size come from the response headers; a missing or non-numeric Content-Length
    /// leaves size at 0.
    /// </summary>
    public void AddToCache(string url, UnityWebRequest uwr)
    {
      // sanitize the url - remove the params appended to image urls to try trick the cache
      url = GetCleanImageUrl(url);
      AssetFileSaveData fileData = new AssetFileSaveData();
      fileData.url = url;
      fileData.expirationDate = uwr.GetResponseHeader("Expires");
      fileData.lastModifiedDate = uwr.GetResponseHeader("Last-Modified");
      int.TryParse(uwr.GetResponseHeader("Content-Length"), out fileData.size);
      fileData.data = uwr.downloadHandler.data;

      // if we don't have an expirationDate, calculate by getting the last modified date
      if (string.IsNullOrEmpty(fileData.expirationDate))
      {
        DateTime lastModified;
        // If Last-Modified is also missing or unreadable, TryParse leaves DateTime.MinValue, so
        // the expiration becomes three months after that value.
        DateTime.TryParse(fileData.lastModifiedDate, out lastModified);
        // set to 3 months from last modified
        lastModified = lastModified.AddMonths(3);
        fileData.expirationDate = lastModified.ToLongDateString();
      }

      // The write starts now only if storage is enabled, no write is running and the timer has run
      // out; otherwise a later Update or EnableWriteToStorage call starts it.
      saveToStorageQueue.Enqueue(fileData);
      CheckForAssetsToWriteToStorage();
    }

    public static void EnableWriteToStorage(bool enabled)
    {
      canSaveToStorage = enabled;
      Instance.CheckForAssetsToWriteToStorage();
    }

    /// <summary>
    /// Only Update passes true, so metadata is saved once per finished write, on the main thread,
    /// before the next write is started.
    /// </summary>
    private void CheckForAssetsToWriteToStorage(bool saveEntriesToStorage = false)
    {
      if (!canSaveToStorage)
      {
        return;
      }

      if (!savingToStorageInProgress)
      {
        if (checkNextAssetToWriteTimer <= 0)
        {
          if (saveEntriesToStorage)
          {
            SaveCacheDetailsToPrefs();
          }

          if (saveToStorageQueue.Count > 0)
          {
            // save next thread
            StartWriteToStorageThread(saveToStorageQueue.Dequeue());
          }
        }
      }
    }

    private void StartWriteToStorageThread(AssetFileSaveData fileData)
    {
      ParameterizedThreadStart threadStart = new ParameterizedThreadStart(WriteCacheFileThread);
      Thread backgroundThread = new Thread(threadStart);
      // The flag is set before Start so a check made before the thread runs cannot launch a second
      // writer.
      savingToStorageInProgress = true;
      backgroundThread.Start(fileData);
    }

    /// <summary>
    /// Runs on a background thread for queued items, or directly from AddToCache(url, byte[]). A
    /// url that is already recorded gets the new file name and details; a new url is added and
    /// logged to cacheStats.
    /// </summary>
    private static void WriteCacheFileThread(object data)
    {
      AssetFileSaveData fileData = data as AssetFileSaveData;
      string url = fileData.url;

      savingToStorageInProgress = true;
      string filename = Guid.NewGuid().ToString();
      string filePath = cacheSaveLocation + "/" + filename;
      // If WriteAllBytes throws, the dictionary is not touched, but the busy flag and timer below
      // are still reset so the queue keeps moving.
      try
      {
        File.WriteAllBytes(filePath, fileData.data);

        lock (recordsLock)
        {
          var cacheEntries = Instance.detailsHolder.urlToDetails;

          if (cacheEntries.ContainsKey(url))
          {
            cacheEntries[url].filename = filename;
            cacheEntries[url].expirationDate = fileData.expirationDate;
            cacheEntries[url].lastModifiedDate = fileData.lastModifiedDate;
            cacheEntries[url].size = fileData.size;
          }
          else
          {
            // add to stats file;
            string stats = string.Format("{0} {1}\n", url, fileData.size);
            cacheStats += stats;

            CacheFileDetail fileDetail = new CacheFileDetail(filename, fileData.lastModifiedDate,
              fileData.expirationDate, fileData.size);
            cacheEntries.Add(url, fileDetail);
          }
        }
      }
      catch (Exception)
      {
      }

      savingToStorageInProgress = false;
      Instance.checkNextAssetToWriteTimer = ASSETS_WRITE_DELAY_SEC;
    }

    public static void WriteCacheDetailsFile()
    {
      Debug.Log("Writing cache details file");
      File.WriteAllText(cacheSaveLocation + "/CacheDetails.txt", cacheStats);
    }

    private void DeleteFileAtPath(string path)
    {
      if (File.Exists(path))
      {
        File.Delete(path);
      }
    }

    /// <summary>
    /// A hit needs a record, its file on disk and a date not yet passed. An expired entry is
    /// removed with its file, while a record whose file is missing just returns false.
    /// </summary>
    public bool IsInCache(string url)
    {
      if (string.IsNullOrEmpty(url))
      {
        return false;
      }

      url = GetCleanImageUrl(url);

      lock (recordsLock)
      {
        if (detailsHolder.urlToDetails.ContainsKey(url))
        {
          string filename = detailsHolder.urlToDetails[url].filename;
          if (File.Exists(cacheSaveLocation + "/" + filename))
          {
            // check expiration
            if (!HasExpired(url))
            {
              return true;
            }
            else
            {
              RemoveFromCache(url);
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Indexes the dictionary directly, so a url with no record throws KeyNotFoundException; check
    /// IsInCache first.
    /// </summary>
    public string GetLoadPath(string url)
    {
      url = GetCleanImageUrl(url);

      string filename;
      lock (recordsLock)
      {
        filename = detailsHolder.urlToDetails[url].filename;
      }
      string path = cacheSaveLocation + "/" + filename;

      return path;
    }

    /// <summary>
    /// Looks the url up as given, without GetCleanImageUrl, so callers must pass the cleaned form.
    /// An expired entry returns null but stays recorded, while a missing file removes the record.
    /// </summary>
    public byte[] GetFromCache(string url)
    {
      lock (recordsLock)
      {
        if (detailsHolder.urlToDetails.ContainsKey(url))
        {
          string filename = detailsHolder.urlToDetails[url].filename;
          string path = cacheSaveLocation + "/" + filename;
          if (File.Exists(path))
          {
            // check expiration date
            if (!HasExpired(url))
            {
              return File.ReadAllBytes(path);
            }
            else
            {
              return null;
            }
          }
          else
          {
            // delete from cache and return null
            RemoveFromCache(url);
            return null;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Callers hold recordsLock. A null url counts as not expired; an unknown url or null date
    /// counts as expired, and an unparsable date becomes DateTime.MinValue, which now always
    /// exceeds.
    /// </summary>
    private bool HasExpired(string url)
    {
      if (url == null)
      {
        return false;
      }

      if (detailsHolder.urlToDetails.ContainsKey(url))
      {
        string expirationString = detailsHolder.urlToDetails[url].expirationDate;
        if (expirationString == null)
        {
          return true;
        }

        DateTime expirationDate;
        DateTime.TryParse(expirationString, out expirationDate);

        var now = DateTime.Now;

        // expirationDate is a date in UTC time from the server
        // so we need to parse it and convert it to local

        if (now < expirationDate.ToLocalTime())
        {
          return false;
        }

        return true;
      }

      return true;
    }

    public void RemoveCacheEntry(string url)
    {
      RemoveFromCache(GetCleanImageUrl(url));
    }

    /// <summary>
    /// Removes the file and the record, then saves the metadata to PlayerPrefs at once.
    /// </summary>
    private void RemoveFromCache(string url)
    {
      lock (recordsLock)
      {
        if (detailsHolder.urlToDetails.ContainsKey(url))
        {
          string path = cacheSaveLocation + "/" + detailsHolder.urlToDetails[url].filename;
          DeleteFileAtPath(path);
          detailsHolder.urlToDetails.Remove(url);
          SaveCacheDetailsToPrefs();
        }
      }
    }

    /// <summary>
    /// Starts from an empty holder so a missing key gives an empty cache; FromJsonOverwrite fills
    /// the lists, and OnAfterDeserialize rebuilds the dictionary.
    /// </summary>
    private void LoadCacheDetailsFromPrefs()
    {
      detailsHolder = new CacheDetailsHolder();
      if (PlayerPrefs.HasKey(pathKey))
      {
        JsonUtility.FromJsonOverwrite(PlayerPrefs.GetString(pathKey), detailsHolder);
      }
    }

    public static string GetCleanImageUrl(string url)
    {
      string[] imageExtensions = new string[] { ".jpg", ".jpeg", ".png", ".gif", ".JPG", ".JPEG", ".PNG" };
      int imageExtensionIndex = 0;
      int extensionIndex = -1;

      if (string.IsNullOrEmpty(url))
      {
        return string.Empty;
      }

      do
      {
        extensionIndex = url.LastIndexOf(imageExtensions[imageExtensionIndex++]);
      }
      while (extensionIndex < 0 && imageExtensionIndex < imageExtensions.Length);

      if (extensionIndex < 0)
      {
        return url;
      }

      // The loop advanced imageExtensionIndex past the match, so index - 1 is the extension that
      // was found.
      extensionIndex += imageExtensions[imageExtensionIndex - 1].Length;

      return url.Substring(0, extensionIndex);
    }
  }

  /// <summary>
  /// JsonUtility cannot serialize a Dictionary, so entries are mirrored into the parallel _keys and
  /// _values lists around serialization.
  /// </summary>
  [Serializable]
  public class CacheDetailsHolder : ISerializationCallbackReceiver
  {
    public Dictionary<string, CacheFileDetail> urlToDetails = new Dictionary<string, CacheFileDetail>();

    public List<string> _keys = new List<string>();
    public List<CacheFileDetail> _values = new List<CacheFileDetail>();

    public void OnBeforeSerialize()
    {
      _keys.Clear();
      _values.Clear();

      foreach (KeyValuePair<string, CacheFileDetail> element in urlToDetails)
      {
        _keys.Add(element.Key);
        _values.Add(element.Value);
      }
    }

    public void OnAfterDeserialize()
    {
      urlToDetails = new Dictionary<string, CacheFileDetail>();
      // Pairs entries up to the length of the shorter list, and a repeated key keeps its first
      // value.
      for (int i = 0; i != Math.Min(_keys.Count, _values.Count); i++)
      {
        if (!urlToDetails.ContainsKey(_keys[i]))
        {
          urlToDetails.Add(_keys[i], _values[i]);
        }
      }
    }
  }
}
