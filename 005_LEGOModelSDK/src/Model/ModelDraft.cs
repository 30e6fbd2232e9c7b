using System;
using System.Linq;
using System.Collections.Generic;
using LEGO.ModelSDK.Providers;
using LEGO.ModelSDK.Storage;
using UnityEngine;
using LEGO.ModelSDK.Assets;
using LEGO.DBILib;

namespace LEGO.ModelSDK.Model
{
	/// <summary>
	/// Loads an LXFML recipe into a DBILib model and maps each brick to a shared BrickDraft, which
	/// becomes a data entity.
	/// </summary>
	public class ModelDraft : CompoundEntity
	{
		////PROPERTIES
		public ModelErrorLoadCode ErrorCode { get; protected set; }

		public DBILib.Model DbiModel { get; private set; }

		public Dictionary<DBILib.Brick, BrickDraft> BricksMap { get; private set; } = new Dictionary<DBILib.Brick, BrickDraft>();

		public List<Asset> FailedAssets { get; private set; } = new List<Asset>();

		////STATE
		protected readonly string _lxfmlUrl;
		protected readonly string _skuId;
		protected readonly string _vxId;
		protected LoadMethod _loadMethod;

		////METHODS
		public ModelDraft(AssetProvider provider, LoadMethod loadMethod, string lxfmlUrl, string skuId = "", string vxId = "", bool interruptOnFail = true) : base(provider, interruptOnFail)
		{
			_loadMethod = loadMethod;
			_lxfmlUrl = lxfmlUrl;
			_skuId = skuId;
			_vxId = vxId;
		}

		// C# only constructor
		public ModelDraft(AssetProvider provider, string lxfmlString, bool interruptOnFail = true) : base(provider, interruptOnFail)
		{
			// The XML string is wrapped as the only base entity, so the recipe is parsed right
			// away without a download.
			var lxfmlAsset = new XmlAsset(new AssetArgs(), lxfmlString);
			baseEntities = new Entity[] { lxfmlAsset };

			ReadRecipe();
			PopulateDataEntities();

			EntityStatus = EntityStatus.Partial;
		}

		public ModelDraft(AssetProvider provider, DBILib.Model model, bool interruptOnFail = true) : base(provider, interruptOnFail)
		{
			DbiModel = model;
			
			EntityStatus = EntityStatus.Partial;
			PopulateDataEntities();
		}

		public ModelDraft(AssetProvider provider, bool interruptOnFail = true) : base(provider, interruptOnFail)
		{
			
		}

		////BASE
		protected override void PopulateBaseEntities()
		{
			// This cast assumes a ModelGeneratorAssetProvider. With any other provider the result
			// is null and the call throws.
			var asset = (assetProvider as ModelGeneratorAssetProvider).LxfmlAsset(_lxfmlUrl, _loadMethod);
			baseEntities = new Entity[] { asset };
		}

		//requires baseEntities to be populated
		protected override void ReadRecipe()
		{
			// Parse failures leave DbiModel null and set ErrorCode instead of throwing, which
			// makes PopulateDataEntities a no-op.
			using var stream = Utils.GenerateStreamFromString((baseEntities[0] as XmlAsset).XmlText);
			try
			{
				DbiModel = DBILib.ModelFactory.Create(stream);
			}
			catch (Exception ex)
			{
				if (ex is VersionException)
				{
					LEGOLogger.LogWarning("LXFML version is not supported!");
					ErrorCode = ModelErrorLoadCode.Unsupported;
				}
				else
				{
					LEGOLogger.LogWarning("Unknown DBILib Exception -> " + ex.ToString());
					ErrorCode = ModelErrorLoadCode.Unknown;
				}
			}
		}

		////DATA
		protected override void PopulateDataEntities()
		{
			if (DbiModel != null)
			{
				////convert the dbilib recipe into two dictionaries
				foreach (DBILib.Brick element in DbiModel.Bricks)
				{
					string resourceTag = element.ResourceTag();
					BrickDraft brickDraft;
					// Identical bricks share one draft through the store, keyed by resource tag.
					if (BrickStore.GetBrickDraft(resourceTag, out brickDraft) == false)
					{
						//brick doesn't exist, create one
						if (element.IsStickerBrick())
						{
							// A sticker brick without both a SKU and a VX id gets no draft and is
							// left out of the map.
							if (!string.IsNullOrEmpty(_skuId) && !string.IsNullOrEmpty(_vxId))
							{
								var stickerId = element.GetStickerSheet().Id.ToString();
								// The sticker key has the form "sku_vx_sheetId", paired with the
								// sheet revision.
								var stickerInfo = new Tuple<string, string>(_skuId + "_" + _vxId + "_" + stickerId, element.GetStickerSheet().Revision);
								brickDraft = new StickerDraft(assetProvider, stickerInfo, element);
							}
						}
						else
						{
							brickDraft = new BrickDraft(assetProvider, element);
						}

						if (brickDraft != null)
						{
							BrickStore.AddBrickDraft(resourceTag, brickDraft);
						}
					}

					if (brickDraft != null)
					{
						BricksMap[element] = brickDraft;
					}
				}

				//completely clear the store since we've added everything to us
				BrickStore.ClearStore();

				//add the dependencies to us
				dataEntities = BricksMap.Values.Distinct().ToArray();
			}
		}

		public void SetBrickDraftsState(EntityStatus targetStatus)
		{
			// dataEntities must already be populated, otherwise this throws.
			foreach (var i in dataEntities)
			{
				i.EntityStatus = targetStatus;
			}
		}

		////FAILURE
		public void CacheFailedAssets()
		{
			//first check that if we have baseEntities if they aren't loaded as this would indicate an error loading recipe
			if (baseEntities != null)
			{
				//we dont want to use the helper as we want to know which baseEntity failed not just that one did
				Entity entity = baseEntities[0];
				// Only the first base entity is checked, because it holds the recipe.
				if (entity.IsFailed())
				{

					FailedAssets.Add(entity as Asset);
					ErrorCode = ModelErrorLoadCode.MissingModelRecipe;

					//we early out even if dataEntitiess exists because we don't want to load them without a LXFML
					return;
				}
			}

			//now compare dataEntities matching baseEntities and check for their own suberrors
			if (dataEntities != null)
			{
				foreach (var entity in dataEntities)
				{
					// Only the children of each brick draft are checked, so a failure on the draft
					// itself is not recorded. The cast also assumes every data entity is a
					// CompoundEntity.
					if ((entity as CompoundEntity).GetDataEntities() != null)
					{
						foreach (var entit in (entity as CompoundEntity).GetDataEntities())
						{
							if (entit.IsFailed())
							{
								FailedAssets.Add(entit as Asset);
								ErrorCode = ModelErrorLoadCode.BadBrickDownload;
							}
						}
					}
				}
			}
		}

		////PROGRESSION
		public override float Progress()
		{
			// Progress covers the data entities only, not the recipe download.
			return RequestOperator.GetNormalizedEntityProgress(dataEntities);
		}
	}
}
