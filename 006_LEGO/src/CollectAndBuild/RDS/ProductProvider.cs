/*
 * Fetches sprites by URL and product info models by number or scanned code, merging duplicate
 * requests that arrive while one with the same key is still pending. Each kind keeps a dictionary
 * from key to the callbacks waiting on it. The first caller creates the list and starts the work,
 * and later callers only append to it. When the work finishes, the entry is removed and every
 * waiting callback is invoked. Images come through the AssetDownloader found on this game object
 * in Awake, and product lookups go through the registration service read from
 * IntegrationHubManager just before each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LEGO.CollectAndBuild.RDS.ProductRegistration;
using LEGO.Core.ProductRegistration;
using LEGO.Core.ProductRegistration.Models;
using LEGO.ModelSDK;
using RSG;
using UnityEngine;

namespace LEGO.CollectAndBuild.RDS
{
    public class ProductProvider : MonoBehaviour
    {
        public delegate void GetImageCallback(string ID, Sprite sprite);

        /// <summary>
        /// GetComponent finds this only if an AssetDownloader is already attached to the game
        /// object when Awake runs.
        /// </summary>
        private AssetDownloader assetDownloader;

        /// <summary>
        /// Maps a URL to the callbacks waiting for it; an entry exists only while that URL's
        /// download is running.
        /// </summary>
        private Dictionary<string, List<GetImageCallback>> imageRequestInProgressDic =
            new Dictionary<string, List<GetImageCallback>>();

        private readonly object imageDictionaryLock = new object();

        private IProductRegistrationChinaService productRegistrationService;

        /// <summary>
        /// Maps a product number or code to the callbacks waiting for its lookup; the entry is
        /// removed when the lookup succeeds or fails.
        /// </summary>
        private Dictionary<string, List<Action<string, ProductInfoModel>>> pimRequestInProgressDic =
            new Dictionary<string, List<Action<string, ProductInfoModel>>>();

        private readonly object pimDictionaryLock = new object();

        public void Awake()
        {
            assetDownloader = GetComponent<AssetDownloader>();
        }

        public void ResetProductRegistrationEndpoint()
        {
            // Read again before every lookup, so a service replaced in IntegrationHubManager is
            // used without re-creating this component.
            productRegistrationService = IntegrationHubManager.Instance.ProductRegistrationService;
        }

        public void GetImageAsync(string id, string url, GetImageCallback ImageDownLoadedcallback, bool repeat = false, bool triggerError = true,
            bool clearMemory = true)
        {
            // A null or empty URL is answered at once, synchronously, with a null sprite, and no
            // coroutine is started.
            if (string.IsNullOrEmpty(url))
            {
                ImageDownLoadedcallback.Invoke(id, null);
                return;
            }

            StartCoroutine(DownloadSpriteByUrl(id, url, ImageDownLoadedcallback, repeat, triggerError, clearMemory));
        }

        private IEnumerator DownloadSpriteByUrl(string id, string url, GetImageCallback ImageDownLoadedcallback, bool repeat, 
            bool triggerError = true, bool clearMemory = true)
        {
            // Only the first request for a URL gets true and downloads. A duplicate coroutine just
            // queues its wrapper and ends, and it is answered when the first download finishes.
            if (RegisterImageRequestInProgress(url, (firstId, sprite) => ImageDownLoadedcallback.Invoke(id, sprite)))
            {
                yield return StartCoroutine(assetDownloader.GetTextureFromCacheOrUrl(url, (spr) =>
                {
                    // Every queued callback is wrapped so that it answers with its own request id.
                    ImageRequestFinished(url, id, spr);
                }, true, repeat, triggerError, clearMemory));
            }
        }

        private bool RegisterImageRequestInProgress(string url, GetImageCallback callback)
        {
            lock (imageDictionaryLock)
            {
                List<GetImageCallback> list = null;
                if (url != null)
                {
                    imageRequestInProgressDic.TryGetValue(url, out list);
                    if (list != null)
                    {
                        // A download for this URL is already running, so join its list and tell
                        // the caller not to download again.
                        list.Add(callback);
                        return false;
                    }

                    list = new List<GetImageCallback>();
                    list.Add(callback);
                    imageRequestInProgressDic.Add(url, list);
                    return true;
                }

                // A null URL queues nothing and starts nothing. GetImageAsync rejects empty URLs
                // first, so this branch is not reached through it.
                return false;
            }
        }

        private void ImageRequestFinished(string url, string id, Sprite spr)
        {
            lock (imageDictionaryLock)
            {
                List<GetImageCallback> list;
                imageRequestInProgressDic.TryGetValue(url, out list);
                if (list != null)
                {
                    // The entry is removed before the callbacks run, and they run while the lock
                    // is held. Because the lock is reentrant on the same thread, a callback that
                    // asks for the same URL again starts a fresh download instead of joining this
                    // finished list.
                    imageRequestInProgressDic.Remove(url);
                    foreach (GetImageCallback getImageCallback in list)
                    {
                        getImageCallback.Invoke(id, spr);
                    }
                }
            }
        }

        /// <summary>
        /// ValidateProductNumber and ValidateCode share this shape, so either can be picked once
        /// and then called the same way.
        /// </summary>
        private delegate IPromise<ProductInfoModel> RequestValidateCodeOrNumberDel(string codeOrNumber);

        /// <summary>
        /// Looks a product up by number, or by scanned code when isNumber is false. Parallel
        /// requests for the same key share one service call; a failed call answers null.
        /// </summary>
        public void GetProductInfoModelAsync(string codeOrNumber, Action<string, ProductInfoModel> callback, bool isNumber)
        {
            // A lookup for this key is already running; this callback was queued and that lookup
            // will answer it.
            if (!RegisterPIMRequestInProgress(codeOrNumber, callback))
            {
                return;
            }

            ResetProductRegistrationEndpoint();
            RequestValidateCodeOrNumberDel request;
            if (isNumber)
            {
                request = productRegistrationService.ValidateProductNumber;
            }
            else
            {
                request = productRegistrationService.ValidateCode;
            }

            // Both outcomes end in PIMRequestFinished, so waiting callers are released on success
            // and on failure. On a rejection they receive a null model and the exception itself is
            // dropped.
            request(codeOrNumber).Done(
                pim => PIMRequestFinished(codeOrNumber, pim),
                exception => PIMRequestFinished(codeOrNumber, null));
        }

        private bool RegisterPIMRequestInProgress(string productNumber, Action<string, ProductInfoModel> callback)
        {
            lock (pimDictionaryLock)
            {
                List<Action<string, ProductInfoModel>> list;
                pimRequestInProgressDic.TryGetValue(productNumber, out list);
                if (list != null)
                {
                    list.Add(callback);
                    return false;
                }

                list = new List<Action<string, ProductInfoModel>>();
                list.Add(callback);
                pimRequestInProgressDic.Add(productNumber, list);
                return true;
            }
        }

        private void PIMRequestFinished(string productNumber, ProductInfoModel pim)
        {
            lock (pimDictionaryLock)
            {
                List<Action<string, ProductInfoModel>> list;
                pimRequestInProgressDic.TryGetValue(productNumber, out list);
                if (list != null)
                {
                    pimRequestInProgressDic.Remove(productNumber);
                    foreach (Action<string, ProductInfoModel> getPimCallback in list)
                    {
                        // The key passed back is the one that was requested, not the number inside
                        // the model, so a scanned code is returned as the code.
                        getPimCallback.Invoke(productNumber, pim);
                    }
                }
            }
        }
    }
}
