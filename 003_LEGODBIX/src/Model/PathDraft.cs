/*
 * Builds the loading draft for one build path. It gathers the path's bricks, adds the bricks of
 * the parent's multi-builds and, through AddBagBricks, optionally more bricks from the same bags.
 * It then requests the sticker sheet assets those bricks need and creates one brick or sticker
 * draft per brick, plus an explosions draft and an optional video bundle. The hooks share state:
 * PopulateBaseEntities fills _stickerSheets, and ReadRecipe sets ExplosionDraft and
 * PathVideoAsset. PopulateDataEntities reads both, so it must run after the other two.
 * AddBagBricks changes _pathBricks, so it must be called before PopulateBaseEntities to affect
 * loading.
 */
using LEGO.DBILib;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Model;
using LEGO.ModelSDK.Providers;
using LEGO.ModelSDK.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LEGO.DBIX.Model
{
    public class PathDraft : CompoundEntity
    {
        public SubBuild PathBI { get; private set; }
        public ExplosionsDraft ExplosionDraft { get; private set; }
        public VideoAsset PathVideoAsset { get; private set; }
        public Submodel.Path.VideoPlayerDataInfo PathVideoData { get; set; }

        public string SKUID => _skuID;
        public string VXID => _vxID;

        /// <summary>
        /// Filled by PopulateDataEntities: each brick maps to a draft, and bricks with the same
        /// resource tag get the same draft instance.
        /// </summary>
        public Dictionary<Brick, BrickDraft> PathBricksMap { get; private set; } = new Dictionary<Brick, BrickDraft>();

        /// <summary>
        /// Keyed by sticker sheet id as a string; only the first asset obtained for an id is
        /// stored.
        /// </summary>
        private Dictionary<string, StickerSheetAsset> _stickerSheets;

        private List<Brick> _pathBricks = new List<Brick>();

        private readonly string _skuID;
        private readonly string _vxID;
        private readonly string _modelRevision;

        /// <summary>
        /// pathBI must be non-null, because its bricks are read right away; the list from GetBricks
        /// replaces the field's initial empty list.
        /// </summary>
        public PathDraft(AssetProvider provider, SubBuild pathBI, string skuID, string modelVxID, string modelRevision, Submodel.Path.VideoPlayerDataInfo videoData) : base(provider, DbixApplication.InterruptProgressOnFail)
        {
            PathBI = pathBI;
            PathVideoData = videoData;
            _skuID = skuID;
            _vxID = modelVxID;
            _modelRevision = modelRevision;
            _stickerSheets = new Dictionary<string, StickerSheetAsset>();
            _pathBricks = PathBI.GetBricks();
            
            // With a multi-build parent, the bricks of every multi-build under it are appended to
            // this path's bricks.
            var multiBuildParent = PathBI.Parent;
            if (multiBuildParent != null)
            {
                foreach (var mb in multiBuildParent.MultiBuilds)
                {
                    _pathBricks.AddRange(mb.Bricks);
                }
            }
        }

        /// <summary>
        /// Counts path bricks per bag number. Bricks whose bag is null or has no number are
        /// skipped. For each bag with fewer than 100 counted bricks, it appends that bag's other
        /// bricks from bagMapping, capped at 100 new ones. Example: bag 3 holds 4 path bricks and
        /// 10 mapped bricks, so 6 are added.
        /// </summary>
        public void AddBagBricks(Dictionary<Brick, Bag> bagMapping)
        {
            Dictionary<uint, int> neededBricks = new Dictionary<uint, int>();
            
            for (int i = 0; i < _pathBricks.Count; i++)
            {
                Brick brick = _pathBricks[i];

                if (bagMapping.ContainsKey(brick))
                {
                    var bagNumber = bagMapping[brick]?.Number;
                    if(bagNumber != null)
                    {
                        uint bag = bagNumber.Value;
                        if(neededBricks.ContainsKey(bag))
                        {
                            neededBricks[bag]++;
                        }
                        else 
                        {
                            neededBricks.Add(bag, 1);
                        }
                    }
                }
            }

            int maxCount = 100;
            foreach (var key in neededBricks.Keys)
            {
                KeyValuePair<uint, int> brickInBag = new KeyValuePair<uint, int>(key, neededBricks[key]);

                if (brickInBag.Value < maxCount)
                {
                    var totalBricks = bagMapping.Where(brickBag => brickBag.Value?.Number == brickInBag.Key).Select(brickBag => brickBag.Key).ToList();

                    // Deferred query: Contains is evaluated as each brick is reached, after
                    // earlier bricks were already appended.
                    var bricks = totalBricks.Where(brick => false == _pathBricks.Contains(brick));

                    int addCount = 0;
                    foreach (Brick brick in bricks)
                    {
                        _pathBricks.Add(brick);
                        addCount++;
                        if (addCount >= maxCount)
                        {
                            break;
                        }
                    }
                }
            }
        }

        protected override void PopulateBaseEntities()
        {
            foreach (var brick in _pathBricks)
            {
                if (brick.IsStickerBrick() == true)
                {
                    // Example: SKU "S", VXID "V" and sheet id 7 give the tag "S_V_7", and the
                    // revision is the model revision plus "_" and the sheet revision.
                    var id = brick.GetStickerSheet().Id.ToString();
                    var modelTag = _skuID + "_" + _vxID + "_" + id;
                    var revision = _modelRevision + "_" + brick.GetStickerSheet().Revision;
                    var stickerAssets = AssetCache.GetAddBundleAssets<StickerSheetAsset>(assetProvider, new Tuple<string, string>(modelTag, revision));
                    if (_stickerSheets.ContainsKey(id) == false)
                    {
                        _stickerSheets[id] = stickerAssets[0] as StickerSheetAsset;
                    }
                }
            }
            // The base entities are the distinct sticker sheets, one per sheet id.
            baseEntities = _stickerSheets.Values.ToArray();
        }

        protected override void ReadRecipe()
        {
            ExplosionDraft = new ExplosionsDraft(assetProvider, PathBI);
            // A video bundle is requested only when the path's bundle URL is non-empty.
            if (string.IsNullOrEmpty(PathVideoData.GetPathVideoAssetBundleURL()) == false)
            {
                PathVideoAsset = AssetCache.GetAddBundleAssets<VideoAsset>(assetProvider, new Tuple<string, string>(PathVideoData.GetPathVideoAssetBundleURL(),null))[0] as VideoAsset;
            }
        }

        protected override void PopulateDataEntities()
        {
            if (PathBI != null)
            {
                foreach (var brick in _pathBricks)
                {
                    var resourceTag = brick.ResourceTag();
                    BrickDraft draft = null;
                    // Reuses a draft already stored for this resource tag and stores new ones.
                    // Sticker drafts need the sheet loaded by PopulateBaseEntities, so the lookup
                    // would throw if it had not run.
                    if (BrickStore.GetBrickDraft(resourceTag, out draft) == false)
                    {
                        if(brick.IsStickerBrick() == true)
                        {
                            draft = new StickerDraft(assetProvider, _stickerSheets[brick.GetStickerSheet().Id.ToString()], brick);
                        }
                        else
                        {
                            draft = new BrickDraft(assetProvider, brick);
                        }
                        BrickStore.AddBrickDraft(resourceTag, draft);
                    }
                    PathBricksMap[brick] = draft;
                }
            }
            // The store is emptied after the loop, so sharing of drafts by resource tag lasts only
            // for this call.
            BrickStore.ClearStore();

            // Distinct collapses the drafts shared by several bricks. The explosions draft and the
            // video asset are then appended as the last two entries.
            dataEntities = new List<Entity>(PathBricksMap.Values.Distinct())
            {
                ExplosionDraft, PathVideoAsset
            }.ToArray();
        }

        public override float Progress()
        {
            return RequestOperator.GetNormalizedEntityProgress(dataEntities);
        }
    }
}
