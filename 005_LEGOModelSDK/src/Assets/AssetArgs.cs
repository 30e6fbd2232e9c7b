/*
 * Holds the settings that one asset request is built from: the URL, ID and revision, HTTP method,
 * response format, headers, queries, timeout and disposal behaviour.
 */
using System.Collections.Generic;

namespace LEGO.ModelSDK.Assets
{
    public class AssetArgs
    {
        /// <summary>
        /// 0 is replaced by Asset.DefaultTimeoutInterval when the asset is constructed.
        /// </summary>
        public float Timeout { get; set; } = 0f;
        public HTTPMethod OperationType { get; set; }
        public string ID { get; set; } = "";
        public string FullUrl { get; set; } = "";
        public ResponseRequest PreferredResponseType { get; set; }
        public bool AddAuthentication { get; set; } = false;
        public bool SuppressResponseCode { get; set; } = false;
        public string Revision { get; set; } = "";
        public ICacheManifest Manifest { get; set; } = null;
        public Dictionary<string, string> CustomHeaders { get; set; } = null;
        public Dictionary<string, string> Queries { get; set; } = null;
        /// <summary>
        /// When false, Asset.DisposeRequest does not pass the request to the dispose hook.
        /// </summary>
        public bool DisposeOnFinish { get; set; } = true;
        public bool SaveToDisk { get; set; } = false;
    }
}
