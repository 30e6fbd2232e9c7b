/*
 * Represents one network-backed asset whose download or upload runs as a coroutine and reports its
 * outcome through an EntityResultHandler. Process drives the lifecycle: it checks MarkedInvalid,
 * calls ConstructOp to build the URL and request, sends it, polls until done and sorts the HTTP
 * result into Complete, FailedNetwork or FailedData. Subclasses supply the request object, the
 * body to post and the success check, and all end paths go through FailAsset or the success
 * branch, which call DisposeRequest and then the handler. The static Tracking, ContentChecker,
 * DefaultTimeoutInterval and DisposeRequestWhenDone are shared by every asset instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace LEGO.ModelSDK.Assets
{
    public abstract class Asset : Entity
    {
        public static ITracking Tracking;
        public static IContentChecker ContentChecker;

        public AssetArgs Args { get; protected set; } = null;
        public UnityWebRequest WebRequest { get; protected set; } = null;
        public bool MarkedInvalid { get; protected set; } = false;
        public static float DefaultTimeoutInterval;
        public static Action<UnityWebRequest> DisposeRequestWhenDone = null;
        private Asset() { }

        public Asset(AssetArgs args)
        {
            // The args object is kept by reference, so the default timeout below is written into
            // the caller's AssetArgs as well; a Timeout of about 0, the AssetArgs default, means
            // use DefaultTimeoutInterval.
            Args = args;
            if (Args != null && Mathf.Approximately(Args.Timeout, 0f))
            {
                Args.Timeout = DefaultTimeoutInterval;
            }
        }

        public abstract void CreateRequest(string url);
        public abstract bool OnFinishedSuccessful();
        public abstract byte[] GetPostData();

        /// <summary>
        /// Aborting is optional, but the request is only handed to DisposeRequestWhenDone when
        /// Args.DisposeOnFinish is set; WebRequest itself is not cleared here.
        /// </summary>
        public void DisposeRequest(bool abort = false)
        {
            if (WebRequest != null)
            {
                if (abort)
                {
                    WebRequest.Abort();
                }
                if (Args.DisposeOnFinish)
                {
                    DisposeRequestWhenDone?.Invoke(WebRequest);
                }
            }
        }

        /// <summary>
        /// Reports 1 when complete and, while in progress, the upload fraction for POST and DELETE
        /// or the download fraction otherwise; any other state, or no request yet, gives 0.
        /// </summary>
        public override float Progress()
        {
            if (EntityStatus == EntityStatus.Complete)
            {
                return 1f;
            }
            if (WebRequest != null && EntityStatus == EntityStatus.Progress)
            {
                if ((Args.OperationType == HTTPMethod.POST) || (Args.OperationType == HTTPMethod.DELETE))
                {
                    return WebRequest.uploadProgress;
                }
                else
                {
                    return WebRequest.downloadProgress;
                }
            }
            return 0f;
        }

        /// <summary>
        /// Builds the final URL, then either passes text assets to RESTHelper for authenticated
        /// requests or lets the subclass create WebRequest and configures its headers, body and
        /// timeout.
        /// </summary>
        private void ConstructOp()
        {
            string url = null;
            try
            {
                url = AddQueries(new Uri(Args.FullUrl).AbsoluteUri.TrimEnd('/'));                     
            }
            catch
            {
                LEGOLogger.LogWarning("Could not construct URI for URL '{0}'", Args.FullUrl);
                // Returning here leaves WebRequest unset, which Process then treats as a
                // FailedData result.
                return;
            }

            string type = Args.PreferredResponseType.ToString().ToLower();

            if (Args.AddAuthentication)
            {
                //Handle authenticated request - only text formats supported
                if (this is Assets.XmlAsset)
                {
                    // The authenticated path sends the current text together with this asset to
                    // RESTHelper, and no UnityWebRequest is created here for it.
                    RESTHelper.WrapSendRESTRequest(url, (this as Assets.XmlAsset).XmlText, this);
                }
                else if (this is Assets.JsonAsset)
                {
                    RESTHelper.WrapSendRESTRequest(url, (this as Assets.JsonAsset).JsonText, this);
                }
                else
                {
                    LEGOLogger.LogError<NotSupportedException>("We don't support authenticated upload/download of non-text assets");
                }
            }
            else
            {
                CreateRequest(url);
                // Letting the request own its handlers means disposing the request also disposes
                // the certificate, upload and download handlers.
                WebRequest.disposeCertificateHandlerOnDispose = true;
                WebRequest.disposeUploadHandlerOnDispose = true;
                WebRequest.disposeDownloadHandlerOnDispose = true;

                if (Args.PreferredResponseType == ResponseRequest.OCTETSTREAM)
                {
                    // The enum name lowercased would not give the MIME subtype for this value, so
                    // the hyphenated form is used, yielding "application/octet-stream".
                    type = "octet-stream";
                }
                WebRequest.SetRequestHeader("Accept", "application/" + type.ToLowerInvariant());
                if (Args.CustomHeaders != null)
                {
                    foreach (var header in Args.CustomHeaders)
                    {
                        // Headers with null or empty values are skipped rather than sent blank.
                        if (!string.IsNullOrEmpty(header.Value))
                        {
                            WebRequest.SetRequestHeader(header.Key, header.Value);
                        }
                    }
                }
                if (Args.OperationType == HTTPMethod.POST)
                {
                    byte[] postData = null;
                    if (this is Assets.XmlAsset || this is Assets.TextureAsset)
                    {
                        postData = GetPostData();
                    }
                    else
                    {
                        LEGOLogger.LogError<NotSupportedException>("We don't support upload of '{0}' types", GetType().FullName);
                    }

                    UploadHandlerRaw uploadHandler = new UploadHandlerRaw(postData);
                    WebRequest.uploadHandler = uploadHandler;
                }
                // UnityWebRequest.timeout is whole seconds, so the fraction is truncated, e.g.
                // 12.9 becomes 12.
                WebRequest.timeout = (int)Args.Timeout;
            }
        }

        //start a download
        public override IEnumerator Process(EntityResultHandler entityResultHandler)
        {
            // An asset already marked invalid fails at once without building a request.
            if (MarkedInvalid)
            {
                EntityStatus = EntityStatus.FailedData;
                FailAsset(entityResultHandler);
                yield break;
            }
            EntityStatus = EntityStatus.Progress;
            ConstructOp();
            // For authenticated requests the coroutine stops here, since completion is left to
            // RESTHelper, which was given this asset.
            if (Args.AddAuthentication)
            {
                yield break;
            }

            if (WebRequest == null)
            {
                EntityStatus = EntityStatus.FailedData;
                FailAsset(entityResultHandler);
                yield break;
            }

            WebRequest.SendWebRequest();
            // Polling also stops if another caller changes EntityStatus away from Progress or the
            // request is cleared.
            while (WebRequest != null && EntityStatus == EntityStatus.Progress && !WebRequest.isDone)
            {
                yield return null;
            }

            // A status changed during the wait means the operation was abandoned: the request is
            // aborted and disposed, and the result handler is not called.
            if (EntityStatus != EntityStatus.Progress)
            {
                DisposeRequest(true);
                yield break;
            }

            //Check http codes
            if (WebRequest.result == UnityWebRequest.Result.ProtocolError || WebRequest.responseCode >= 400)
            {
                EntityStatus = EntityStatus.FailedNetwork;
                if (!string.IsNullOrEmpty(Args.ID) && !Optional && this is BundleAsset)
                {
                    var name = GetHumanifiedName();
                    LEGOLogger.LogPopupAndWarningMessage($"{name} with ID: '{Args.ID}' in revision: '{Args.Revision}' could not be downloaded. Check connection");
                }
                FailAsset(entityResultHandler);
            }

            else if (WebRequest.responseCode == 200 ||
                WebRequest.responseCode == 201 ||
                WebRequest.responseCode == 202 ||
                WebRequest.responseCode == 0)
            {
                if (OnFinishedSuccessful())
                {
                    EntityStatus = EntityStatus.Complete;
                    DisposeRequest(false);
                    // The handler is a local delegate copy, so adding FinishedCallback only
                    // affects this call; FinishedCallback runs after the handler's subscribers and
                    // is cleared so a later completion does not call it again.
                    entityResultHandler += FinishedCallback;
                    entityResultHandler(EntityStatus, this);
                    FinishedCallback = null;
                }
                else
                {
                    //Fail on content check errors - cannot recover from this anyway (only logging).
                    EntityStatus = EntityStatus.FailedData;
                    FailAsset(entityResultHandler);
                }
            }
            else
            {
                // An unexpected status is treated as missing content; for required bundle assets
                // it is tracked, recorded with the content checker and shown as a popup.
                EntityStatus = EntityStatus.FailedData;
                if (!string.IsNullOrEmpty(Args.ID) && !Optional && this is BundleAsset)
                {
                    Tracking?.RecordMissingAssetError(GetType(), Args);

                    var name = GetHumanifiedName();
                    var msg = $"{name} with ID: '{Args.ID}' in revision: '{Args.Revision}' could not be found on service.";
                    ContentChecker?.RecordError(ContentErrorType.MissingAsset, msg);
                    LEGOLogger.LogPopupAndWarningMessage(msg);
                }
                FailAsset(entityResultHandler);
            }
        }

        /// <summary>
        /// Logs the failure unless the asset was already marked invalid, at info level for optional
        /// assets and warning level otherwise, then disposes the request and reports the current
        /// EntityStatus the same way the success path does.
        /// </summary>
        private void FailAsset(EntityResultHandler entityResultHandler)
        {
            if (!MarkedInvalid)
            {
                var logMsg = (Optional ? "Optional " : "") + "Asset Failed: URL-> {0}; Type-> {1}; WebRequestError-> {2}; HTTPCode-> {3}; timeout-> {4}";
                // Without a request, as when the URL could not be built, the request details are
                // logged as not applicable.
                var error = WebRequest != null ? WebRequest.error : "Not applicable";
                var httpCode = WebRequest != null ? WebRequest.responseCode.ToString() : "Not applicable";
                var timeout = WebRequest != null ? WebRequest.timeout.ToString() : "Not applicable";
                if (Optional)
                {
                    LEGOLogger.LogInfo(logMsg, Args.FullUrl, GetType().FullName, error, httpCode, timeout);
                }
                else
                {
                    LEGOLogger.LogWarning(logMsg, Args.FullUrl, GetType().FullName, error, httpCode, timeout);
                }
            }
            DisposeRequest(false);

            entityResultHandler += FinishedCallback;
            entityResultHandler(EntityStatus, this);
            FinishedCallback = null;
        }

        private string AddQueries(string url)
        {
            bool firstQuery = false;

            if (Args.SuppressResponseCode)
            {
                url += "?suppressResponseCodes=true";
                firstQuery = true;
            }
            url = url.Replace(Environment.NewLine, "");
            if (Args.Queries != null)
            {
                foreach (var query in Args.Queries)
                {
                    if (!string.IsNullOrEmpty(query.Value))
                    {
                        url += (firstQuery ? "&" : "?") + query.Key + "=" + query.Value;
                        firstQuery = true;
                    }
                }
            }
            return url;
        }

        /// <summary>
        /// Gives the label used in user-facing missing-asset messages; types not checked here yield
        /// "UnknownType".
        /// </summary>
        public string GetHumanifiedName()
        {
            string assetType = "UnknownType";
            if (this is BrickGeometryAsset)
            {
                assetType = "Brick";
            }
            else if (this is CompoundDecorationAsset)
            {
                assetType = "Decoration";
            }
            else if (this is StickerSheetAsset)
            {
                assetType = "Sticker Sheet";
            }
            else if (this is XmlAsset)
            {
                assetType = "XML";
            }

            return assetType;
        }

        public abstract override void UnloadResources();
    }
}
