/*
 * Loads a SKU recipe and turns it into submodel records and asset requests. PopulateBaseEntities
 * asks the provider for the SKU's XML recipe. ReadRecipe parses it into Submodel and Path records
 * and registers optional pay-attention and misc-steps JSON requests for each submodel.
 * PopulateDataEntities then adds LXFML, cover and video-cover texture requests according to the
 * constructor flags. Once the JSON assets have loaded, ReadPayAttentionData and ReadMiscStepsData
 * parse them into models keyed by submodel VXID. Each asset name or URL depends on whether the
 * DbixAssetProvider loads recipes from asset bundles or from URLs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using LEGO.DBIX.MiscStepsData;
using LEGO.DBIX.Providers;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Providers;
using UnityEngine;

namespace LEGO.DBIX.Model
{
    /// <summary>
    /// One model entry of the SKU recipe. ReadRecipe fills its URLs and paths, and
    /// PopulateDataEntities attaches the LXFML and cover assets when the matching flags are set.
    /// </summary>
    public class Submodel
    {
        public List<Path> Paths;
        public string LxfmlURL;
        public string CoverURL;
        public string AssemblyPathModularVideoUrl;
        public string AssemblyPathModularVideoCoverUrl;
        public string VXID;
        public string LastModifiedDate;
        public string Revision;
        public string Name;
        /// <summary>
        /// Zero-based position of the model in the recipe's model list.
        /// </summary>
        public int Index;

        public XmlAsset LxfmlAsset;
        public TextureAsset CoverAsset;

        public class Path
        {
            public VideoPlayerDataInfo PathVideoData;
            public string PathName;
            public string CoverURL;
            public TextureAsset CoverAsset;
            public class VideoPlayerDataInfo
            {
                public string VideoAssetBundleUrlAndroid;
                public string VideoAssetBundleUrliOS;
                public string VideoURL_HLS;
                public string VideoCoverURL;

                /// <summary>
                /// True when any one of the HLS URL or the two bundle URLs is non-empty; the cover
                /// URL is not considered.
                /// </summary>
                public bool HasVideoData()
                {
                    return string.IsNullOrEmpty(VideoURL_HLS) == false
                        || string.IsNullOrEmpty(VideoAssetBundleUrliOS) == false
                        || string.IsNullOrEmpty(VideoAssetBundleUrlAndroid) == false;
                }

                /// <summary>
                /// Returns only the Android bundle URL; PathDraft.ReadRecipe loads a video bundle
                /// only when this is non-empty.
                /// </summary>
                public string GetPathVideoAssetBundleURL()
                {
                    return VideoAssetBundleUrlAndroid;
                }
            }
        }
    }

    public class SkuDraft : CompoundEntity
    {
        public List<Submodel> Submodels { get; private set; }
        public string SkuId => _skuID;
        public Dictionary<string, MiscDataSubmodel> MiscStepDataModels => _miscStepDataModels;
        public Dictionary<string, PayAttentionSubmodel> PayAttentionModels => _payAttentionModels;

        private readonly string _skuID;

        private bool _loadSubmodelCovers;
        private bool _loadPathCovers;
        private bool _loadLxfmls;

        private Dictionary<string, PayAttentionSubmodel> _payAttentionModels;
        private Dictionary<string, JsonAsset> _payAttentionAssets;
        private Dictionary<string, MiscDataSubmodel> _miscStepDataModels;
        private Dictionary<string, JsonAsset> _miscStepDataAssets;

        /// <summary>
        /// The three flags choose which optional requests PopulateDataEntities adds: submodel
        /// LXFMLs, submodel covers with their video covers, and path covers.
        /// </summary>
        public SkuDraft(AssetProvider provider, string id, bool loadLxfml, bool loadSubmodelCovers, bool loadPathCovers) : base(provider, false)
        {
            _skuID = id;

            _loadLxfmls = loadLxfml;
            _loadSubmodelCovers = loadSubmodelCovers;
            _loadPathCovers = loadPathCovers;

            _payAttentionModels = new Dictionary<string, PayAttentionSubmodel>();
            _payAttentionAssets = new Dictionary<string, JsonAsset>();
            _miscStepDataModels = new Dictionary<string, MiscDataSubmodel>();
            _miscStepDataAssets = new Dictionary<string, JsonAsset>();

            Submodels = new List<Submodel>();
        }

        protected override void PopulateBaseEntities()
        {
            // If the provider is not a DbixAssetProvider, the single base entity is null.
            var specificProvider = assetProvider as DbixAssetProvider;
            baseEntities = new Entity[]{ specificProvider?.SkuRecipeAsset(_skuID) };
        }

        /// <summary>
        /// Must run after the pay-attention JSON assets have loaded. Failed assets are skipped, and
        /// a second call throws, because Add rejects keys already present.
        /// </summary>
        public void ReadPayAttentionData()
        {
            foreach (var jsonAsset in _payAttentionAssets)
            {
                if(jsonAsset.Value.IsFailed() == false)
                {
                    _payAttentionModels.Add(jsonAsset.Key, JsonUtility.FromJson<PayAttentionSubmodel>(jsonAsset.Value.JsonText));
                }
            }
        }

        /// <summary>
        /// Same order and rules as ReadPayAttentionData, and it also logs each parsed object.
        /// </summary>
        public void ReadMiscStepsData()
        {
            foreach (var jsonAsset in _miscStepDataAssets)
            {
                if (jsonAsset.Value.IsFailed() == false)
                {
                    var miscStepsDataExisting = JsonUtility.FromJson<MiscDataSubmodel>(jsonAsset.Value.JsonText);
                    Debug.Log(miscStepsDataExisting.ToString());
                    _miscStepDataModels.Add(jsonAsset.Key, miscStepsDataExisting);
                }
            }
        }

        /// <summary>
        /// Relies on PopulateBaseEntities having produced the XML recipe in baseEntities[0]. The
        /// XML is read as sku, then models, then one child per submodel, and each element child of
        /// a submodel becomes a path.
        /// </summary>
        protected override void ReadRecipe()
        {
            var doc = (baseEntities[0] as XmlAsset).XmlText.GetXmlDocument();
            var sku = doc.SelectSingleNode("sku");
            var models = sku.SelectSingleNode("models");

            int i=0;
            foreach (XmlNode model in models.ChildNodes)
            {
                List<Submodel.Path> submodelPaths = new List<Submodel.Path>();

                string posterUrl = null;
                string videoUrl = null;
                string modelCoverUrl = null;

                // The optional attributes stay null when absent; lastModifiedDate and revision
                // fall back to "Missing!" further down.
                if (model.Attributes["imageUrl"] != null)
                {
                    posterUrl = model.Attributes["imageUrl"].Value;
                }

                if (model.Attributes["coverImageUrl"] != null)
                {
                    modelCoverUrl = model.Attributes["coverImageUrl"].Value;
                }

                if (model.Attributes["videoUrl"] != null)
                {
                    videoUrl = model.Attributes["videoUrl"].Value;
                }

                // name, biUrl and vxId are required, and a model without them throws. VXID is
                // upper-cased so that keys and requests use one spelling.
                var submodel = new Submodel
                {
                    Name = model.Attributes["name"].Value,
                    Index = i++,
                    CoverURL = posterUrl,
                    AssemblyPathModularVideoUrl = videoUrl,
                    AssemblyPathModularVideoCoverUrl = modelCoverUrl,
                    LxfmlURL = model.Attributes["biUrl"].Value,
                    VXID = model.Attributes["vxId"].Value.ToUpperInvariant(),
                    LastModifiedDate = model.Attributes["lastModifiedDate"] != null ? model.Attributes["lastModifiedDate"].Value : "Missing!",
                    Revision = model.Attributes["revision"] != null ? model.Attributes["revision"].Value : "Missing!",
                    Paths = submodelPaths
                };

                // Both JSON requests are optional, so their failure does not stop the load. They
                // are keyed by VXID, and two models with the same VXID make Add throw.
                var payAttentionAsset = (assetProvider as DbixAssetProvider).PayAttentionAsset(_skuID, submodel.VXID, submodel.Revision) as JsonAsset;
                payAttentionAsset.Optional = true;
                _payAttentionAssets.Add(submodel.VXID, payAttentionAsset);

                var miscStepDataAsset = (assetProvider as DbixAssetProvider).MiscStepDataAsset(_skuID, submodel.VXID, submodel.Revision) as JsonAsset;
                miscStepDataAsset.Optional = true;
                _miscStepDataAssets.Add(submodel.VXID, miscStepDataAsset);

                foreach (XmlNode path in model.ChildNodes)
                {
                    // Nodes without an attribute collection, such as text or comments, are
                    // skipped; for the others, name and imageUrl are required.
                    if (path.Attributes != null)
                    {
                        var sp = new Submodel.Path
                        {
                            PathName = path.Attributes["name"].Value,
                            CoverURL = GetFullURI(path.Attributes["imageUrl"].Value),
                            PathVideoData = new Submodel.Path.VideoPlayerDataInfo
                            {
                                VideoCoverURL = (path.Attributes["coverImageUrl"] != null) ? path.Attributes["coverImageUrl"].Value : string.Empty,
                                VideoURL_HLS = (path.Attributes["videoUrl"] != null) ? path.Attributes["videoUrl"].Value : string.Empty,
                                VideoAssetBundleUrlAndroid = "",
                                VideoAssetBundleUrliOS = ""
                            }
                        };
                        submodelPaths.Add(sp);
                    }
                }

                Submodels.Add(submodel);
            }
        }

        /// <summary>
        /// Leaves http and https URLs as they are, with the prefix compared case-insensitively.
        /// Relative paths are joined to StreamingAssets/Skus/&lt;SkuId&gt; when recipes come from
        /// asset bundles, and returned unchanged otherwise. Example: "a.png" for SKU "123" in
        /// bundle mode gives the streaming assets path plus Skus/123/a.png.
        /// </summary>
        private string GetFullURI(string path)
        {
            string baseURL = "";
            if((assetProvider as DbixAssetProvider).RecipesMethod == LoadMethod.ASSETBUNDLE)
            {
                baseURL = Path.Combine(Application.streamingAssetsPath, "Skus", SkuId);
            }
            if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) == false && path.StartsWith("https://", StringComparison.OrdinalIgnoreCase) == false)
            {
                return Path.Combine(baseURL, path);
            }
            return path;
        }

        protected override void PopulateDataEntities()
        {
            var requests = new List<Entity>();

            var specificProvider = assetProvider as DbixAssetProvider;

            foreach (Submodel submodel in Submodels)
            {
                if (_loadLxfmls == true)
                {
                    Asset lxfmlAsset;
                    // Asset-bundle mode builds names from the SKU id and submodel name, such as
                    // "S_Car.lxfml" for SKU "S" and submodel "Car". The other mode uses the URLs
                    // from the recipe.
                    if(specificProvider.RecipesMethod == LoadMethod.ASSETBUNDLE)
                    {
                        lxfmlAsset = specificProvider.SubmodelAsset(_skuID + "_" + submodel.Name + ".lxfml", _skuID);
                    }
                    else 
                    {
                        lxfmlAsset = specificProvider.SubmodelAsset(submodel.LxfmlURL, _skuID);
                    }
                    
                    submodel.LxfmlAsset = lxfmlAsset as XmlAsset;
                    requests.Add(lxfmlAsset);
                }

                if (_loadSubmodelCovers == true)
                {
                    // A submodel cover is requested only if the recipe gave an imageUrl, even in
                    // asset-bundle mode, where the URL itself is not used.
                    if (string.IsNullOrEmpty(submodel.CoverURL) == false)
                    {
                        Asset imageAsset = null;
                        if (specificProvider.RecipesMethod == LoadMethod.ASSETBUNDLE)
                        {
                            string textureName = string.Join("_", new string[] {_skuID, submodel.Name + ".png"});
                            imageAsset = specificProvider.PathTextureAsset(textureName, _skuID);
                        }
                        else
                        {
                            imageAsset = specificProvider.SkuTextureAsset(submodel.CoverURL, _skuID);
                        }

                        imageAsset.Optional = true;
                        submodel.CoverAsset = imageAsset as TextureAsset;
                        requests.Add(imageAsset);
                    }

                    if (string.IsNullOrEmpty(submodel.AssemblyPathModularVideoCoverUrl) == false)
                    {
                        Asset imageAsset = null;

                        if (specificProvider.RecipesMethod == LoadMethod.ASSETBUNDLE)
                        {
                            string textureName = string.Join("_", new string[] { _skuID, submodel.Name + "ModelVideoCover.png" });
                            imageAsset = specificProvider.PathVideoTextureAsset(textureName, _skuID);

                        }
                        else
                        {
                            imageAsset = specificProvider.PathVideoTextureAsset(submodel.AssemblyPathModularVideoCoverUrl, _skuID);
                        }

                        // This request is marked optional and is not stored on the submodel.
                        imageAsset.Optional = true;
                        requests.Add(imageAsset as TextureAsset);
                    }

                }

                if (_loadPathCovers == true)
                {
                    // Example bundle name: SKU "S", submodel "Car" and path "Wheels" give
                    // "S_Car_Wheels.png".
                    foreach (Submodel.Path path in submodel.Paths)
                    {
                        Asset imageAsset = null;

                        if (specificProvider.RecipesMethod == LoadMethod.ASSETBUNDLE)
                        {
                            string textureName = string.Join("_", new string[] { _skuID, submodel.Name , path.PathName + ".png" });
                            imageAsset = specificProvider.PathTextureAsset(textureName, _skuID);
                            
                        }
                        else 
                        {
                            imageAsset = specificProvider.PathTextureAsset(path.CoverURL, _skuID);
                        }
                        imageAsset.Optional = true;
                        path.CoverAsset = imageAsset as TextureAsset;
                        requests.Add(imageAsset);
                    }
                }

                // Path video covers are requested whatever the flags say. In bundle mode each path
                // gets one, and with URLs only paths with a non-empty cover URL do.
                foreach (var path in submodel.Paths)
                {
                    Asset imageAsset = null;

                    if (specificProvider.RecipesMethod == LoadMethod.ASSETBUNDLE)
                    {
                        string textureName = string.Join("_", new string[] { _skuID, submodel.Name, path.PathName + "VideoCover.png" });
                        imageAsset = specificProvider.PathVideoTextureAsset(textureName, _skuID);

                    }
                    else if(path.PathVideoData.VideoCoverURL!=string.Empty)
                    {
                        imageAsset = specificProvider.PathVideoTextureAsset(path.PathVideoData.VideoCoverURL, _skuID);
                    }

                    if(imageAsset!=null)
                    {
                        imageAsset.Optional = true;
                        requests.Add(imageAsset as TextureAsset);
                    }
                }
            }

            // The JSON requests made in ReadRecipe are loaded with the rest, which is why this
            // must run after ReadRecipe.
            requests.AddRange(_miscStepDataAssets.Values);
            requests.AddRange(_payAttentionAssets.Values);

            // Distinct drops repeated entries as judged by the entities' equality.
            dataEntities = requests.Distinct().ToArray();
        }

        public override float Progress()
        {
            return RequestOperator.GetNormalizedEntityProgress(dataEntities);
        }
    }
}
