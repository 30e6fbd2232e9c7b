/*
 * Probes connectivity by sending a GET to a configurable URL and reporting success or failure
 * through a callback. Only one probe runs at a time: a call made while one is in flight is
 * dropped, and its callback is never invoked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace LEGO.CollectAndBuild.RDS
{
    public class ConnectionChecker : MonoBehaviour
    {
        string testUrl = "https://config-api.example/prod/api/v1/applicationconfiguration";
        bool checking = false;

        public void SetCheckUrl(string serviceAddress)
        {
            testUrl = serviceAddress;
        }

        private IEnumerator checkInternetConnection(System.Action<bool> callback)
        {
            var www = UnityWebRequest.Get(testUrl);
			// After ten seconds the request counts as a network error and reports false.
			www.timeout = 10;

			yield return www.SendWebRequest();

            if (www.isHttpError || www.isNetworkError)
            {
                callback(false);
            }
            else
            {
                callback(true);

            }
            checking = false;
        }

        public void CheckConnectivity(System.Action<bool> callback)
        {
            if (!checking)
            {
                checking = true;
                StartCoroutine(checkInternetConnection(callback));               
            }           
        }
    }
}
