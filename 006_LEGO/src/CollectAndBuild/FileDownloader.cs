/*
 * Downloads a URL straight to a file in a coroutine, using a UnityWebRequest whose
 * StreamDownloadHandler writes to the target path, and reports success through a callback. The
 * unityWebRequest field holds one request at a time. A new download waits for any earlier one to
 * finish, disposes it, and only then starts. DownloadProgress and StopRequestInProgress both read
 * that shared field. CachedFileDownloader builds its file cache on DownloadFile.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace LEGO.CollectAndBuild
{
    public class FileDownloader : MonoBehaviour
    {
        UnityWebRequest unityWebRequest;
        public float DownloadProgress
        {
            get
            {
                // With no request in the field, progress reads as 1, so an idle or finished
                // downloader reports complete.
                return unityWebRequest?.downloadProgress ?? 1f;
            }
        }

        public void StopRequestInProgress()
        {
            if (unityWebRequest != null)
            {
                unityWebRequest.Abort();

                if (unityWebRequest.downloadHandler is StreamDownloadHandler fileDownloadHandler) fileDownloadHandler.Cancel();
            }
        }

        public void DownloadFile(string url, string pathToSave, Action<bool> onComplete)
        {
            StartCoroutine(DownloadFileCo(url, pathToSave, onComplete));
        }

        IEnumerator DownloadFileCo(string url, string pathToSave, Action<bool> onComplete)
        {
            // An earlier request that is still running is waited on frame by frame and then
            // disposed, so the field never holds two requests at once.
            if (unityWebRequest != null)
            {
                while (!unityWebRequest.isDone)
                {
                    yield return null;
                }
                unityWebRequest.Dispose();
                unityWebRequest = null;
            }

            // Any old file at the target path is removed first, so a failed download cannot leave
            // the previous contents in place.
            if (File.Exists(pathToSave))
            {
                File.Delete(pathToSave);
            }
            unityWebRequest = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET);
            // The handler gets a 64 KB buffer and the path it writes to.
            unityWebRequest.downloadHandler = new StreamDownloadHandler(new byte[65536], pathToSave); 
            yield return unityWebRequest.SendWebRequest();
            // Snapshot of the request just sent, compared with the field again after the callbacks
            // have run.
            UnityWebRequest completedRequest = unityWebRequest;

            // Network and HTTP errors log the error text and report false; every other outcome
            // counts as success.
            if (unityWebRequest.isNetworkError || unityWebRequest.isHttpError)
            {
                Debug.LogError(unityWebRequest.error);
                if (onComplete != null)
                {
                    onComplete(false);
                }
            }
            else
            {               
                Debug.Log("File successfully downloaded and saved to: " + pathToSave);
                if (onComplete != null)
                {
                    onComplete(true);
                }
            }

            // The callback may have started a new download that replaced the request field, which
            // is then left alone here.
            if (unityWebRequest != null && unityWebRequest == completedRequest)
            {
                unityWebRequest.Dispose();
                unityWebRequest = null;
            }
        }
    }
}
