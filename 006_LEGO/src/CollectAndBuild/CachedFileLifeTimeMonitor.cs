/*
 * At Start, deletes the cached downloaded file once its recorded save date is more than
 * CachedFileLifeTimeDays whole days old.
 */
using System;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class CachedFileLifeTimeMonitor : MonoBehaviour
    {
        public int CachedFileLifeTimeDays = 16;
        public CachedFileDownloader cachedFileDownloader = null;

        public void Start()
        {
            DateTime cachedDate = cachedFileDownloader.GetCachedFileSaveDate();
            if (DateTime.Now > cachedDate)
            {
                // Days are truncated: with the default 16, a file 16.9 days old is kept and one 17
                // days old is cleared. A missing or unparsable date reads as now, so nothing is
                // cleared.
                if ((int)(DateTime.Now - cachedDate).TotalDays > CachedFileLifeTimeDays)
                {
                    cachedFileDownloader.ClearCachedFile();
                }
            }
        }
    }
}
