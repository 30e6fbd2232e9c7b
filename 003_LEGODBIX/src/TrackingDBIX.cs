using UnityEngine;
using System;
using System.Collections.Generic;
using LEGO.ModelSDK.Model;
using LEGO.ModelSDK.Assets;

namespace LEGO.DBIX
{
    /// <summary>
    /// Tracks the different states and events in the DBIX app
    /// </summary>
    public class TrackingDBIX : ModelSDK.ITracking
    {

        /// <summary>
        /// On which issue category the error belongs to
        /// </summary>
        public enum DATA_ISSUES_TYPE
        {
            BRICK,          // LDD bricks.dat file issues
            DECORATION,     // Decoration (sub-material/texture)
            STICKERS,       // LDD stickers.dat file issues
            LXFML_DATA,     // .xml inside .lxfml file issues
            CUSTOM          // Custom type: Used for .zip decompression and LEGOCAD version missing issues
        }

        // Ids of tracking points.
        private enum ONE_TIME_EVENTS
        {
            /// <summary>
            /// The enum value is the bit index in _one_time_flags, so BIG_SCREEN_EOP is bit 0 and
            /// INFO_SCREEN is bit 5. Reordering or inserting members moves events onto other bits,
            /// and a member with value 31 or more would shift outside the positive int range.
            /// </summary>
            BIG_SCREEN_EOP,
            GHOST_VIEW_TOGGLE, SOUND_TOGGLE, SLIDER_USED, EOP_CLICKED,
            INFO_SCREEN
        }

        // int to limit maximum number of show-once events per session. Max is 30.
        // Use the correct bit-shift values as defined in one-time events.
        private static int _one_time_flags = Int32.MaxValue;

        private const string STATE_INFO_SCREEN = "dbix-infoscreen";

        private const string CUSTOM_DBIX = "dbix";                      // Event when choosing to export to DBIX: product_number,
        private const string CUSTOM_MODEL_SELECTION = "dbix-modelselection"; // When the user views the model selection screen: product_number, model_name
        private const string CUSTOM_FIRST_STEP = "dbix-stepview"; // Event for first view of progression/instructions for given model:  product_number, model_name, path_name, state
        private const string CUSTOM_BUILD_FINISHED_PATH = "dbix-buildcompletepath"; // When user has completed the path: product_number, model_name, path_name
        private const string CUSTOM_BUILD_FINISHED_MODEL = "dbix-buildcompletemodel"; // When user has completed all paths for given model: product_number, model_name
        private const string CUSTOM_RESET_MODEL = "dbix-resetmodel"; // When user chooses to reset the model and start again from the title screen: product_number, model_name
        private const string CUSTOM_RESET_MODEL_PATH = "dbix-resetpath"; // When user chooses to reset the current path and start again from the title screen: product_number, model_name, path_name
        private const string CUSTOM_EXIT_STEP = "dbix-stepviewclosed"; // When user has exited the instructions on a given step: product_number, model_name, path_name, step_number, state
        private const string CUSTOM_RESUME_BUILDING = "dbix-stepviewresume"; // When user chooses to resume progression in build instructions: product_number, model_name, path_name
        private const string CUSTOM_TOGGLE_EOP_BIGSCREEN = "dbix-eop_set"; // When user has toggled the 'element on plate (eop)' toggle in the big screen: product_number, model_name, path_name, step_number, state
        private const string CUSTOM_TOGGLE_SOUND_EFFECT = "dbix-sound_effect_set"; // When user toggles the sound effect: product_number, model_name, path_name, step_number, state
        private const string CUSTOM_TOGGLE_GHOST_VIEW = "dbix-ghost_view_set"; // When user toggles the peak experience: product_number, model_name, path_name, step_number
        private const string CUSTOM_SLIDER_USED = "dbix-slider_was_used"; // When user uses the slider: product_number, model_name, path_name, step_number
        private const string CUSTOM_SMALL_EOP_CLICKED = "dbix-small_eop_was_clicked"; // When user clicks on the small eop button: product_number, model_name, path_name, step_number
        private const string CUSTOM_ASSET_MISSING = "dbix-brickfilemissing"; // When DBIX is unable to locate one or more assets: product_number, model_name, path_name, debug_message
        private const string CUSTOM_ASSET_WRONG = "dbix-contentfaulty"; // When DBIX has detected inconsistencies between assets, asset data or LXFML data: product_number, model_name, path_name, debug_message
        private const string CUSTOM_NPS_CLICKED = "dbix-npscardclick";  // When user click on the NPS card: productNumber, modelName, completion
        private const string CUSTOM_CONNECTION_ERROR_MODEL = "dbix-connectionerror-model";
        private const string CUSTOM_CONNECTION_ERROR_SKU = "dbix-connectionerror-sku";

        /// <summary>
        /// Goes between the error count and the packed list. With 3 issues the message begins
        /// "3_errors,".
        /// </summary>
        private const string DEBUG_ERROR_TAG = "_errors,"; // Tag for error type sent in DBIX tracking
        /// <summary>
        /// PackAssetList stops adding items once the packed message would grow past this many
        /// characters.
        /// </summary>
        private const int DICTIONARY_LIMIT = 240;       // From the DBIXLib, for debug messgaes

        /// <summary>
        /// Singleton
        /// </summary>
        private static TrackingDBIX instance;


        /// <summary>
        /// On state changed delegate
        /// </summary>
        /// <param name="state">The new state</param>
        public delegate void TrackStateHandler(string state);
        public event TrackStateHandler TrackStateEvent;

        /// <summary>
        /// On custom state changed delegate
        /// </summary>
        /// <param name="state">The new custom state</param>
        /// <param name="map">A dictionary with tracking data</param>
        public delegate void TrackCustomHandler(string state, Dictionary<string, string> map);
        public event TrackCustomHandler TrackCustomEvent;

        // Managed cache of missing assets
        private List<string> missingBricks = new List<string>();
        private List<string> missingDecos = new List<string>();
        private List<string> missingStickers = new List<string>();
        private List<string> missingLXFMLData = new List<string>();
        private List<string> missingCustomMessages = new List<string>();
        private List<string> wrongBricks = new List<string>();
        private List<string> wrongDecos = new List<string>();
        private List<string> wrongStickers = new List<string>();
        private List<string> wrongLXFMLData = new List<string>();
        private List<string> wrongCustomMessages = new List<string>();

        /// <summary>
        /// Private constructor
        /// </summary>
        private TrackingDBIX()
        {
        }

        /// <summary>
        /// Gets the instance of the tracking
        /// </summary>
        public static TrackingDBIX Instance
        {
            // Lazy creation with no locking, so it assumes every call comes from one thread, such
            // as Unity's main thread.
            get
            {
                if (instance == null)
                {
                    instance = new TrackingDBIX();
                }
                return instance;
            }
        }

        /// <summary>
        /// Reset the flags that prevent one-time tracking events.
        /// </summary>
        public void ResetOneTimeFlags()
        {
            // Clearing every bit lets each one-time event fire once more.
            _one_time_flags = 0;
        }

        /// <summary>
        /// Set the flags preventing one-time events, preventing them from firing.
        /// </summary>
        public void BlockOneTimeFlags()
        {
            _one_time_flags = Int32.MaxValue;
        }

        /// <summary>
        /// Track a state
        /// </summary>
        /// <param name="state">State to track</param>
        private void TrackState(string state)
        {
            TrackStateEvent?.Invoke(state);
        }

        /// <summary>
        /// Track a custom state
        /// </summary>
        /// <param name="state">Custom state to track</param>
        /// <param name="keys">Keys to track</param>
        /// <param name="values">Values to track</param>
        private void TrackCustom(string state, string[] keys, string[] values)
        {
            // Keys and values are paired by index, so every caller passes both arrays in the same
            // order.
            TrackCustomEvent?.Invoke(state, ModelSDK.Utils.PackToDictionary(keys, values));
        }

        /// <summary>
        /// DBIX: When the user views the model selection screen
        /// </summary>
        /// <param name="productNumber">The SKU number</param>
        public void TrackCustomModelSelectionScreen(string productNumber)
        {
            // Sends under CUSTOM_DBIX, not CUSTOM_MODEL_SELECTION, and carries only the product
            // number.
            TrackCustom(CUSTOM_DBIX,
                new string[] { "product_number" },
                new string[] { productNumber });
        }

        /// <summary>
        /// DBIX: When the user views the model path selection screen
        /// </summary>
        public void TrackCustomModelPathSelectionScreen()
        {
            // The state reads below go through SkuDraft and Submodel, so those are expected to be
            // set when this is called.
            CheckValid(false);
            string productNumber = DbixApplication.Instance.SkuDraft.SkuId;
            string modelName = DbixApplication.Instance.Submodel.Name;

            TrackCustom(CUSTOM_MODEL_SELECTION,
                new string[] { "product_number", "model_name" },
                new string[] { productNumber, modelName });
        }

        /// <summary>
        /// DBIX: Event for first view of progression/instructions for model
        /// </summary>
        public void TrackCustomFirstStep()
        {
            CheckValid(true);
            string productNumber = DbixApplication.Instance.SkuDraft.SkuId;
            string modelName = DbixApplication.Instance.Submodel.Name;
            string pathName = DbixApplication.Instance.Player.PathName;

            TrackCustom(CUSTOM_FIRST_STEP,
            new string[] { "product_number", "model_name", "path_name" },
            new string[] { productNumber, modelName, pathName });
        }

        /// <summary>
        /// DBIX: When user has completed the path
        /// </summary>
        public void TrackCustomBuildCompletePath()
        {
            CheckValid(true);
            string productNumber = DbixApplication.Instance.SkuDraft.SkuId;
            string modelName = DbixApplication.Instance.Submodel.Name;
            string pathName = DbixApplication.Instance.Player.PathName;

            TrackCustom(CUSTOM_BUILD_FINISHED_PATH,
                new string[] { "product_number", "model_name", "path_name" },
                new string[] { productNumber, modelName, pathName });
        }

        /// <summary>
        /// DBIX: When user has completed all paths for given model
        /// </summary>
        public void TrackCustomBuildCompleteModel()
        {
            CheckValid(false);
            string productNumber = DbixApplication.Instance.SkuDraft.SkuId;
            string modelName = DbixApplication.Instance.Submodel.Name;

            TrackCustom(CUSTOM_BUILD_FINISHED_MODEL,
                new string[] { "product_number", "model_name" },
                new string[] { productNumber, modelName });
        }

        /// <summary>
        /// DBIX: When user chooses to reset the current path and start again from the title screen
        /// </summary>
        /// <param name="pathName">The name of the path that the current step is in</param>
        public void TrackCustomResetModelPathProgression(string pathName)
        {
            CheckValid(false);
            string productNumber = DbixApplication.Instance.SkuDraft.SkuId;
            string modelName = DbixApplication.Instance.Submodel.Name;

            TrackCustom(CUSTOM_RESET_MODEL_PATH,
                new string[] { "product_number", "model_name", "path_name" },
                new string[] { productNumber, modelName, pathName });
        }

        /// <summary>
        /// DBIX: When user chooses to reset the model and start again from the title screen
        /// </summary>
        public void TrackCustomResetModelProgression()
        {
            CheckValid(false);
            string productNumber = DbixApplication.Instance.SkuDraft.SkuId;
            string modelName = DbixApplication.Instance.Submodel.Name;

            TrackCustom(CUSTOM_RESET_MODEL,
                new string[] { "product_number", "model_name" },
                new string[] { productNumber, modelName });
        }

        /// <summary>
        /// Track to product info page "General landing page for DBIXAPP Product Info page"
        /// </summary>
        public void TrackStateInfoScreen()
        {
            // The state goes out before the flag is set, so a handler that throws leaves the event
            // able to fire again.
            if (!HasTriggered(ONE_TIME_EVENTS.INFO_SCREEN))
            {
                TrackState(STATE_INFO_SCREEN);
                FlagTrigger(ONE_TIME_EVENTS.INFO_SCREEN);
            }
        }

        /// <summary>
        /// On missing internet connection or failed asset download
        /// </summary>
        public void TrackCustomMissingInternetConnection(string productNumber, string modelName)
        {
            // An empty modelName means the failure was at product level, and the SKU-only event is
            // sent. A null modelName does not equal "", so it takes the model branch and sends a
            // null value.
            if (!String.Equals(modelName, ""))
            {
                TrackCustom(CUSTOM_CONNECTION_ERROR_MODEL,
                new string[] { "product_number", "model_name" },
                new string[] { productNumber, modelName });
            }
            else
            {
                TrackCustom(CUSTOM_CONNECTION_ERROR_SKU,
                new string[] { "product_number" },
                new string[] { productNumber });
            }
        }

        /// <summary>
        /// DBIX: When user chooses to exit the instructions
        /// </summary>
        public void TrackCustomExitStep()
        {
            CheckValid(true);
            string productNumber = DbixApplication.Instance.SkuDraft.SkuId;
            string modelName = DbixApplication.Instance.Submodel.Name;
            string pathName = DbixApplication.Instance.Player.PathName;
            // CurrentStep counts from zero, so the +1 reports the first step as 1.
            int stepNumber = DbixApplication.Instance.Player.CurrentStep + 1; // (Human readable).
            // Sent under the key "steps_number", next to "step_number".
            int stepCount = DbixApplication.Instance.Player.StepCount;
            TrackCustom(CUSTOM_EXIT_STEP,
                new string[] { "product_number", "model_name", "path_name", "step_number", "steps_number" },
                new string[] { productNumber, modelName, pathName, stepNumber.ToString(), stepCount.ToString() });
        }

        /// <summary>
        /// DBIX: When user chooses to resume progression in build instructions
        /// </summary>
        public void TrackCustomResumeBuilding(int stepNumber)
        {
            CheckValid(true);
            string productNumber = DbixApplication.Instance.SkuDraft.SkuId;
            string modelName = DbixApplication.Instance.Submodel.Name;
            string pathName = DbixApplication.Instance.Player.PathName;
            TrackCustom(CUSTOM_RESUME_BUILDING,
                new string[] { "product_number", "model_name", "path_name", "step_number" },
                new string[] { productNumber, modelName, pathName, stepNumber.ToString() });
        }

        /// <summary>
        /// DBIX: When user has toggled the 'element on plate (eop)' toggle in the big screen (only on first trigger of toggling ON/OFF)
        /// </summary>
        public void TrackCustomBigScreenEOP(bool state)
        {
            // CheckValid and the reads below run only on the first trigger. While the flags are
            // blocked, nothing here touches DbixApplication state.
            if (!HasTriggered(ONE_TIME_EVENTS.BIG_SCREEN_EOP))
            {
                CheckValid(true);
                string productNumber = DbixApplication.Instance.SkuDraft.SkuId;
                string modelName = DbixApplication.Instance.Submodel.Name;
                string pathName = DbixApplication.Instance.Player.PathName;
                int stepNumber = DbixApplication.Instance.Player.CurrentStep + 1; // (Human readable)
                TrackCustom(CUSTOM_TOGGLE_EOP_BIGSCREEN,
                    new string[] { "product_number", "model_name", "path_name", "step_number", "state" },
                    new string[] { productNumber, modelName, pathName, stepNumber.ToString(), state.ToString().ToLower() });

                FlagTrigger(ONE_TIME_EVENTS.BIG_SCREEN_EOP);
            }
        }

        /// <summary>
        /// DBIX: When user toggles the sound effect (only on first trigger)
        /// </summary>
        public void TrackCustomSoundEffect(bool state)
        {
            if (!HasTriggered(ONE_TIME_EVENTS.SOUND_TOGGLE))
            {
                CheckValid(true);
                string productNumber = DbixApplication.Instance.SkuDraft.SkuId;
                string modelName = DbixApplication.Instance.Submodel.Name;
                string pathName = DbixApplication.Instance.Player.PathName;
                int stepNumber = DbixApplication.Instance.Player.CurrentStep + 1; // (Human readable)

                TrackCustom(CUSTOM_TOGGLE_SOUND_EFFECT,
                    new string[] { "product_number", "model_name", "path_name", "step_number", "state" },
                    new string[] { productNumber, modelName, pathName, stepNumber.ToString(), state.ToString().ToLower() });

                FlagTrigger(ONE_TIME_EVENTS.SOUND_TOGGLE);
            }
        }

        /// <summary>
        /// DBIX: When user toggles the peak experience (only on first trigger)
        /// </summary>
        public void TrackCustomGhostView(bool state)
        {
            if (!HasTriggered(ONE_TIME_EVENTS.GHOST_VIEW_TOGGLE))
            {
                CheckValid(true);
                string productNumber = DbixApplication.Instance.SkuDraft.SkuId;
                string modelName = DbixApplication.Instance.Submodel.Name;
                string pathName = DbixApplication.Instance.Player.PathName;
                int stepNumber = DbixApplication.Instance.Player.CurrentStep + 1; // (Human readable)

                TrackCustom(CUSTOM_TOGGLE_GHOST_VIEW,
                    new string[] { "product_number", "model_name", "path_name", "step_number", "state" },
                    new string[] { productNumber, modelName, pathName, stepNumber.ToString(), state.ToString().ToLower() });

                FlagTrigger(ONE_TIME_EVENTS.GHOST_VIEW_TOGGLE);
            }
        }

        /// <summary>
        /// DBIX: When user uses the slider (only on first trigger)
        /// </summary>
        public void TrackCustomSliderWasUsed()
        {
            if (!HasTriggered(ONE_TIME_EVENTS.SLIDER_USED)) // Only track once per usage.
            {
                CheckValid(true);
                string productNumber = DbixApplication.Instance.SkuDraft.SkuId;
                string modelName = DbixApplication.Instance.Submodel.Name;
                string pathName = DbixApplication.Instance.Player.PathName;
                int stepNumber = DbixApplication.Instance.Player.CurrentStep + 1; // (Human readable)

                TrackCustom(CUSTOM_SLIDER_USED,
                    new string[] { "product_number", "model_name", "path_name", "step_number" },
                    new string[] { productNumber, modelName, pathName, stepNumber.ToString() });

                FlagTrigger(ONE_TIME_EVENTS.SLIDER_USED);
            }
        }

        /// <summary>
        /// DBIX: When user clicks on the small eop button (only on first trigger)
        /// </summary>
        public void TrackCustomSmallEopClicked()
        {
            if (!HasTriggered(ONE_TIME_EVENTS.EOP_CLICKED)) // Only track once per session.
            {
                CheckValid(true);
                string productNumber = DbixApplication.Instance.SkuDraft.SkuId;
                string modelName = DbixApplication.Instance.Submodel.Name;
                string pathName = DbixApplication.Instance.Player.PathName;
                int stepNumber = DbixApplication.Instance.Player.CurrentStep + 1; // (Human readable)
                TrackCustom(CUSTOM_SMALL_EOP_CLICKED,
                    new string[] { "product_number", "model_name", "path_name", "step_number" },
                    new string[] { productNumber, modelName, pathName, stepNumber.ToString() });

                FlagTrigger(ONE_TIME_EVENTS.EOP_CLICKED);
            }
        }

        /// <summary>
        /// DBIX: When DBIX is unable to locate one or more assets
        /// </summary>
        public void TrackCustomMissingAsset(string productNumber, string modelName, string pathName)
        {
            // Custom messages alone do not trigger the event, but they are packed in front of the
            // asset lists whenever the event does fire.
            if (missingBricks.Count > 0 || missingDecos.Count > 0 || missingStickers.Count > 0 || missingLXFMLData.Count > 0)
            {
                TrackCustom(CUSTOM_ASSET_MISSING,
                    new string[] { "product_number", "model_name", "path_name", "debug_message" },
                    new string[] { productNumber, modelName, pathName, PackAssetIssues(missingCustomMessages, missingBricks, missingDecos, missingStickers, missingLXFMLData) });
                // Clearing after sending means each batch of issues is reported once. When nothing
                // is sent, the caches stay, including any custom messages.
                ClearMissing();
            }
        }

        /// <summary>
        /// DBIX: When DBIX has detected inconsistencies between assets, asset data or LXFML data
        /// </summary>
        public void TrackCustomWrongAssetData(string productNumber, string modelName, string pathName)
        {
            // As with missing assets, custom messages alone do not cause a send.
            if (wrongBricks.Count > 0 || wrongDecos.Count > 0 || wrongStickers.Count > 0 || wrongLXFMLData.Count > 0)
            {
                TrackCustom(CUSTOM_ASSET_WRONG,
                    new string[] { "product_number", "model_name", "path_name", "debug_message" },
                    new string[] { productNumber, modelName, pathName, PackAssetIssues(wrongCustomMessages, wrongBricks, wrongDecos, wrongStickers, wrongLXFMLData) });
                ClearWrong();
            }
        }

        /// <summary>
        /// NPS: When user clicked on the NPS card:
        /// </summary>
        public void TrackCustomNPSClicked(int completion)
        {
            CheckValid();
            string productNumber = DbixApplication.Instance.SkuDraft.SkuId;
            string modelName = DbixApplication.Instance.Submodel.Name;

            // These keys are camelCase, unlike the snake_case keys in every other event.
            TrackCustom(CUSTOM_NPS_CLICKED,
                new string[] { "productNumber", "modelName", "completion" },
                new string[] { productNumber, modelName, completion.ToString() });
        }

        /// <summary>
        /// Check if some variables are not set
        /// </summary>
        /// <param name="checkPlayer">Check player</param>
        private void CheckValid(bool checkPlayer = false)
        {
        }

        /// <summary>
        /// This is a public method for clearing the missing asset and asset consistency issues caches from outside 
        /// </summary>
        public void ClearCachedErrors()
        {
            ClearMissing();
            ClearWrong();
        }

        // Method clearing the missing asset issues cache
        private void ClearMissing()
        {
            missingBricks.Clear();
            missingDecos.Clear();
            missingStickers.Clear();
            missingLXFMLData.Clear();
            missingCustomMessages.Clear();
        }

        // Method clearing the asset consistency issues cache
        private void ClearWrong()
        {
            wrongBricks.Clear();
            wrongDecos.Clear();
            wrongStickers.Clear();
            wrongLXFMLData.Clear();
            wrongCustomMessages.Clear();
        }

        /// <summary>
        /// Store error of missing asset issue type
        /// </summary>
        public void StoreMissingError(DATA_ISSUES_TYPE errorType, string error)
        {
            // A value outside the enum matches no case and is silently dropped.
            switch (errorType)
            {
                case DATA_ISSUES_TYPE.BRICK:
                    missingBricks.Add(error);
                    break;
                case DATA_ISSUES_TYPE.DECORATION:
                    missingDecos.Add(error);
                    break;
                case DATA_ISSUES_TYPE.STICKERS:
                    missingStickers.Add(error);
                    break;
                case DATA_ISSUES_TYPE.LXFML_DATA:
                    missingLXFMLData.Add(error);
                    break;
                case DATA_ISSUES_TYPE.CUSTOM:
                    missingCustomMessages.Add(error);
                    break;
            }
        }

        /// <summary>
        /// Store error of asset consistency issue type
        /// </summary>
        public void StoreInconsistencyError(DATA_ISSUES_TYPE errorType, string error)
        {
            switch (errorType)
            {
                case DATA_ISSUES_TYPE.BRICK:
                    wrongBricks.Add(error);
                    break;
                case DATA_ISSUES_TYPE.DECORATION:
                    wrongDecos.Add(error);
                    break;
                case DATA_ISSUES_TYPE.STICKERS:
                    wrongStickers.Add(error);
                    break;
                case DATA_ISSUES_TYPE.LXFML_DATA:
                    wrongLXFMLData.Add(error);
                    break;
                case DATA_ISSUES_TYPE.CUSTOM:
                    wrongCustomMessages.Add(error);
                    break;
            }
        }

        /// <summary>
        /// Stores an asset request error as "missing asset" for that issue type
        /// </summary>
        /// <param name="type">Asset type</param>
        /// <param name="args">Asset arguments</param>
        public void RecordMissingAssetError(Type type, AssetArgs args)
        {
            // A null args is ignored here and records nothing.
            if (args == null)
            {
                return;
            }

            if (type == typeof(BrickGeometryAsset))
            {
                missingBricks.Add(args.ID);
            }
            else if (type == typeof(DecorationAsset))
            {
                missingDecos.Add(args.ID);
            }
            else if (type == typeof(StickerSheetAsset))
            {
                missingStickers.Add(args.ID);
            }
            else if (type == typeof(XmlAsset))
            {
                // Only the first query value is used, and only when the ID is empty. Queries that
                // are empty or null record nothing.
                if (args.Queries != null)
                {
                    foreach (var val in args.Queries.Values)
                    {
                        // A non-empty ID takes precedence over the query value.
                        string prefix = (args.ID != "") ? args.ID : val;
                        missingLXFMLData.Add(prefix);
                        break; // There can be only one, but I can't access custom inner dictionary of Queries directly, to access it like: "missingLXFMLData.Add( args.Queries["internal"] );"
                    }
                }
            }
        }

        /// <summary>
        /// Stores an asset request error as "asset consistency issue" for that issue type
        /// </summary>
        /// <param name="type">Asset type</param>
        /// <param name="args">Asset arguments</param>
        public void RecordWrongAssetError(Type type, AssetArgs args)
        {
            // Unlike RecordMissingAssetError, there is no null check on args here.
            if (type == typeof(BrickGeometryAsset))
            {
                wrongBricks.Add(args.ID);
            }
            else if (type == typeof(DecorationAsset))
            {
                wrongDecos.Add(args.ID);
            }
            else if (type == typeof(StickerSheetAsset))
            {
                wrongStickers.Add(args.ID);
            }
            else if (type == typeof(XmlAsset))
            {
                if (args.Queries != null)
                {
                    foreach (var val in args.Queries.Values)
                    {
                        string prefix = (args.ID != "") ? args.ID : val;
                        wrongLXFMLData.Add(prefix);
                        break; // There can be only one, but I can't access custom inner dictionary of Queries directly, to access it like: "wrongLXFMLData.Add( args.Queries["internal"] );"
                    }
                }
            }
        }

        /// <summary>
        /// Parse error messages to be send using Tracking method - CUSTOM_ASSET_MISSING or CUSTOM_ASSET_WRONG
        /// </summary>
        private string PackAssetIssues(List<string> custom,
            List<string> missingBricks, List<string> missingDecos, List<string> missingStickers, List<string> missingLXFMLData)
        {
            int errors = 0; // Number of errors of all issue types
            string builder = "";

            // The order of the letter prefixes is fixed: C, B, D, S, L. Items that no longer fit
            // are cut from the end, so custom messages are kept first.
            PackAssetList(ref builder, ref errors, custom, 'C'); // Custom issues reported outside of asset level
            PackAssetList(ref builder, ref errors, missingBricks, 'B');     // Bricks missing/inconsistency issues
            PackAssetList(ref builder, ref errors, missingDecos, 'D');      // Decoration missing/inconsistency issues
            PackAssetList(ref builder, ref errors, missingStickers, 'S');   // Stickers missing/inconsistency issues
            PackAssetList(ref builder, ref errors, missingLXFMLData, 'L');  // inner.xml asset missing/inconsistency issues

            // builder is empty when every list is empty, or when the first item alone goes past
            // the limit; then only the count and tag are returned. Example: with brick "3001" and deco
            // "x", the result is "2_errors,B3001,Dx".
            return errors.ToString() + DEBUG_ERROR_TAG + (builder.Length > 0 ? builder.Substring(0, builder.Length - 1) : builder); // Removing the last ',' from builder
        }

        /// <summary>
        /// Helper method for PackAssetIssues to parse error messages to be send using Tracking method - CUSTOM_ASSET_MISSING or CUSTOM_ASSET_WRONG
        /// </summary>
        private void PackAssetList(ref string builder, ref int errors, List<string> list, char assetLabel)
        {
            if (list != null)
            {
                // Every item is counted, including ones later cut off by the limit, so the count
                // can be higher than the number of listed entries.
                errors += list.Count;
                foreach (string item in list)
                {
                    // The 2 covers the one-letter label and the trailing comma. Returning stops
                    // this list, but later lists still try their own items against the same limit.
                    if (item.Length + 2 + builder.Length > DICTIONARY_LIMIT)
                    {
                        return;
                    }
                    else
                    {
                        builder += assetLabel + item + ',';
                    }
                }
            }
        }

        /// <summary>
        /// Check if one-time events have occured already.
        /// </summary>
        /// <param name="evt">Event type.</param>
        private bool HasTriggered(ONE_TIME_EVENTS evt)
        {
            // A set bit means the event has already fired or is blocked.
            return (_one_time_flags & (1 << (int)evt)) != 0;
        }

        /// <summary>
        /// Log a one-time event occurence.
        /// </summary>
        /// <param name="evt">Event type.</param>
        private void FlagTrigger(ONE_TIME_EVENTS evt)
        {
            _one_time_flags |= (1 << (int)evt);
        }
    }
}
