using LEGO.Core.ProductRegistration.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace LEGO.CollectAndBuild.RDS.ProductRegistration
{
    public class ProductRegistrationService : MonoBehaviour
    {
        private string serviceUrl = "https://productregistration.services.example";
        private string apiVersion = "v1";
        private string cultureParam = "zh-cn";
        private string configRequestApi = "applicationconfiguration";
        private string themesRequestApi = "content/themes";
        private string productRequestsApi = "content/products";

        public Action onConnectionProblem;

        public void SetServiceUrl(string productRegistrationURL)
        {
            serviceUrl = productRegistrationURL;
            apiVersion = "v1";
        }

        public string GetCultureParam()
        {
            return cultureParam;
        }

        public void SetLanguage(string language) 
        {
            cultureParam = language;
            if (cultureParam.Contains("hans")) {
                cultureParam = "zh-cn"; // ZH-CN folder missing at CMS
            }
}

        private IEnumerator MakeRequestCo(string requestUrl, Func<string, object> parser, Action<object> onCompleted, bool triggerError = true)
        {
            UnityWebRequest www = UnityWebRequest.Get(requestUrl);
            www.SetRequestHeader("Content-Type", "application/json");

            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError) 
            {
                Debug.Log("Web request code=<color=cyan>" + www.responseCode + "</color>  error=<color=red>" + www.error + "</color>  url=<color=white>" + requestUrl + "</color>");

                if (onConnectionProblem != null && triggerError)
                {
                    onConnectionProblem();
                }
            }
            else if (parser != null && onCompleted != null)
            {
                onCompleted(parser(www.downloadHandler.text));
                yield break;
            }

            if (onCompleted != null)
            {
                onCompleted(null);
            }
        }

        public void GetThemesInfo(Action<object> onCompleted, bool triggerError = true)
        {
            string api = string.Format("{0}/api/{1}/{2}?culture={3}", serviceUrl, apiVersion, themesRequestApi, cultureParam);
            StartCoroutine(MakeRequestCo(api, ParseThemesResponse, onCompleted, triggerError));

        }

        private object ParseThemesResponse(string response)
        {
            return JsonUtility.FromJson<GetThemesResponse>("{\"themes\":" + response + "}");
        }

        public void GetProductList(string themeId, Action<object> onCompleted, bool triggerError = true)
        {
            string api = string.Format("{0}/api/{1}/{2}?themeId={3}&culture={4}", serviceUrl, apiVersion, productRequestsApi, themeId, cultureParam);
            Debug.Log("PROD URL="+api);
            StartCoroutine(MakeRequestCo(api, ParseProductsResponse, onCompleted, triggerError));
        }

        private object ParseProductsResponse(string response)
        {
            return JsonUtility.FromJson<GetProductsResponse>("{\"products\":" + response + "}");
        }

        public void GetAppConfiguration(Action<object> onCompleted, bool triggerError = true)
        {
            string api = "iOS";
#if UNITY_ANDROID
            api = "Android";
#endif

            api = string.Format("{0}/api/{1}/{2}/{3}", serviceUrl, apiVersion, configRequestApi, api);

            StartCoroutine(MakeRequestCo(api, ParseConfigurationResponse, onCompleted, triggerError));
        }

        private object ParseConfigurationResponse(string response)
        {
            if (string.IsNullOrEmpty(response))
                return null;

            return JObject.Parse(response);
        }
    }
}
