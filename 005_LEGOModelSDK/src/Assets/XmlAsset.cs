/*
 * Holds an XML document as text, either given to the constructor or downloaded with the HTTP verb
 * named by Args.OperationType. OnFinishedSuccessful decodes the body as UTF-8, rejects an empty
 * body and strips a leading byte order mark. GetPostData returns the text as UTF-8 bytes, and
 * UnloadResources clears it and resets the status to Init.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine.Networking;

namespace LEGO.ModelSDK.Assets
{
    public sealed class XmlAsset : Asset
    {
        public XmlAsset(AssetArgs args) : base(args)
        {
        }

        public XmlAsset(AssetArgs args, string xmlText) : base(args)
        {
            // Null text marks the asset invalid rather than complete.
            if (xmlText != null)
            {
                XmlText = xmlText;
                EntityStatus = EntityStatus.Complete;
            }
            else
            {
                MarkedInvalid = true;
            }
        }

        public string XmlText { get; set; }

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
                var xmlText = Encoding.UTF8.GetString(WebRequest.downloadHandler.data);
                if (string.IsNullOrEmpty(xmlText))
                {
                    Tracking?.RecordWrongAssetError(GetType(), Args);
                    
                    // When the ID is empty, the first query value names the request instead; with
                    // no queries, First throws, and the catch below handles it.
                    var message = $"Wrong XML data for ID {(Args.ID != "" ? Args.ID : Args.Queries.First().Value)}";
                    ContentChecker?.RecordError(ContentErrorType.WrongAsset, message);

                    return false;
                }


                // Decoding keeps the byte order mark as a leading character, so it is stripped
                // here the same way as in JsonAsset.
                var preamble = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());
                if (xmlText.StartsWith(preamble, StringComparison.Ordinal))
                {
                    xmlText = xmlText.Remove(0, preamble.Length);
                }

                XmlText = xmlText;

                return true;
            }
            catch
            {
                Tracking?.RecordWrongAssetError(GetType(), Args);
                // In this message, a null ID also falls back to the first query value.
                var message = $"Wrong XML data for ID {(!string.IsNullOrEmpty(Args.ID) ? Args.ID : Args.Queries.First().Value)}";
                ContentChecker?.RecordError(ContentErrorType.WrongAsset, message);
            }
            return false;
        }

        public override byte[] GetPostData()
        {
            return XmlText == null ? null : new UTF8Encoding().GetBytes(XmlText);
        }

        public override void UnloadResources()
        {
            XmlText = null;
            EntityStatus = EntityStatus.Init;
        }
    }
}
