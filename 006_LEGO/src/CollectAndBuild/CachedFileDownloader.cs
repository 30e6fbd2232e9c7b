using System;
using System.IO;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    /// <summary>
    /// Keeps a single downloaded document, so a new URL overwrites the previous file.
    /// </summary>
    public class CachedFileDownloader : FileDownloader
    {
        protected string cachedDocumentUrlKeyStore = "BI_CACHED_DOCUMENT_URL";
        protected string cachedDocumentSaveDateKeyStore = "BI_CACHED_DOCUMENT_SAVEDATE";
        [HideInInspector]
        public string LocalDocumentPath = "/cache/lastPDF.pdf";

        public string CachedDocumentFullPath
        {
            get {
                return Application.persistentDataPath + LocalDocumentPath;
            }
        }

        // Returns the URL cut right after the last occurance of the first of .jpg, .jpeg, .png, .gif, .pdf, .JPG, .JPEG, .PNG, .GIF, .PDF found in it
        private string GetCleanUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

            var urlExtensionsToClean = new[] { ".jpg", ".jpeg", ".png", ".gif", ".pdf", ".JPG", ".JPEG", ".PNG", ".GIF", ".PDF" };
            
            // Loop through the extensions until one is found
            int i = 0;
            int indexOfFirstExtension = 0;
            // Extensions are tried in list order, not by position in the URL, and the case
            // variants are listed because LastIndexOf is case-sensitive.
            do
            {
                indexOfFirstExtension = url.LastIndexOf(urlExtensionsToClean[i++]);
            }
            while (indexOfFirstExtension < 0 && i < urlExtensionsToClean.Length);
            
            // If none of the extensions were found, return original url
            if (indexOfFirstExtension < 0)
            {
                return url;
            }
            else
            {
                // Found an extension - get full length of the extension, at i-1 because i was increased at the end of the loop
                indexOfFirstExtension += urlExtensionsToClean[i - 1].Length;
                // Return url until end of extension
                return url.Substring(0, indexOfFirstExtension);
            }
        }

        public void DownloadAndCacheFile(string url, Action<bool, string, string> onCompleted)
        {
            string cleanUrl = GetCleanUrl(url);

            // The cache is used only when the stored URL matches and the file is still on disk.
            if (FileAlreadyInCache(cleanUrl))
            {
                if (onCompleted != null)
                {
                    onCompleted(true, CachedDocumentFullPath, url);
                }
                return;
            }

            // Clears the stored URL before downloading, so an interrupted download is never
            // treated as cached.
            PlayerPrefs.SetString(cachedDocumentUrlKeyStore, ""); // set empty for starting the process for loading the pdf (download+save)

            // The callback gets the original URL, not the cleaned one, while the stored key uses
            // the cleaned one.
            DownloadFile(url, CachedDocumentFullPath, (success) =>
            {
                if (success)
                {
                    PlayerPrefs.SetString(cachedDocumentUrlKeyStore, cleanUrl);
                    // Saved with a fixed culture so GetCachedFileSaveDate can parse it on any
                    // device locale.
                    PlayerPrefs.SetString(cachedDocumentSaveDateKeyStore, DateTime.Now.ToString(RDS.RemoteDataService.DateTimeSerializationCulture));
                    if (onCompleted != null)
                    {
                        onCompleted(true, CachedDocumentFullPath, url);
                    }
                }
                else
                {
                    if (onCompleted != null)
                    {
                        onCompleted(false, "", url);
                    }
                }
            });
        }

        public void ClearCachedFile()
        {
            PlayerPrefs.SetString(cachedDocumentUrlKeyStore, "");
            PlayerPrefs.SetString(cachedDocumentSaveDateKeyStore, "");
            if (File.Exists(CachedDocumentFullPath))
            {
                File.Delete(CachedDocumentFullPath);
            }
        }

        /// <summary>
        /// Returns now when nothing is stored or the value fails to parse, so the age counts as
        /// zero.
        /// </summary>
        public DateTime GetCachedFileSaveDate()
        {
            string cachedDate = PlayerPrefs.GetString(cachedDocumentSaveDateKeyStore, "");
            if (string.IsNullOrEmpty(cachedDate))
            {
                return DateTime.Now;
            }
            DateTime ret;
            if (!DateTime.TryParse(cachedDate, RDS.RemoteDataService.DateTimeSerializationCulture, System.Globalization.DateTimeStyles.None, out ret))
            {
                ret = DateTime.Now;
            }
            return ret;
        }

        private bool FileAlreadyInCache(string url)
        {
            if (PlayerPrefs.GetString(cachedDocumentUrlKeyStore, "") == url && File.Exists(CachedDocumentFullPath))
            {
                return true;
            }
            return false;
        }
    }
}
