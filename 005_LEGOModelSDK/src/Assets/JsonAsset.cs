/*
 * Holds a JSON document as text, either given to the constructor or downloaded. CreateRequest
 * prepares a request whose HTTP verb is the name of Args.OperationType, with a buffer download
 * handler. OnFinishedSuccessful decodes the response as UTF-8 and strips a leading byte order
 * mark. GetPostData returns the text as UTF-8 bytes for uploads, and UnloadResources clears it and
 * resets the status to Init.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.Networking;

namespace LEGO.ModelSDK.Assets
{
    public sealed class JsonAsset : Asset
    {
        public JsonAsset(AssetArgs args) : base(args)
        {
        }

        public JsonAsset(AssetArgs args, string jsonText) : base(args)
        {
            // Null text marks the asset invalid instead of complete.
            if (jsonText != null)
            {
                JsonText = jsonText;
                EntityStatus = EntityStatus.Complete;
            }
            else
            {
                MarkedInvalid = true;
            }
        }

        public string JsonText { get; set; }

        /// <summary>
        /// Handles JSON delivered as a quoted string literal: the text "{\"a\":1}" with its quotes
        /// unescapes to "{"a":1}", and dropping the outer quotes gives {"a":1}. JsonText must be
        /// non-null and at least two characters long after unescaping, or Unescape or Remove
        /// throws.
        /// </summary>
        public string UnescapedJsonText
        {
            get
            {
                var unescaped = Regex.Unescape(JsonText);
                unescaped = unescaped.Remove(0,1); // Remove '"' from first char
                unescaped = unescaped.Remove(unescaped.Length - 1, 1); // Remove '"' from last char
                return unescaped;
            }
        }

        public override void CreateRequest(string url)
        {
            WebRequest = new UnityWebRequest(url, Args.OperationType.ToString());
            var dh = new DownloadHandlerBuffer();
            WebRequest.downloadHandler = dh;
        }

        public override bool OnFinishedSuccessful()
        {
            try
            {
                // An empty body is treated as wrong data, not as an empty document.
                var jsonText = Encoding.UTF8.GetString(WebRequest.downloadHandler.data);
                if (string.IsNullOrEmpty(jsonText))
                {
                    Tracking?.RecordWrongAssetError(GetType(), Args);
                    ContentChecker?.RecordError(ContentErrorType.WrongAsset, "Wrong JSON data with ID: " + Args.ID);
                    return false;
                }

                // GetString of the UTF-8 preamble yields the single byte-order-mark character;
                // decoding keeps that character in the text, so it is removed here by hand.
                var preamble = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());
                if (jsonText.StartsWith(preamble, StringComparison.Ordinal))
                {
                    jsonText = jsonText.Remove(0, preamble.Length);
                }

                JsonText = jsonText;

                return true;
            }
            catch
            {
                Tracking?.RecordWrongAssetError(GetType(), Args);
                ContentChecker?.RecordError(ContentErrorType.WrongAsset, "Wrong JSON data with ID: " + Args.ID);
            }
            return false;
        }

        public override byte[] GetPostData()
        {
            // Null text gives no post body.
            return JsonText == null ? null : new UTF8Encoding().GetBytes(JsonText);
        }

        public override void UnloadResources()
        {
            JsonText = null;
            EntityStatus = EntityStatus.Init;
        }
    }
}
