/*
 * Forwards analytics calls from the app to an injected ITrackingService; while no service is set,
 * every call is dropped. Navigation states are colon-joined strings such as "product:<sku>".
 * Custom events go through TrackCustom, which can suppress repeats per session by event name.
 * Favourite toggles are debounced: each sku keeps only its latest data and is sent once two
 * seconds pass without a new toggle. Update checks for such events about once a second.
 */
using LEGO.Tracking;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    /// <summary>
    /// IntegrationHubTracking
    /// Main Tracking Class
    /// </summary>
    public class IntegrationHubTracking : MonoBehaviour
    {
        /// <summary>
        /// One pending debounced event: lastEventTime is the realtimeSinceStartup of its latest
        /// update, and eventDict holds the most recent parameters.
        /// </summary>
        private class DelayedEventData
        {
            public float lastEventTime;
            public string eventName = "";
            public Dictionary<string, string> eventDict = new Dictionary<string, string>();

            public DelayedEventData(float time, string name, Dictionary<string, string> dict)
            {
                this.lastEventTime = time;
                this.eventName = name;
                this.eventDict = dict;
            }
        }

        /// <summary>
        /// Must be assigned through TrackingService from outside; until then the Track methods send
        /// nothing.
        /// </summary>
        protected ITrackingService trackingService;

        /// <summary>
        /// Cached singleton, set by the first Awake or by a scene search on the first Instance
        /// access.
        /// </summary>
        private static IntegrationHubTracking instance;

        private const string STATE_SETTINGS = "settings";
        private const string STATE_SCAN = "scan";
        private const string STATE_MY_SETS = "mySets";
        private const string VERSION = "version";
        private const string STATE_PRODUCT = "product";
        private const string STATE_PDF_INSTRUCTIONS = "pdfInstructions";
        private const string STATE_PDF_INSTRUCTIONS_BOOKLET = "booklet";
        private const string STATE_BUILDING_IDEAS = "buildingIdeas";
        private const string STATE_CATALOG = "catalog";
        private const string STATE_THEME = "theme";
        private const string STATE_CATALOG_PRODUCT = "catalogProduct";

        private const string CUSTOM_SOUND_TOGGLED = "soundToggled";
        private const string CUSTOM_LANGUAGE_TOGGLED = "languageToggled";
        private const string CUSTOM_BUILDING_IDEAS_NAVIGATED_SWIPE = "buildingIdeas:navigated:Swipe";
        private const string CUSTOM_BUILDING_IDEAS_NAVIGATED_BUTTON = "buildingIdeas:navigated:Button";
        private const string CUSTOM_IMAGE_NAVIGATION_BUTTON = "imageNavigation:Button";
        private const string CUSTOM_IMAGE_NAVIGATION_SWIPE = "imageNavigation:Swipe";
        private const string CUSTOM_ADD_PRODUCT = "addProduct";
        private const string CUSTOM_REMOVE_PRODUCT = "removeProduct";
        private const string CUSTOM_FAVORITE = "favorite";
        private const string CUSTOM_PARAM_NEW_STATE = "newState";
        private const string CUSTOM_PARAM_NEW_LOCALE = "newLocale";
        private const string CUSTOM_PARAM_TOTAL_ITEMS_IN_COLLECTION = "totalItemsInCollection";
        private const string CUSTOM_PARAM_ADDED_SKU = "addedSKU";
        private const string CUSTOM_PARAM_REMOVED_SKU = "removedSKU";
        private const string CUSTOM_PARAM_TOTAL_ITEMS = "totalItems";
        private const string CUSTOM_PARAM_ACTION = "action";
        private const string CUSTOM_PARAM_ADD = "add";
        private const string CUSTOM_PARAM_REMOVE = "remove";

        /// <summary>
        /// Time of the last scan of pending events, in realtimeSinceStartup seconds.
        /// </summary>
        private float lastDelayedTrackingCheck = 0f;
        /// <summary>
        /// Example: toggles at 10.0 s and 11.5 s push lastEventTime to 11.5, so the event goes out
        /// on the first check at or after 13.5 s, up to about one check interval later.
        /// </summary>
        private float DELAYED_TRACKING_WAIT_TIME = 2f;
        private float DELAYED_TRACKING_CHECK_INTERVAL = 1f;
        /// <summary>
        /// Names of once-per-session events already seen, held in memory for the lifetime of this
        /// component.
        /// </summary>
        private List<string> trackedEvents = new List<string>();
        private Dictionary<string, DelayedEventData> delayedTrackedEvents = new Dictionary<string, DelayedEventData>();
        /// <summary>
        /// Keys are collected here and removed after the loop, because removing from a Dictionary
        /// while enumerating its Keys throws.
        /// </summary>
        private List<string> delayedTrackedEventsToDelete = new List<string>();

        private IntegrationHubTracking()
        {
        }

        /// <summary>
        /// Singleton Access Property
        /// </summary>
        public static IntegrationHubTracking Instance
        {
            get
            {
                if (instance == null)
                {
                    // Searches the loaded scenes only while nothing is cached; the result may
                    // still be null if no such component exists.
                    instance = FindObjectOfType<IntegrationHubTracking>();
                }
                return instance;
            }
        }

        void Awake()
        {
            // A second component leaves the singleton unchanged and stays alive, but is not
            // reachable through Instance.
            if (instance == null)
            {
                instance = this;
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Property for setting the tracking service.
        /// </summary>
        public ITrackingService TrackingService
        {
            get
            {
                return trackingService;
            }
            set
            {
                trackingService = value;
            }
        }

        void Update()
        {
            ProcessDelayedEvents();
        }

        public void TrackStateSettings()
        {
            TrackState(STATE_SETTINGS);
        }

        public void TrackStateScan()
        {
            TrackState(STATE_SCAN);
        }

        public void TrackStateMySets()
        {
            TrackState(STATE_MY_SETS);
        }

        public void TrackStateVersion()
        {
            TrackState(VERSION);
        }

        public void TrackStateProduct(string skuNumber)
        {
            TrackState(STATE_PRODUCT + ":" + skuNumber);
        }

        public void TrackStatePdfInstructions(string skuNumber)
        {
            TrackState(STATE_PDF_INSTRUCTIONS + ":" + skuNumber);
        }
        public void TrackStatePdfInstructionsBooklet(string skuNumber, int bookletNumber)
        {
            // Example: sku "1234" and booklet 2 give "pdfInstructions:1234:booklet:2".
            TrackState(STATE_PDF_INSTRUCTIONS + ":" + skuNumber + ":" + STATE_PDF_INSTRUCTIONS_BOOKLET + ":" + bookletNumber.ToString());
        }
        public void TrackStateBuildingIdeas(string skuNumber, int buildingIdeasNumber)
        {
            // Uses the product prefix, for example "product:1234:buildingIdeas:3".
            TrackState(STATE_PRODUCT + ":" + skuNumber + ":" + STATE_BUILDING_IDEAS + ":" + buildingIdeasNumber.ToString());
        }

        public void TrackStateCatalog()
        {
            TrackState(STATE_CATALOG);
        }

        public void TrackStateTheme(string theme)
        {
            TrackState(STATE_THEME + ":" + theme);
        }

        public void TrackStateCatalogProduct(string skuNumber)
        {
            TrackState(STATE_CATALOG_PRODUCT + ":" + skuNumber);
        }

        public void TrackCustomSoundToggled(bool soundOn, bool oncePerSession = true)
        {
            // Once-per-session suppression is keyed on the event name only, so after the first
            // toggle, later toggles with a different newState are not sent.
            TrackCustom(CUSTOM_SOUND_TOGGLED, CreateDictionary(CUSTOM_PARAM_NEW_STATE, soundOn.ToString()), oncePerSession);
        }

        public void TrackCustomLanguageToggled(string locale, bool oncePerSession = true)
        {
            TrackCustom(CUSTOM_LANGUAGE_TOGGLED, CreateDictionary(CUSTOM_PARAM_NEW_LOCALE, locale), oncePerSession);
        }

        public void TrackCustomBuildingIdeasNavigatedSwipe()
        {
            // CreateDictionary with an empty key returns an empty dictionary, so these events
            // carry no parameters.
            TrackCustom(CUSTOM_BUILDING_IDEAS_NAVIGATED_SWIPE, CreateDictionary("",""), true);
        }

        public void TrackCustomBuildingIdeasNavigatedButton()
        {
            TrackCustom(CUSTOM_BUILDING_IDEAS_NAVIGATED_BUTTON, CreateDictionary("", ""), true);
        }

        public void TrackCustomImageNavigationButton()
        {
            TrackCustom(CUSTOM_IMAGE_NAVIGATION_BUTTON, CreateDictionary("", ""), true);
        }

        public void TrackCustomImageNavigationSwipe()
        {
            TrackCustom(CUSTOM_IMAGE_NAVIGATION_SWIPE, CreateDictionary("", ""), true);
        }

        public void TrackCustomAddProduct(string skuNumber, int totalItemsInCollection)
        {
            // Keys and values pair by position; this overload has no once-per-session flag, so
            // every add is sent.
            TrackCustom(CUSTOM_ADD_PRODUCT, CreateDictionary(new string[] { CUSTOM_PARAM_TOTAL_ITEMS_IN_COLLECTION, CUSTOM_PARAM_ADDED_SKU }, new string[] { totalItemsInCollection.ToString(), skuNumber }));
        }

        public void TrackCustomRemoveProduct(string skuNumber, int totalItemsInCollection)
        {
            TrackCustom(CUSTOM_REMOVE_PRODUCT, CreateDictionary(new string[] { CUSTOM_PARAM_TOTAL_ITEMS_IN_COLLECTION, CUSTOM_PARAM_REMOVED_SKU }, new string[] { totalItemsInCollection.ToString(), skuNumber }));
        }

        public void TrackCustomFavorite(bool favorite, string skuNumber, int totalItemsInFavorites, bool delayedTracking = true)
        {
            // The remove case also puts the sku under the addedSKU key; the action value tells add
            // from remove.
            var dict = CreateDictionary(new string[] { CUSTOM_PARAM_TOTAL_ITEMS, CUSTOM_PARAM_ADDED_SKU, CUSTOM_PARAM_ACTION }, new string[] { totalItemsInFavorites.ToString(), skuNumber, favorite ? CUSTOM_PARAM_ADD : CUSTOM_PARAM_REMOVE });
            if (delayedTracking)
            {
                // The debounce key is per sku, so rapid toggles on one product collapse into one
                // event with the final state, while different products are tracked separately.
                AddOrUpdateDelayedEvent("favorite_" + skuNumber, CUSTOM_FAVORITE, dict);
            }
            else
            {
                TrackCustom(CUSTOM_FAVORITE, dict);
            }
        }

        private void AddOrUpdateDelayedEvent(string eventKey, string customEventName, Dictionary<string, string> dict)
        {
            if (!delayedTrackedEvents.ContainsKey(eventKey))
            {
                delayedTrackedEvents.Add(eventKey, new DelayedEventData(Time.realtimeSinceStartup, customEventName, dict));
            }
            else
            {
                // Re-toggling restarts the wait and replaces the parameters; the event name stays
                // as first stored.
                delayedTrackedEvents[eventKey].lastEventTime = Time.realtimeSinceStartup;
                delayedTrackedEvents[eventKey].eventDict = dict;
            }
        }

        private void ProcessDelayedEvents()
        {
            // Throttles the scan to once per check interval using unscaled real time, so it also
            // runs while Time.timeScale is zero.
            if (Time.realtimeSinceStartup - lastDelayedTrackingCheck >= DELAYED_TRACKING_CHECK_INTERVAL)
            {
                foreach (var eventKey in delayedTrackedEvents.Keys)
                {
                    if (Time.realtimeSinceStartup - delayedTrackedEvents[eventKey].lastEventTime >= DELAYED_TRACKING_WAIT_TIME)
                    {
                        // Sent through the overload without once-per-session handling, so each
                        // debounced burst produces its own event.
                        TrackCustom(delayedTrackedEvents[eventKey].eventName, delayedTrackedEvents[eventKey].eventDict);
                        if (!delayedTrackedEventsToDelete.Contains(eventKey))
                        {
                            delayedTrackedEventsToDelete.Add(eventKey);
                        }
                    }
                }

                foreach (var item in delayedTrackedEventsToDelete)
                {
                    if (delayedTrackedEvents.ContainsKey(item))
                    {
                        delayedTrackedEvents.Remove(item);
                    }
                }
                delayedTrackedEventsToDelete.Clear();

                lastDelayedTrackingCheck = Time.realtimeSinceStartup;
            }
        }

        /// <summary>
        /// Track a state as a string.
        /// </summary>
        public void TrackState(string stateName)
        {
            if (trackingService != null)
            {
                trackingService.TrackNavigation(stateName);
            }
        }

        /// <summary>
        /// Track a custom event as a packet.
        /// </summary>
        public void TrackCustom(string stateName, Dictionary<string, string> dict, bool oncePerSession = false)
        {
            if (oncePerSession)
            {
                // The name is recorded before the service check, so a once-per-session event
                // raised while no service is set is not sent again later in the session.
                if (trackedEvents.Contains(stateName))
                {
                    return;
                }
                trackedEvents.Add(stateName);
            }
            
            if (trackingService != null)
            {
                trackingService.TrackCustom(stateName, dict);
            }
        }

        /// <summary>
        /// Has no once-per-session suppression; mismatched or null arrays produce an empty
        /// dictionary and a warning.
        /// </summary>
        public void TrackCustom(string stateName, string[] keys, string[] values)
        {
            Dictionary<string, string> dict = CreateDictionary(keys, values);

            if (trackingService != null)
            {
                trackingService.TrackCustom(stateName, dict);
            }
        }

        public void TrackCustom(string stateName, Dictionary<string, string> dict)
        {
            if (trackingService != null)
            {
                trackingService.TrackCustom(stateName, dict);
            }
        }

        /// <summary>
        /// Formats entries as "key:value;" pairs, for example a=1 and b=2 give "a:1;b:2;"; a null
        /// dictionary yields an empty string.
        /// </summary>
        private string DictionaryToString(Dictionary<string, string> dict)
        {
            string dictStr = "";
            if (dict != null)
            {
                foreach (var item in dict)
                {
                    dictStr += item.Key + ":" + item.Value + ";";
                }
            }

            return dictStr;
        }


        private Dictionary<string, string> CreateDictionary(string[] keys, string[] values)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // Null or unequal-length arrays give an empty dictionary and a warning rather than a
            // partial one; duplicate keys make Dictionary.Add throw.
            if ((keys != null) && (values != null) && (keys.Length == values.Length))
            {
                for (int i = 0, iMax = keys.Length; i < iMax; i++)
                {
                    dictionary.Add(keys[i], values[i]);
                }
            }
            else
            {
                Debug.LogWarning("Invalid dictionary data");
            }
            return dictionary;
        }

        private Dictionary<string, string> CreateDictionary(string key, string value)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            // A null or empty key yields an empty dictionary, which is how parameterless events
            // are built.
            if (!string.IsNullOrEmpty(key))
            {
                dictionary.Add(key, value);
            }

            return dictionary;
        }
    }
}
