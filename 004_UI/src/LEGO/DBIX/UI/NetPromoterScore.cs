/*
 * Holds one survey entry: the app name, a completion value, and a URL built from the endpoint with
 * the SKU, a fixed instplus=1 flag, the parent app and the language.
 */
namespace LEGO.DBIX.UI
{
    using System;
    using LEGO.ModelSDK;
    using UnityEngine.Networking;

    public class NetPromoterScore
    {
        public string Name { get; private set; }
        public string Url { get; private set; }
        public int Completion { get; private set; }
        public NetPromoterScore(string endPoint, string skuId, string appName, string language, int completion)
        {
            Name = appName;
            // The bare legoproduct key, which has no value, always comes first after the question
            // mark.
            Url = endPoint + "?legoproduct&" + String.Join("&", new[]
            {
                "sku=" + skuId,
                "instplus=1",
                "parentapp=" + appName,
                "lang=" + language
            });
            Completion = completion;
        }
    }
}
