/*
 * Bootstraps the app from a start scene and routes incoming deep links. On start it shows a load
 * screen and waits two frames; if no deep link arrived, it either loads the Main scene or shows
 * the terms-of-use panel until the user accepts for the current app version. Deep links are
 * decoded from base64 JSON after the scheme separator and dispatched by their action name. When
 * DBIXIntegrationManager raises its exit event, build progress for the same payload is encoded
 * back into base64 JSON and opened on the payload's return scheme. The payload field is the flag
 * shared between OnDeeplink and the start and resume checks.
 */
using LEGO.CollectAndBuild.DeepLink;
using LEGO.DBIX;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace LEGO.CollectAndBuild
{
    public class GlobalAppManager : MonoBehaviour
    {
        public UnityDeeplinks unityDeeplinks;

        public GameObject loadScreen;
        /// <summary>
        /// Holds the last decoded deep link; OnDBIXExit reads its action, sku, model, path and
        /// return scheme to build the reply.
        /// </summary>
        PayloadVO payloadVo = new PayloadVO();
        public DBIXIntegrationManager dbixIntegrationManager;
        public IntegrationHubManager integrationHubManager;

        public string payload;

        /// <summary>
        /// Acceptance is stored under this prefix plus Application.version, so a new app version
        /// asks for acceptance again.
        /// </summary>
        string ACCEPT_KEY_PREFIX = "tosAccepted_";

        /// <summary>
        /// Maps a deep link action name to its handler; lookups are case-sensitive, so "Build"
        /// would not match "build".
        /// </summary>
        Dictionary<string, Action<PayloadVO>> actionProcessor;
        public GameObject termsOfUsePanel;        

        /// <summary>
        /// Stays true once set, so every resume after the first pause runs the deep link check; an
        /// unpause before any pause is ignored.
        /// </summary>
        bool wasPausedBefore = false;

        void Awake()
        {
            SetupActionProcessor();
            // Kept across scene loads so the deep link and exit subscriptions stay alive after the
            // Main scene replaces the start scene.
            DontDestroyOnLoad(gameObject);
            // Subscribing in Awake, ahead of Start's two-frame wait, lets a link delivered at
            // launch set payload before CheckForDeeplinkOnStart reads it.
            unityDeeplinks.OnDeeplink += OnDeeplink;
            DBIXIntegrationManager.OnDBIXExitEvent += OnDBIXExit;
        }

        private IEnumerator Start()
        {
            loadScreen.SetActive(true);        

            yield return StartCoroutine(CheckForDeeplinkOnStart());
        }

        void SetupActionProcessor()
        {
            // The guard makes repeated calls harmless; Dictionary.Add would otherwise throw on the
            // duplicate keys.
            if (actionProcessor == null)
            {
                actionProcessor = new Dictionary<string, Action<PayloadVO>>();
                actionProcessor.Add("build", ProcessBuildAction);
                actionProcessor.Add("add", ProcessAddModelAction);                
            }
        }

        void OnApplicationPause(bool paused)
        {
            if (paused == true)
            {
                wasPausedBefore = true;
            }

            if (paused == false && wasPausedBefore == true)
            {
                //Resuming App (coming back from background)
                StartCoroutine(CheckForDeeplinkOnAppResume());
            }
        }

        private void OnDeeplink(string deeplink)
        {            
            payload = deeplink;            
            // On a decode failure, payload is reset so the start or resume check treats it as no
            // deep link and continues normal startup.
            payloadVo = GetPayloadVO(deeplink);
            if (payloadVo == null)
            {
                Debug.Log("Invalid deeplink payload");
                payload = "";
                return;
            }            

            // Unknown actions clear payload, while known ones leave it set, so the pending start
            // or resume check sees a link and skips loading Main; ProcessAddModelAction clears it
            // itself, so an "add" link still lets Main load.
            if (actionProcessor.ContainsKey(payloadVo.action))
            {
                actionProcessor[payloadVo.action].Invoke(payloadVo);
            }
            else
            {
                payload = "";
            }
        }

        private void OnDBIXExit()
        {
            ResponsePayload responsePayload = new ResponsePayload();
            responsePayload.action = payloadVo.action;
            responsePayload.sku = payloadVo.sku;
            // Progress is looked up by the stored payload's sku, model and path; a null result is
            // reported back as success false with a message.
            PathProgress pathProgress = DBIXIntegrationManager.Instance.GetSubmodelBuildProgress(payloadVo.sku, payloadVo.model, payloadVo.path);
            if (pathProgress != null)
            {
                responsePayload.currentStep = pathProgress.savedStep;
                responsePayload.totalSteps = pathProgress.totalSteps;
                
                Debug.Log("CurrentStep: " + pathProgress.savedStep + " TotalSteps: " + pathProgress.totalSteps);
                responsePayload.success = true;
            }
            else
            {
                responsePayload.success = false;
                responsePayload.message = "Invalid model information";
            }
            

            // The response is serialised with JsonUtility, converted to ASCII bytes and
            // base64-encoded, then appended directly to returnURLScheme, so that scheme must end
            // exactly where the data should begin.
            var data = Convert.ToBase64String(Encoding.ASCII.GetBytes(JsonUtility.ToJson(responsePayload)));            
            var urlScheme = payloadVo.returnURLScheme + data;
            Debug.Log("***CALLING: " + urlScheme);
            Application.OpenURL(urlScheme);            
        }

        private PayloadVO GetPayloadVO(string deeplink)
        {                        
            var start = deeplink.IndexOf("://");
            if (start < 0)
            {
                return null;
            }

            var pos = start + 3;

            try
            {
                var json = Encoding.UTF8.GetString(Convert.FromBase64String(deeplink.Substring(pos)));            
                return JsonUtility.FromJson<PayloadVO>(json);
            }
            catch (FormatException)
            {
                // Invalid base64 lands here.
                return null;
            }
            catch (ArgumentException)
            {
                // Malformed JSON and other argument errors land here, so every decode failure maps
                // to null.
                return null;
            }
        }

        private void LoadMainScene()
        {
            Debug.Log("Loading Main Scene");
            // The gameObject check uses Unity's implicit bool, so an already destroyed manager is
            // skipped before the scene switch.
            if (integrationHubManager != null && integrationHubManager.gameObject)
            {
                Destroy(integrationHubManager.gameObject);
            }

            if (dbixIntegrationManager != null && dbixIntegrationManager.gameObject)
            {
                Destroy(dbixIntegrationManager.gameObject);
            }
            SceneManager.LoadScene("Main");
        }

        /// <summary>
        /// Checks if the term of use screen has already been accepted, else shows the term of use screen.
        /// </summary>
        private void CheckForPlatformAndContinue()
        {
            if (!HasAlreadyAccepted())
            {
                termsOfUsePanel.SetActive(true);
                var eventSystem = GameObject.FindObjectOfType<EventSystem>();
                if (eventSystem == null)
                {
                    Debug.Log("Add new Event System");
                    // Without an EventSystem the panel's buttons would receive no clicks, so one
                    // with a StandaloneInputModule is created when the scene has none.
                    var eventSystemGO = new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
                }
            }
            else
            {
                LoadMainScene();
            }
        }

        private IEnumerator DelayedLoadMainScene()
        {
            yield return new WaitForSeconds(0.5f);
            LoadMainScene();
        }

        /// <summary>
        /// Happens when the user selects to accept or deny the term of use. 
        /// If he accepts - go to accept & continue and save accept.
        /// If he denies we quit. 
        /// </summary>
        /// <param name="accept">Determines if accepted or not</param>
        public void AcceptOrDenyTOU(bool accept)
        {
            // Stopping by name cancels a load started by an earlier accept, so repeated accept
            // taps schedule only one scene load, 0.5 s after the last tap.
            StopCoroutine("DelayedLoadMainScene");

            if (accept)
            {
                termsOfUsePanel.SetActive(false);
                StoreAccepted();

                StartCoroutine("DelayedLoadMainScene");
            }
            else
            {
                Debug.Log("Quit");
                Application.Quit();
            }
        }

        public bool HasAlreadyAccepted()
        {
            // Only the presence of the key is checked, not its stored value.
            return PlayerPrefs.HasKey(ACCEPT_KEY_PREFIX + Application.version);
        }

        /// <summary>
        /// Store accepted in PlayerPrefs
        /// </summary>
        public void StoreAccepted()
        {
            PlayerPrefs.SetString(ACCEPT_KEY_PREFIX + Application.version, "1");
            PlayerPrefs.Save();
        }

        #region Deep Link Actions

        private void SimulateBuildAction()
        {
            payloadVo.action = "build";
            payloadVo.sku = "31089";
            payloadVo.model = "sm01";
            payloadVo.franchise = "";
            payloadVo.path = "Racer";
            payloadVo.returnURLScheme = "https://ReplaceHttpsUrlScheme/";
            ProcessBuildAction(payloadVo);
        }

        /// <summary>
        /// Process the Build action request
        /// </summary>
        /// <param name="payloadVo"></param>
        private void ProcessBuildAction(PayloadVO payloadVo)
        {
            DBIXIntegrationManager.Instance.StartDBIXFromUrlScheme(payloadVo.sku, payloadVo.franchise, payloadVo.model, payloadVo.path);
        }

        /// <summary>
        /// Process the AddModelToCollection action request
        /// </summary>
        /// <param name="payloadVo"></param>
        private void ProcessAddModelAction(PayloadVO payloadVo)
        {
            payload = "";
        }

        /// <summary>
        /// Opened by DeepLink/UniversalLink on Start
        /// </summary>        
        /// <returns></returns>
        private IEnumerator CheckForDeeplinkOnStart()
        {
            // Waits two frames so a deep link delivered at launch has time to set payload before
            // it is read.
            yield return null;
            yield return null;            

            if (string.IsNullOrEmpty(payload))
            {
                Debug.Log("No Deeplink");
                CheckForPlatformAndContinue();
            }
            else
            {
                // A link is being handled, so Main is not loaded here, and the payload is cleared
                // for later checks.
                payload = "";
                Debug.Log("Processing deeplink action");
            }
        }

        /// <summary>
        /// Opened by DeepLink/UniversalLink on Resume From Background
        /// </summary>        
        /// <returns></returns>
        private IEnumerator CheckForDeeplinkOnAppResume()
        {
            yield return null;
            yield return null;            

            if (string.IsNullOrEmpty(payload))
            {
                // With no link on resume, Main loads only when the start scene is the single
                // loaded scene and the terms panel is hidden; resuming from Main or during the
                // terms prompt does nothing.
                if (SceneManager.GetSceneByName("Start").IsValid()
                    && SceneManager.sceneCount == 1
                    && !termsOfUsePanel.activeSelf)
                {
                    LoadMainScene();
                }
            }
            else
            {
                payload = "";
                Debug.Log("Processing deeplink action");
            }
        }
        #endregion
    }
}
