/*
 * Unity service that builds models from order objects once its ModelGenerator has initialised.
 * CreateInstance instantiates the generator prefab, whose Awake registers OnBaseInit first, so the
 * shared static state is set before the caller's callback runs. PlaceModelOrder only proceeds
 * after a successful init, picks either a full model or a sub-build draft, and hands results back
 * through the order's callbacks.
 */
using System;
using LEGO.DBILib;
using LEGO.ModelSDK.Assets;
using UnityEngine;

namespace LEGO.ModelSDK
{    
    [RequireComponent(typeof(ModelGenerator))]
    public class ModelGeneratorService : MonoBehaviour
    {
        public class ModelOrder
        {
            public string Url;
            public string SkuId = "";
            public string VxId = "";
            public bool InterruptModelOnFail = true;
            public LoadMethod Method;
            public Action<GameObject, ModelErrorLoadCode> FinishedModelCallback;
            public Action<Model.ModelDraft> FinishedDraftCallback;
            public bool BuildCollisionVolumes;
            public string Lxfml;
            public SubBuild SubBuild;
        }
        
        public enum ServiceState
        {
            Awake,
            InitSuccess,
            InitFail
        }

        private Action<bool> _onBaseInitialized;
        public ModelGenerator ModelGenerator { get; private set; }
        private const string GENERATOR_PREFAB = "ModelSDK/LEGOModelGenerator";
        /// <summary>
        /// Static, so it is shared by every instance and is not reset when one is destroyed.
        /// </summary>
        private static ServiceState _state = ServiceState.Awake;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            ModelGenerator = GetComponent<ModelGenerator>();
            _onBaseInitialized += OnBaseInit;
        }

        public static ModelGeneratorService CreateInstance(ModelGeneratorConfiguration config, Action<bool> initSuccess)
        {
            config.OfflineConfigPath = config.OfflineConfigPath ?? "Base_ExampleConfig";
            var go = Instantiate(Resources.Load<GameObject>(GENERATOR_PREFAB)); 
            var service = go.GetComponent<ModelGeneratorService>();
            service._onBaseInitialized += initSuccess;
            // The combined delegate is captured at this point, so handlers added after this call
            // are not passed to Initialize.
            service.ModelGenerator.Initialize(config, service._onBaseInitialized);
            return service;
        }
        
        private void OnBaseInit(bool success)
        {
            _state = success ? ServiceState.InitSuccess : ServiceState.InitFail;
        }

        public void PlaceModelOrder(ModelOrder order)
        {
            // Before a successful init, orders are only logged as a warning and dropped; no
            // callback runs.
            if (_state == ServiceState.InitSuccess)
            {
                var draft =
                    order.SubBuild == null
                        ? ModelGenerator.MakeModel(order.Method, order.Lxfml, order.Url, order.SkuId, order.VxId,
                            order.InterruptModelOnFail)
                        : ModelGenerator.MakeSubbuildModel(order.SubBuild);
                
                ModelGenerator.DownloadAndBuildModel(draft, (result, errorCode) =>
                {
                    if (errorCode != ModelErrorLoadCode.None)
                    {
                        // ReferenceEquals checks for a real null reference, bypassing Unity's
                        // overloaded == for destroyed objects; the failed result is destroyed but
                        // still passed to the callback.
                        if (!ReferenceEquals(result, null))
                        {
                            result.LEGODestroy();
                        }
                    }
                    order.FinishedModelCallback(result, errorCode);
                }, order.BuildCollisionVolumes);
                
                // Optional; runs after DownloadAndBuildModel returns, independent of the model
                // callback.
                order.FinishedDraftCallback?.Invoke(draft);
            }
            else
            {
                LEGOLogger.LogWarning("ModelGenerator not initialized!");
            }
        }

        public void TearDown()
        {
            Destroy(gameObject);
        }

        public void CancelModelOrders()
        {
            // Stops downloads through the shared RequestOperator instance.
            RequestOperator.Instance.StopDownloads();
        }
    }
}
