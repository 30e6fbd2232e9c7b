using System;
using System.Collections.Generic;
using LEGO.ModelSDK.Assets;

namespace LEGO.ModelSDK
{
    /// <summary>
    /// Routes authenticated text requests through a listener that sends them itself (see
    /// IRESTRequestListener). Each request is tracked by a guid until the listener's answer
    /// arrives in CompleteRESTRequest, which fills the asset and reports it.
    /// </summary>
    public static class RESTHelper
    {
        /// <summary>
        /// Sends the requests; without one, requests are failed at once.
        /// </summary>
        public static IRESTRequestListener Listener { get; set; }

        private static readonly Dictionary<string, Asset> _pendingRequests = new Dictionary<string, Asset>();

        /// <summary>
        /// Hands the request to the listener under a new guid. postData is the asset's current text,
        /// which is only sent for POST requests.
        /// </summary>
        public static void WrapSendRESTRequest(string url, string postData, Asset asset)
        {
            if (Listener == null)
            {
                LEGOLogger.LogWarning("No REST request listener set; the request to '{0}' fails", url);
                Finish(asset, EntityStatus.FailedNetwork);
                return;
            }

            var guid = Guid.NewGuid().ToString();
            _pendingRequests[guid] = asset;
            var requestType = asset.Args.OperationType.ToString();
            Listener.SendRESTRequest(guid, url, requestType, asset.Args.OperationType == HTTPMethod.POST ? postData : null);
        }

        /// <summary>
        /// Takes the listener's answer as "guid|success|result". The result may itself hold '|'.
        /// </summary>
        public static void CompleteRESTRequest(string message)
        {
            var parts = message.Split(new[] { '|' }, 3);
            if (parts.Length < 2 || !_pendingRequests.TryGetValue(parts[0], out var asset))
            {
                LEGOLogger.LogWarning("REST answer for an unknown request: '{0}'", message);
                return;
            }
            _pendingRequests.Remove(parts[0]);

            var result = parts.Length > 2 ? parts[2] : "";
            if (!Utils.ConvertStringToBool(parts[1]) || string.IsNullOrEmpty(result))
            {
                Finish(asset, EntityStatus.FailedNetwork);
                return;
            }

            if (asset is XmlAsset xmlAsset)
            {
                xmlAsset.XmlText = result;
            }
            else if (asset is JsonAsset jsonAsset)
            {
                jsonAsset.JsonText = result;
            }
            Finish(asset, EntityStatus.Complete);
        }

        /// <summary>
        /// Reports the result as Asset.Process does: to the request operator, which frees the
        /// asset's download slot, and then once to FinishedCallback.
        /// </summary>
        private static void Finish(Asset asset, EntityStatus status)
        {
            asset.EntityStatus = status;
            EntityResultHandler handler = RequestOperator.Instance.OnEntityComplete;
            handler += asset.FinishedCallback;
            asset.FinishedCallback = null;
            handler(status, asset);
        }
    }
}
