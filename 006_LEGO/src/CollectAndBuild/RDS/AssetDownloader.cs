/*
 * Fetches images and raw bytes with UnityWebRequest, retrying failed requests and storing
 * successful responses through an AssetCacher it adds to its own GameObject in Awake.
 * GetTextureFromCacheOrUrl is the public entry point: it tries the cached local file first, falls
 * back to the remote URL, and turns the texture into a centered sprite. Results arrive through
 * callbacks rather than return values, so callers run these as coroutines and read the value
 * inside the callback. A registered connection-problem action is raised when a texture request and
 * all its retries fail.
 */
using System ;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using LEGO.CollectAndBuild.RDS.AssetCache;

namespace LEGO.CollectAndBuild.RDS
{
    public class AssetDownloader : MonoBehaviour
    {
        /// <summary>
        /// Timeout in seconds for texture retries and for byte downloads; the first texture request
        /// uses a fixed 20 seconds instead.
        /// </summary>
        [SerializeField]
        int timeoutSec = 5 ;

        /// <summary>
        /// Extra attempts after a failed first request; zero turns retrying off. With the default
        /// 2, a texture is requested at most three times.
        /// </summary>
        [SerializeField]
        int maxRetryCount = 2 ;

        /// <summary>
        /// Created in Awake, so no cache call may run before Awake has.
        /// </summary>
        AssetCacher assetCacher;
        protected Action onConnectionProblem ;
        public Action OnConnectionProblem {
            get{
                return onConnectionProblem;
            }
            set{
                onConnectionProblem = value ;
            }
        }

        public void Awake()
        {
            assetCacher = gameObject.AddComponent<AssetCacher>();
        }

        IEnumerator DownloadTexture(string path, System.Action<Texture2D> result, bool addToCache, bool repeat, bool triggerError = true, bool compressTexture = true)
        {
            using (UnityEngine.Networking.UnityWebRequest uwr = UnityEngine.Networking.UnityWebRequestTexture.GetTexture(path))
            {
                uwr.timeout = 20 ;

                yield return uwr.SendWebRequest();

                if (uwr.isNetworkError || uwr.isHttpError)
                {
                    bool retrySucceeded = false;
                    // Each failed retry increments the counter; a success processes that response
                    // and breaks out. E.g. with maxRetryCount 2 and two more failures, the loop
                    // gives up after three requests in total.
                    if (maxRetryCount > 0)
                    {
                        int retryCounter = 0;
                        do
                        {
                            using( var uwrRepeat = UnityWebRequestTexture.GetTexture(path))
                            {
                                uwrRepeat.timeout = timeoutSec;

                                yield return uwrRepeat.SendWebRequest();

                                if (uwrRepeat.isNetworkError || uwrRepeat.isHttpError)
                                {
                                    retryCounter++;
                                }else{
                                    ProcessSuccessfulTextureRequest ( uwrRepeat, repeat, addToCache, path, result, compressTexture) ;
                                    retrySucceeded = true;
                                    uwrRepeat.Dispose();
                                    break;                        
                                }
                                uwrRepeat.Dispose();
                            }

                        } while (retryCounter < maxRetryCount);
                    }
                    
                    if (!retrySucceeded)
                    {
                        // triggerError only silences the connection callback; result still
                        // receives null.
                        if ( onConnectionProblem != null && triggerError) {
                            onConnectionProblem() ;
                        }
                        result(null);
                    }
                }
                else
                {
                    
                    ProcessSuccessfulTextureRequest ( uwr, repeat, addToCache, path, result, compressTexture) ;
                }

                uwr.Dispose();
            }
        }

         // unitywebreqest need to be disposed by the caller
        protected void ProcessSuccessfulTextureRequest ( UnityWebRequest uwr, bool repeat, bool addToCache, string path, Action<Texture2D> result, bool compressTexture = true) {
            // The caller receives the texture before caching runs; the cacher is given the request
            // itself, not the texture.
            Texture2D texture = DownloadHandlerTexture.GetContent(uwr);
            texture.wrapMode = repeat ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;

            if ( compressTexture){
                // Compress(true) requests high-quality compression.
                texture.Compress(true);
            }
            result(texture);

            if (addToCache)
            {
                assetCacher.AddToCache(path, uwr);
            }            
        }
        /// <summary>
        /// clearMemory is also passed on as DownloadTexture's compressTexture flag, so turning off
        /// memory clearing also turns off compression.
        /// </summary>
        public IEnumerator GetTextureFromCacheOrUrl(string url, System.Action<Sprite> result, bool useCache=true, bool repeat = false, bool triggerError = true, bool clearMemory = true)
        {
            Texture2D texture = null;

            if ( string.IsNullOrEmpty(url)){
                result(null);
                yield break;
            }

            // A cache hit is loaded as a local file URL; if that load yields null, the network
            // request below runs.
            if ( useCache && assetCacher.IsInCache(url))
            {
                string localPath = assetCacher.GetLoadPath(url);

                yield return StartCoroutine(DownloadTexture("file://" + localPath, (value) =>
                {
                    texture = value;
                }, false, repeat, triggerError, clearMemory));
            }          
            
            if (texture == null)
            {
                // Network downloads are added to the cache, unlike the file load above.
                yield return StartCoroutine(DownloadTexture(url, (value) =>
                {
                    texture = value;
                }, true, repeat, triggerError, clearMemory));
            }
            Sprite sprite = null;
            if ( texture != null) {
                sprite = CreateSpriteFromTexture( texture) ;
                result (sprite);
                if ( clearMemory){
                    // Apply(false, true) uploads without mipmaps and makes the texture unreadable,
                    // dropping its CPU copy; it runs after result, so the callback still sees
                    // readable pixels.
                    texture.Apply ( false, true) ; // clear cpu mem copy
                }
            }
            else{
                result ( null);
            }           
            yield break;

        }

        void WriteUrlToTextFile(string url){
            string path = Application.dataPath + "/urls.txt" ;
            string existing = "";
            if ( File.Exists ( path)) {
                existing = File.ReadAllText ( path);
            }
            existing += "\"" + AssetCacher.GetCleanImageUrl ( url) + "\",\n";
            File.WriteAllText ( path, existing);
        }

        Sprite CreateSpriteFromTexture(Texture2D texture)
        {
            // The rect covers the whole texture, pivot (0.5, 0.5) centers it, and 100 pixels map
            // to one world unit.
            return Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100.0f);
        }        

        /// <summary>
        /// Reads the response bytes and passes them on as T; the bytes are cast with as, so any T
        /// other than byte[] receives null.
        /// </summary>
        IEnumerator DownloadAssetByUrl<T>(string url, Action<T> result, bool saveToCache = true) where T : class
        {
            bool connectionError = false;

            {
                var uwr = UnityWebRequest.Get(url);
                uwr.timeout = timeoutSec;

                yield return uwr.SendWebRequest();

                if (uwr.isNetworkError || uwr.isHttpError)
                {
                    // Each retry disposes the previous request and reuses the uwr variable, so the
                    // last request made is the one read below.
                    if (maxRetryCount > 0)
                    {
                        int retryCounter = 0;
                        do
                        {
                            uwr.Dispose();

                            uwr = UnityWebRequest.Get(url);
                            uwr.timeout = timeoutSec;

                            yield return uwr.SendWebRequest();

                            if (uwr.isNetworkError || uwr.isHttpError)
                            {
                                retryCounter++;

                                // Marks the error once retries are used up, which ends the loop.
                                if (retryCounter >= maxRetryCount)
                                {
                                    connectionError = true;
                                }
                            }

                            if (!uwr.isNetworkError && !uwr.isHttpError)
                            {
                                break;
                            }
                        } while (!connectionError);
                    }
                    else
                    {
                        connectionError = true;                        
                    }
                }

                if (!connectionError)
                {
                    // With saveToCache set, the completed request goes to the cacher before the
                    // caller gets the bytes.
                    byte[] asset = ((DownloadHandlerBuffer)uwr.downloadHandler).data;
                    if (saveToCache)
                    {
                        assetCacher.AddToCache(url, uwr);
                    }

                    result(asset as T);
                }else{                
                    result (null);
                }
                uwr.Dispose();
            }
        }
    }
}
