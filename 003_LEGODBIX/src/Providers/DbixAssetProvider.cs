/*
 * Extends the SDK's base asset provider with accessors for this app's configuration, recipe and
 * texture assets. Each accessor forwards to a static helper along with a load method.
 * Configuration assets use the inherited ConfigurationLoadMethod unless an override is given, and
 * recipe, submodel and texture assets use RecipesMethod. The NPS card texture always loads through
 * AssetDatabase. AlignmentElementsProviderHelper shows the pattern, choosing a streaming-assets,
 * disk or web source for the layouter settings XML.
 */
using System.IO;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Storage;
using UnityEngine;

namespace LEGO.DBIX.Providers
{
	public class DbixAssetProvider : LEGO.ModelSDK.Providers.BaseAssetProvider
	{
		/// <summary>
		/// Load method for recipe, submodel and SKU or path texture assets; the configuration and
		/// resources methods passed to the constructor go to the base class.
		/// </summary>
		public LoadMethod RecipesMethod { get; protected set; }

		public DbixAssetProvider(LoadMethod configMethod, LoadMethod recipesMethod, LoadMethod resourcesMethod, WebBackend env, ICacheManifest manifest, DbixEndpoints endpoints, bool useRevisions) : base(configMethod, resourcesMethod, env, manifest, endpoints, useRevisions)
		{
			RecipesMethod = recipesMethod;
		}

		public DbixEndpoints DbixEndpoints { get {
				// The as cast yields null when the base endpoints are not DbixEndpoints, and that
				// null is passed on to the helpers.
				return Endpoints as DbixEndpoints;
			} }

		/// <summary>
		/// LoadMethod.None as the override keeps the configured method; any other value replaces it
		/// for this call.
		/// </summary>
		public Asset StickerRotationsAsset(LoadMethod overrideMethod = LoadMethod.None)
		{
			return StickerRotationsProviderHelper.GetAsset(ConfigurationLoadMethod, overrideMethod, DbixEndpoints);
		}
		public Asset ConflictingElementsAsset(LoadMethod overrideMethod = LoadMethod.None)
		{
			return ConflictingElementsProviderHelper.GetAsset(ConfigurationLoadMethod, overrideMethod, DbixEndpoints);
		}

		public Asset AlignmentElementsAsset(LoadMethod overrideMethod = LoadMethod.None)
		{
			return AlignmentElementsProviderHelper.GetAsset(ConfigurationLoadMethod, overrideMethod, DbixEndpoints);
		}

		public Asset MiscStepDataAsset(string skuId, string modelId, string revision)
		{
			return MiscStepsDataProviderHelper.GetAsset(skuId, modelId, revision, RecipesMethod, DbixEndpoints);
		}
		public Asset PayAttentionAsset(string skuId, string modelId, string revision)
		{
			return PayAttentionProviderHelper.GetAsset(skuId, modelId, revision, RecipesMethod, DbixEndpoints);
		}
		public Asset NPSCardTextureAsset(string absPath)
		{
			// Ignores the provider's load methods and always loads from the asset database.
			return NPSCardProviderHelper.GetAsset(absPath, LoadMethod.AssetDatabase);
		}
		public Asset SkuRecipeAsset(string skuName)
		{
			return SkuRecipeProviderHelper.GetAsset(skuName, RecipesMethod, DbixEndpoints);
		}

		public Asset SubmodelAsset(string absPath, string skuID)
		{
			return SubmodelAssetProviderHelper.GetAsset(absPath, skuID, RecipesMethod);
		}

		public Asset SkuTextureAsset(string absPath, string skuID)
		{
			return SkuTextureProviderHelper.GetAsset(absPath, skuID, RecipesMethod);
		}
		public Asset PathTextureAsset(string absPath, string skuID)
		{
			return PathTextureAssetProviderHelper.GetAsset(absPath, skuID, RecipesMethod);
		}
		public Asset PathVideoTextureAsset(string absPath, string skuID)
		{
			return PathVideoTextureAssetProviderHelper.GetAsset(absPath, skuID, RecipesMethod);
		}
	}

	public class AlignmentElementsProviderHelper
	{
		public static Asset GetAsset(LoadMethod loadMethod, LoadMethod overrideMethod, DbixEndpoints endpoints)
		{
			// A value other than None replaces the configured method, so passing LoadMethod.Web
			// forces the web source whatever the configuration says.
			if (overrideMethod != LoadMethod.None)
			{
				loadMethod = overrideMethod;
			}

			switch (loadMethod)
			{
				// Stream and AssetDatabase share the streaming assets copy of the settings file.
				case LoadMethod.Stream:
					return LoadFromStreamingAssets();
				case LoadMethod.AssetDatabase:
					return LoadFromStreamingAssets();
				case LoadMethod.Disk:
					return LoadFromDisk(loadMethod);
				case LoadMethod.Web:
					return LoadFromWeb(endpoints);
				// Any other method returns null, so callers must handle a missing asset.
				default:
					return null;
			}
		}

		private static Asset LoadFromStreamingAssets()
		{
			return AssetFactory<XmlLoader>.Create(new AssetArgs()
			{
				FullUrl = Path.Combine(Application.streamingAssetsPath, "Text/LayouterSettings.xml"),
			}, LoadMethod.AssetDatabase);
		}
		/// <summary>
		/// Reads from OfflineFiles under Application.dataPath and passes the selected method, Disk
		/// here, on to the factory.
		/// </summary>
		private static Asset LoadFromDisk(LoadMethod method)
		{
			return AssetFactory<XmlLoader>.Create(new AssetArgs()
			{
				FullUrl = Path.Combine(Application.dataPath, "OfflineFiles/Text/LayouterSettings.xml"),
			}, method);
		}

		private static Asset LoadFromWeb(DbixEndpoints endpoints)
		{
			// endpoints must be non-null here because its AlignmentElements URL is read directly;
			// the request asks for an XML response and carries the provider's auth header.
			return AssetFactory<XmlLoader>.Create(new AssetArgs()
			{
				FullUrl = endpoints.AlignmentElements,
				PreferredResponseType = ResponseRequest.Xml,
				CustomHeaders = ModelSDK.Providers.AssetProvider.GetAuthHeader()
			}, LoadMethod.AssetDatabase);
		}
	}

}
