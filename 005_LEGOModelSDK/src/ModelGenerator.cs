using System;
using LEGO.DBILib;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Model;
using LEGO.ModelSDK.Providers;
using LEGO.ModelSDK.Storage;
using UnityEngine;

namespace LEGO.ModelSDK
{
    /// <summary>
    /// Where ModelGenerator reads its configuration and brick bundles from.
    /// </summary>
    public class ModelGeneratorConfiguration
    {
        public WebBackend Backend = WebBackend.LIVE;

        public LoadMethod ConfigurationLoadMethod = LoadMethod.RESOURCES;

        public LoadMethod BundleLoadMethod = LoadMethod.WEB;

        /// <summary>
        /// Configuration path for the non-web load methods, without the "_&lt;backend&gt;" suffix
        /// that the provider adds.
        /// </summary>
        public string OfflineConfigPath;

        public bool UseBrickRevisions = true;
    }

    /// <summary>
    /// Turns LXFML recipes and sub-builds into drafts, downloads their bricks and builds them as
    /// one GameObject of SceneBricks.
    /// </summary>
    public class ModelGenerator : MonoBehaviour
    {
        public ModelGeneratorAssetProvider Provider { get; private set; }

        /// <summary>
        /// Loads the configuration and registers its endpoints; with web bundles the bundle
        /// manifest follows. The callback gets false if either load fails.
        /// </summary>
        public void Initialize(ModelGeneratorConfiguration config, Action<bool> initialized)
        {
            Provider = new ModelGeneratorAssetProvider(config.ConfigurationLoadMethod, config.BundleLoadMethod, config.Backend,
                new BundleManifest(), new BaseEndpoints(), config.UseBrickRevisions);

            var configurationAsset = Provider.ConfigurationAsset(configPath: config.OfflineConfigPath);
            RequestOperator.Instance.ScheduleSingle(configurationAsset, (status, entity) =>
            {
                if (status != EntityStatus.Complete)
                {
                    initialized?.Invoke(false);
                    return;
                }

                var configuration = JsonUtility.FromJson<ConfigurationContainer>(((JsonAsset)configurationAsset).JsonText).configuration;
                foreach (var endpoint in configuration.endpoints)
                {
                    Provider.Endpoints.AddEndpoint(endpoint.name, endpoint.url);
                }

                if (Provider.BundleAssetsLoadMethod != LoadMethod.WEB)
                {
                    initialized?.Invoke(true);
                    return;
                }

                var manifestAsset = Provider.BundleManifestAsset();
                RequestOperator.Instance.ScheduleSingle(manifestAsset, (manifestStatus, manifestEntity) =>
                {
                    if (manifestStatus == EntityStatus.Complete)
                    {
                        Provider.Manifest.LoadFromAsset((XmlAsset)manifestAsset);
                    }
                    initialized?.Invoke(manifestStatus == EntityStatus.Complete);
                });
            });
        }

        /// <summary>
        /// A draft of LXFML text when lxfml is given, otherwise of the LXFML at url, loaded with
        /// the given method.
        /// </summary>
        public ModelDraft MakeModel(LoadMethod method, string lxfml, string url, string skuId, string vxId, bool interruptOnFail)
        {
            return string.IsNullOrEmpty(lxfml)
                ? new ModelDraft(Provider, method, url, skuId, vxId, interruptOnFail)
                : new ModelDraft(Provider, lxfml, interruptOnFail);
        }

        public ModelDraft MakeSubbuildModel(SubBuild subBuild)
        {
            return new SubBuildDraft(Provider, subBuild);
        }

        /// <summary>
        /// Downloads the draft's recipe and bricks, then builds one child SceneBrick per brick
        /// under a root object tracked by CompoundEntityTracker. On a failed download the
        /// callback gets null; on a brick that cannot be built, the root so far and the error.
        /// </summary>
        public void DownloadAndBuildModel(ModelDraft draft, Action<GameObject, ModelErrorLoadCode> finished, bool buildCollisionVolumes)
        {
            RequestOperator.Instance.ScheduleSingle(draft, (status, entity) =>
            {
                if (status != EntityStatus.Complete)
                {
                    draft.CacheFailedAssets();
                    var errorCode = draft.ErrorCode;
                    if (errorCode == ModelErrorLoadCode.None)
                    {
                        errorCode = draft.IsCancelled() ? ModelErrorLoadCode.Cancelled : ModelErrorLoadCode.Unknown;
                    }
                    finished(null, errorCode);
                    return;
                }

                var root = new GameObject(draft.DbiModel != null ? draft.DbiModel.Name : "Model");
                CompoundEntityTracker.Instance.Register(root, draft, true);

                var index = 0;
                foreach (var pair in draft.BricksMap)
                {
                    if (pair.Value == null)
                    {
                        continue;
                    }

                    var brickObject = new GameObject(pair.Key.Design.Id + "-" + index++);
                    brickObject.transform.SetParent(root.transform, true);
                    var sceneBrick = brickObject.AddComponent<SceneBrick>();
                    if (!sceneBrick.Setup(pair.Value, pair.Key, true, true, buildCollisionVolumes))
                    {
                        finished(root, ModelErrorLoadCode.InconsistentData);
                        return;
                    }
                }

                finished(root, ModelErrorLoadCode.None);
            });
        }
    }
}
