/*
 * Keeps per-product metadata and lazily loaded sprites for a product catalogue, and saves that
 * catalogue as JSON, one file per registration culture. ProductData is filled by one of two Setup
 * overloads, which write URLs, counts and expiry dates into ProductHeader and size the sprite
 * arrays. Its image getters either return a sprite already in memory or fetch one through
 * RemoteDataService and store it back. ProductHeader turns its expiry dates into strings around
 * Unity serialization. ProductManager keeps a dictionary keyed by product number, loads it from
 * persistent storage or a bundled Resources copy, and writes it back through ProductListContainer.
 */
using System;
using UnityEngine;
using System.Collections;
using LEGO.Core.ProductRegistration.Models;
using System.IO;
using System.Collections.Generic;
using LEGO.CollectAndBuild.RDS.ProductRegistration;

namespace LEGO.CollectAndBuild.RDS
{
	/// <summary>
	/// Product image index 0 always means the header's primary image; indexes 1 and up map to
	/// productImages[index - 1] and productImagesUrl[index - 1].
	/// </summary>
	[Serializable]
	public class ProductData
	{
		public ProductInformation info = new ProductInformation();

		/// <summary>
		/// Only Setup(ProductInfoModel) and ClearData take this lock; the getters and ReleaseImages
		/// read and write the same fields without it.
		/// </summary>
		private readonly System.Object dataAccessLock = new object();

		/// <summary>
		/// Allocated together with productImages in SetupProductImages. Both are private without
		/// SerializeField, so JsonUtility leaves them out, and they stay null after a reload until
		/// Setup(ProductInfoModel) runs again.
		/// </summary>
		private string[] productImagesUrl;

		private Sprite[] productImages;
		public BuildingInstructions[] buildingInstructions;
		public InspirationalBuild[] inspirationalBuilds;

		/// <summary>
		/// Returns true when the title, thumbnail URL, primary image URL or theme changed. Product
		/// number and the DBIX flag are copied without counting as a change. For example, a call
		/// that only flips HasDBIX returns false.
		/// </summary>
		public Boolean Setup(BackendProductData data)
		{
			Boolean bModified = false;

			info.header.productNumber = data.ProductNumber;
			// title
			String newTitle = GetValidText(data.Title);
			// The title is normalised before comparing, so a null title against a stored "" is not
			// reported as a change.
			if (newTitle != info.header.name)
			{
				info.header.name = newTitle;
				bModified = true;
			}

			// thumbnail
			if (data.Thumbnail != null && data.Thumbnail.Url != info.header.thumbnailUrl)
			{
				// Cleaned keys are compared so that a URL differing only in what GetCleanImageUrl
				// strips keeps its cached asset; the entry is evicted only when the cleaned key
				// differs.
				String oldKey = AssetCache.AssetCacher.GetCleanImageUrl(info.header.thumbnailUrl);
				String newKey = AssetCache.AssetCacher.GetCleanImageUrl(data.Thumbnail.Url);
				if(oldKey != newKey)
				{
					AssetCache.AssetCacher.Instance.RemoveCacheEntry(info.header.thumbnailUrl);
				}

				info.header.thumbnailUrl = data.Thumbnail.Url;
				info.header.thumbUrlExpireDate = GetExpireTime(data.Thumbnail.Url);
				bModified = true;
			}


			// prim image
			if (data.PrimaryImage != null)
			{
				// SetPrimaryImageUrl also evicts the stale cache entry and recomputes
				// imagesUrlExpireDate.
				if(data.PrimaryImage.Url != info.header.primaryImageUrl)
				{
					// Check if url is made up of the same uri
					SetPrimaryImageUrl(data.PrimaryImage.Url);
					bModified = true;
				}

				// Counts at least the primary image, without lowering a larger count left by an
				// earlier Setup(ProductInfoModel).
				if (info.header.productImageCount < 1)
				{
					info.header.productImageCount = 1;
				}				
			}

			// theme
			if (info.header.themeID != data.ThemeId)
			{
				info.header.themeID = data.ThemeId;
				bModified = true;
			}

			info.header.digitalBuildingInstructionAvailable = data.HasDBIX;

			return bModified;
		}

		/// <summary>
		/// The model reference is stored even when null; a null model returns after clearing it and
		/// touches nothing else. Unlike the backend overload, title, description and theme are
		/// always overwritten, and nothing reports whether they changed.
		/// </summary>
		public void Setup(ProductInfoModel pim)
		{
			info.header.productInfoModel = pim;
			if (pim == null)
			{
				return;
			}

			lock (dataAccessLock)
			{
				info.header.productNumber = pim.ProductNumber;

				// An image URL is replaced only when the model supplies a non-empty one, so a
				// missing image keeps the previous URL.
				if (pim.PrimaryImage != null && !String.IsNullOrEmpty(pim.PrimaryImage.Url))
				{
					SetPrimaryImageUrl(pim.PrimaryImage.Url);
				}

				if (pim.IconImage != null && !String.IsNullOrEmpty(pim.IconImage.Url))
				{
					SetIconUrl(pim.IconImage.Url);
				}

				info.description = GetValidText(pim.Description);
				info.header.name = GetValidText(pim.Title);
				info.header.themeID = pim.ThemeId;
				info.header.digitalBuildingInstructionAvailable = pim.DigitalBuildingInstructionAvailable;

				SetupProductImages(pim);
				SetupInspirationalBuilds(pim);
				SetupBuildingInstructions(pim);
			}
		}

		/// <summary>
		/// No expiry date is recorded for the icon URL, unlike the primary image and thumbnail
		/// URLs.
		/// </summary>
		private void SetIconUrl(string url)
		{
			String oldKey = AssetCache.AssetCacher.GetCleanImageUrl(info.header.iconUrl);
			String newKey = AssetCache.AssetCacher.GetCleanImageUrl(url);
			if (oldKey != newKey)
			{
				AssetCache.AssetCacher.Instance.RemoveCacheEntry(info.header.iconUrl);
			}

			info.header.iconUrl = url;
		}

		/// <summary>
		/// The primary URL's expiry becomes imagesUrlExpireDate, which ImageUrlsAreValid uses for
		/// all product images.
		/// </summary>
		private void SetPrimaryImageUrl(String url)
		{
			String oldKey = AssetCache.AssetCacher.GetCleanImageUrl(info.header.primaryImageUrl);
			String newKey = AssetCache.AssetCacher.GetCleanImageUrl(url);
			if (oldKey != newKey)
			{
				AssetCache.AssetCacher.Instance.RemoveCacheEntry(info.header.primaryImageUrl);
			}

			info.header.primaryImageUrl = url;
			info.header.imagesUrlExpireDate = GetExpireTime(info.header.primaryImageUrl);
		}

		public static Boolean IsUrlValid(string url)
		{
			return GetExpireTime(url) > DateTime.Now;
		}

		/// <summary>
		/// Reads the integer between "Amz-Expires=" and the next "&amp;", scales it by
		/// RemoteDataService.ExpirePeriodMultiplier and adds it to the current time. For example,
		/// "...Amz-Expires=3600&amp;..." with a multiplier of 0.5 gives now plus 1800 seconds. The
		/// fallback of one year is used when the parameter is absent, is the last one in the URL,
		/// or is not an integer.
		/// </summary>
		public static DateTime GetExpireTime(string url)
		{
			if (url != null)
			{
				string patternStart = "Amz-Expires=";
				int amzExpireStartIndex = url.IndexOf(patternStart);

				if (amzExpireStartIndex >= 0)
				{
					int amzExpireEndIndex = url.IndexOf("&", amzExpireStartIndex);
					// When the parameter ends the URL there is no "&", so IndexOf returns -1 and
					// the fallback applies.
					if (amzExpireEndIndex > 0)
					{
						int timeExpireStartIndex = amzExpireStartIndex + patternStart.Length;

						int amzExpireSeconds;
						if (Int32.TryParse(url.Substring(timeExpireStartIndex, amzExpireEndIndex - timeExpireStartIndex), out amzExpireSeconds))
						{
							// The cast drops any fractional seconds produced by the multiplier.
							return DateTime.Now.AddSeconds((int)(amzExpireSeconds * RemoteDataService.ExpirePeriodMultiplier));
						}
					}
				}
			}

			// return year in future. This is a local image url, or unknown, so it is always valid
			return DateTime.Now.AddYears(1);
		}

		/// <summary>
		/// Maps null, "" and the literal text "EMPTY" to "", so header text is never null after
		/// Setup.
		/// </summary>
		private String GetValidText(String txt)
		{
			if (String.IsNullOrEmpty(txt))
			{
				return "";
			}

			if (txt == "EMPTY")
			{
				return "";
			}

			return txt;
		}

		/// <summary>
		/// The header count is the model's extra images plus one for the primary. For example, 3
		/// model images give productImageCount 4 and arrays of length 3. With no model images the
		/// count becomes 1 and the old arrays are left in place.
		/// </summary>
		private void SetupProductImages(ProductInfoModel pim)
		{
			int productImageCount = 0;
			if (pim.Images != null)
			{
				productImageCount = pim.Images.Length;
			}
			info.header.productImageCount = productImageCount + 1;

			if (productImageCount == 0)
			{
				return;
			}

			productImages = new Sprite[productImageCount];
			productImagesUrl = new string[productImageCount];

			for(int i = 0; i < productImageCount; i++)
			{
				productImagesUrl[i] = pim.Images[i].Url;
			}
		}

		/// <summary>
		/// Returns null when the sprite is not loaded yet, when the arrays were never allocated, or
		/// when the index is past the end.
		/// </summary>
		private Sprite GetProductImage(int index)
		{
			if (index == 0)
			{
				return info.header.primaryImage;
			}

			index --;
			if (productImages != null && index < productImages.Length)
			{
				return productImages[index];
			}

			return null;
		}

		/// <summary>
		/// Reached only after GetProductImageUrl returned a non-empty URL. For an index above 0
		/// that URL requires productImagesUrl, which is allocated alongside productImages.
		/// </summary>
		private void SetProductImage(int index, Sprite img)
		{
			if (index == 0)
			{
				info.header.primaryImage = img;
				return;
			}

			index--;
			if (index < productImages.Length)
			{
				productImages[index] = img;
			}
		}

		/// <summary>
		/// Returns "" rather than null for a missing URL; GetProductImage treats either as no
		/// image.
		/// </summary>
		private string GetProductImageUrl(int index)
		{
			if (index == 0)
			{
				return info.header.primaryImageUrl;
			}

			index --;
			if (productImagesUrl != null && index < productImagesUrl.Length)
			{
				return productImagesUrl[index];
			}

			return "";
		}

		/// <summary>
		/// The index refers to the compacted array built in SetupInspirationalBuilds, not to
		/// positions in the model's InspirationalBuilds.
		/// </summary>
		public InspirationalBuild GetInspirationalBuild(int index)
		{
			if(index < inspirationalBuilds.Length)
			{
				return inspirationalBuilds[index];
			}
			return null;
		}

		/// <summary>
		/// Builds whose Images array is null or empty are dropped. For example, 4 model builds with
		/// one null and one empty Images array give inspirationalBuildsCount 2. Slots 0 and 1 then
		/// hold the 2nd and 4th... or whichever builds have images, in model order.
		/// </summary>
		private void SetupInspirationalBuilds(ProductInfoModel pim)
		{
			int inspirationalBuildsCount = pim.InspirationalBuilds.Length;
			ProductHeader h = info.header;
			h.inspirationalBuildsCount = inspirationalBuildsCount;

			if (inspirationalBuildsCount == 0)
			{
				return;
			}

			// make sure we don't clear existing textures when we don't have to
			// only reset the data is the count changes (product changes)
			if (inspirationalBuilds == null || (inspirationalBuilds != null && inspirationalBuilds.Length != inspirationalBuildsCount))
			{
				// some inspirational builds may not have images (all arrays are null/empty)
				// so we need to take a head count of which ones are non empty and use that
				// to populate the product info
				int emptyImagesCount = 0;
				for (int i = 0; i < inspirationalBuildsCount; i++)
				{
					if (pim.InspirationalBuilds[i].Images == null)
					{
						emptyImagesCount++;
					}
					else
					{
						if (pim.InspirationalBuilds[i].Images.Length == 0)
						{
							emptyImagesCount++;
						}
					}
				}

				inspirationalBuildsCount = inspirationalBuildsCount - emptyImagesCount;
				// The header first holds the raw model count and is corrected here to the number
				// of builds that have images.
				h.inspirationalBuildsCount = inspirationalBuildsCount;

				if (inspirationalBuildsCount <= 0) 
				{
					h.inspirationalBuildsCount = 0;
					return;
				}

				inspirationalBuilds = new InspirationalBuild[inspirationalBuildsCount];
				h.inspirationalBuildsImageCount = new int[inspirationalBuildsCount];
				for (int i = 0; i < h.inspirationalBuildsCount; i++)
				{
					inspirationalBuilds[i] = new InspirationalBuild();
				}
			}

			// index advances only for builds with images, which keeps inspirationalBuilds and
			// inspirationalBuildsImageCount aligned with the compacted order. The sprite slots are
			// sized here but stay null until loaded.
			int index = 0;
			for (int i = 0; i < pim.InspirationalBuilds.Length; i++)
			{
				if (pim.InspirationalBuilds[i].Images != null)
				{
					int imagesSize = pim.InspirationalBuilds[i].Images.Length;
					if (imagesSize != 0)
					{
						inspirationalBuilds[index].images = new Sprite[imagesSize];
						h.inspirationalBuildsImageCount[index] = imagesSize;
						index++;
					}
				}
			}
		}

		/// <summary>
		/// When the count is unchanged the existing BuildingInstructions objects, and any image
		/// they hold, are kept; only their URLs are refreshed from the model.
		/// </summary>
		private void SetupBuildingInstructions(ProductInfoModel pim)
		{
			int buildingInstructionsCount = pim.BuildingInstructions.Length;
			info.header.buildingInstructionsCount = buildingInstructionsCount;

			if (buildingInstructionsCount == 0)
			{
				return;
			}

			// make sure we don't clear existing textures when we don't have to
			// only reset the data is the count changes (product changes)
			if (buildingInstructions == null || (buildingInstructions != null && buildingInstructions.Length != buildingInstructionsCount))
			{
				buildingInstructions = new BuildingInstructions[buildingInstructionsCount];

				for (int i = 0; i < buildingInstructionsCount; i++)
				{
					buildingInstructions[i] = new BuildingInstructions();
				}
			}

			for(int i = 0; i < buildingInstructionsCount; i++)
			{
				buildingInstructions[i].url = pim.BuildingInstructions[i].Url;
			}
		}

		public BuildingInstructions GetBuildingInstructions(int index)
		{
			if(index < buildingInstructions.Length)
			{
				return buildingInstructions[index];
			}
			return null;
		}


		/// <summary>
		/// Header text such as productNumber, name and themeID survives, because
		/// ProductHeader.ClearData does not reset them.
		/// </summary>
		public void ClearData()
		{
			lock (dataAccessLock)
			{
				info.ClearData();

				ReleaseImages();
			}
		}

		/// <summary>
		/// Destroys the texture behind every loaded sprite and nulls the reference, while keeping
		/// URLs and counts so the images can be fetched again. The result is the number of textures
		/// destroyed. For example, a loaded thumbnail plus two building-instruction images gives 3.
		/// </summary>
		public int ReleaseImages()
		{
			int count = 0;
			if (info.header.primaryImage != null)
			{
				UnityEngine.Object.Destroy(info.header.primaryImage.texture);
				info.header.primaryImage = null;
				count ++;
			}

			if (info.header.thumbnail != null)
			{
				UnityEngine.Object.Destroy(info.header.thumbnail.texture);
				info.header.thumbnail = null;
				count ++;
			}

			if (info.header.icon != null)
			{
				UnityEngine.Object.Destroy(info.header.icon.texture);
				info.header.icon = null;
				count ++;
			}

			// clear and clean product images
			if (productImages != null && productImages.Length > 0)
			{
				for (int i = 0; i < productImages.Length; i++)
				{
					if (productImages[i] != null)
					{
						UnityEngine.Object.Destroy(productImages[i].texture);
						productImages[i] = null;
						count ++;
					}
				}
			}

			//clear and clean building instructions
			if (buildingInstructions != null)
			{
				foreach(BuildingInstructions bi in buildingInstructions)
				{
					if (bi.image != null)
					{
						UnityEngine.Object.Destroy(bi.image.texture);
						bi.image = null;
						count ++;
					}
				}
			}

			// clear and clean inspirational builds
			if (inspirationalBuilds != null)
			{
				foreach(var inspirationalBuild in inspirationalBuilds)
				{
					if (inspirationalBuild.thumbnail != null)
					{
						UnityEngine.Object.Destroy(inspirationalBuild.thumbnail.texture);
						inspirationalBuild.thumbnail = null;
						count ++;
					}

					for (int i = 0; i < inspirationalBuild.images.Length; i++)
					{
						if (inspirationalBuild.images[i] != null)
						{
							UnityEngine.Object.Destroy(inspirationalBuild.images[i].texture);
							inspirationalBuild.images[i] = null;
							count ++;
						}
					}
				}
			}		

			return count;
		}

		/// <summary>
		/// A sprite already in memory is handed back synchronously. Otherwise the URLs are
		/// validated through rds, and the image is fetched, stored with SetProductImage and passed
		/// on, so the callback may run later. A null callback makes the call do nothing, not even a
		/// fetch.
		/// </summary>
		public void GetProductImage(Int32 index, Action<string, Int32, Sprite> callback, RemoteDataService rds)
		{
			if (callback == null)
			{
				return;
			}

			string productId = info.header.productNumber;
			Sprite img = GetProductImage(index);
			if (img != null)
			{
				callback(productId, index, img);
				return;
			}

			rds.MakeSureImageUrlsAreValid(this, (bool refreshed) =>
			{
				// The index is checked only after MakeSureImageUrlsAreValid has called back,
				// against productImageCount as it is at that moment.
				if (index < info.header.productImageCount)
				{
					string url = this.GetProductImageUrl(index);
					if (String.IsNullOrEmpty(url))
					{
						callback(productId, index, null);
						return;
					}

					rds.GetProductProvider().GetImageAsync(productId, url, (string id, Sprite image) =>
					{
						this.SetProductImage(index, image);
						callback(id, index, image);
					});
				}
				else
				{
					// invalid index, return null
					callback(productId, index, null);
				}
			});
		}

		/// <summary>
		/// Tries in order: the icon sprite in memory, then a cached icon URL loaded without URL
		/// validation. If the icon URL is empty, the header is requested again; otherwise URLs are
		/// validated before loading. Every icon that is loaded by URL is stored in header.icon.
		/// </summary>
		public void GetProductIcon(Action<string, Sprite> callback, RemoteDataService rds)
		{
			if (callback == null)
			{
				return;
			}

			string productId = info.header.productNumber;
			Sprite iconImg = info.header.icon;
			if (iconImg != null)
			{
				callback(productId, iconImg);
				return;
			}

			if (rds.GetAssetCacher().IsInCache(info.header.iconUrl))
			{
				rds.GetProductProvider().GetImageAsync(productId, info.header.iconUrl, (string id, Sprite image) =>
				{
					info.header.icon = image;
					callback(productId, image);
				});
				return;
			}

			if (String.IsNullOrEmpty(info.header.iconUrl))
			{
				rds.GetProductHeader(productId, (ProductHeader header) =>
				{
					// The icon URL is tested again after the header request completes. If it is
					// still empty, the thumbnail sprite is passed back as the icon without being
					// stored in icon.
					if (String.IsNullOrEmpty(info.header.iconUrl))
					{
						GetProductThumbnail((string id, Sprite image, ProductData productData) =>
						{
							callback(productId, image);
						}, rds);
						return;
					}

					rds.GetProductProvider().GetImageAsync(productId, info.header.iconUrl, (string id, Sprite image) =>
					{
						info.header.icon = image;
						callback(productId, image);
					});
				}, true);
				return;
			}


			rds.MakeSureImageUrlsAreValid(this, (bool refreshed) =>
			{
				rds.GetProductProvider().GetImageAsync(productId, info.header.iconUrl, (string id, Sprite image) =>
				{
					info.header.icon = image;
					callback(productId, image);
				});
			});

		}

		/// <summary>
		/// Tries in order: the thumbnail sprite in memory, then a cached thumbnail URL, then a
		/// fetch while the thumbnail URL has not expired. Failing those, it uses the primary image.
		/// A primary image used as a fallback is handed to the callback but never stored in
		/// thumbnail.
		/// </summary>
		public void GetProductThumbnail(Action<string, Sprite, ProductData> callback, RemoteDataService rds)
		{
			if (callback == null)
			{
				return;
			}

			string productId = info.header.productNumber;
			Sprite thumbImg = info.header.thumbnail;
			if (thumbImg != null)
			{
				callback(productId, thumbImg, this);
				return;
			}

			if (rds.GetAssetCacher().IsInCache(info.header.thumbnailUrl))
			{
				rds.GetProductProvider().GetImageAsync(productId, info.header.thumbnailUrl, (string id, Sprite image) =>
				{
					info.header.thumbnail = image;
					callback(productId, image, this);
				});
				return;
			}

			if (info.header.ThumbUrlIsValid())
			{
				rds.GetProductProvider().GetImageAsync(productId, info.header.thumbnailUrl, (string id, Sprite image) =>
				{
					if (image == null)
					{
						// if we failed to get the thumbnail image, fetch the primary image instead and use that as thumbnail
						info.header.InvalidateThumbnail();
						rds.GetProductPrimaryImage(productId, (string productId2, Sprite img) =>
						{
							callback(productId, img, this);
						});
					}
					else
					{
						info.header.thumbnail = image;
						callback(productId, image, this);
					}
				});
			}
			else
			{
				rds.GetProductPrimaryImage(productId, (string productId2, Sprite image) =>
				{
					callback(productId, image, this);
				});
			}
		}
	}

	[System.Serializable]
	public class ProductInformation
	{
		//Data (this will be what we dump into the Json File)
		public ProductHeader header = new ProductHeader();
		public String description;

		public void ClearData()
		{
			header.ClearData();
			description = "";
		}
	}

	/// <summary>
	/// Unity serialization does not store DateTime, so the two expiry dates are mirrored into
	/// string fields by the ISerializationCallbackReceiver methods.
	/// </summary>
	[Serializable]
	public class ProductHeader : ISerializationCallbackReceiver
	{
		//editable images data
		public String primaryImageUrl = "";
		public String productNumber;
		public String name;
		public String themeID;

		/// <summary>
		/// Sprites are runtime-only; after loading from JSON they are null and must be fetched
		/// again.
		/// </summary>
		[NonSerialized]
		public Sprite primaryImage;
		public DateTime imagesUrlExpireDate;
		public String imagesUrlExpireDateString = "";

		//primary image and thumbnail images
		public String thumbnailUrl = "";
		public String iconUrl = "";
		[NonSerialized]
		public Sprite thumbnail;
		[NonSerialized]
		public Sprite icon;
		public String thumbUrlExpireDateString = "";
		public DateTime thumbUrlExpireDate;

		//inspirational builds
		public int productImageCount;
		public Int32 inspirationalBuildsCount;
		public Int32[] inspirationalBuildsImageCount;

		//building instructions
		public Int32 buildingInstructionsCount;

		//DBix
		public Boolean digitalBuildingInstructionAvailable;

		[NonSerialized]
		public ProductInfoModel productInfoModel;

		/// <summary>
		/// productNumber, name, themeID, the expiry dates and inspirationalBuildsImageCount are
		/// left unchanged.
		/// </summary>
		public void ClearData()
		{
			primaryImageUrl = "";
			thumbnailUrl = "";
			iconUrl = "";

			productInfoModel = null;

			productImageCount = 0;

			inspirationalBuildsCount = 0;

			buildingInstructionsCount =	0;

			digitalBuildingInstructionAvailable = false;
		}

		public Boolean ImageUrlsAreValid()
		{
			return imagesUrlExpireDate > DateTime.Now;
		}

		public Boolean ThumbUrlIsValid()
		{
			return thumbUrlExpireDate > DateTime.Now;
		}

		/// <summary>
		/// A default DateTime is earlier than any current time, so ThumbUrlIsValid returns false
		/// afterwards.
		/// </summary>
		public void InvalidateThumbnail()
		{
			thumbUrlExpireDate = new DateTime();
		}

		/// <summary>
		/// A missing or unparsable string becomes the current time. Because validity requires an
		/// expiry strictly later than now, such URLs count as expired straight away.
		/// </summary>
		public void OnAfterDeserialize()
		{
			if (!DateTime.TryParse(imagesUrlExpireDateString, RemoteDataService.DateTimeSerializationCulture , System.Globalization.DateTimeStyles.None, out imagesUrlExpireDate))
			{
				imagesUrlExpireDate = DateTime.Now;
			}

			if (!DateTime.TryParse(thumbUrlExpireDateString, RemoteDataService.DateTimeSerializationCulture, System.Globalization.DateTimeStyles.None, out thumbUrlExpireDate))
			{
				thumbUrlExpireDate = DateTime.Now;
			}
		}

		/// <summary>
		/// Uses the same culture as OnAfterDeserialize so that the strings parse back to the same
		/// dates.
		/// </summary>
		public void OnBeforeSerialize()
		{
			imagesUrlExpireDateString = imagesUrlExpireDate.ToString(RemoteDataService.DateTimeSerializationCulture);
			thumbUrlExpireDateString = thumbUrlExpireDate.ToString(RemoteDataService.DateTimeSerializationCulture);
		}
	}


	public class ProductDictionary : Dictionary<string, ProductData>
	{}

	/// <summary>
	/// JsonUtility cannot serialize a Dictionary, so the products are flattened into two parallel
	/// lists whose positions pair keys with values.
	/// </summary>
	[Serializable]
	internal class ProductListContainer
	{
		public List<String> keys = new List<string>();
		public List<ProductData> values = new List<ProductData>();

		public void SetProducts(ProductDictionary productsDic)
		{
			keys.Clear();
			values.Clear();
			foreach(var val in productsDic)
			{
				keys.Add(val.Key);
				values.Add(val.Value);
			}
		}
		public ProductDictionary GetProductDictionary()
		{
			ProductDictionary productsDic = new ProductDictionary();

			// Pairs entries only up to the shorter list, and the first occurrence of a duplicate
			// key wins. For example, keys a, b, a with values x, y, z give {a: x, b: y}.
			for(int i = 0; i != Math.Min(keys.Count, values.Count); i++)
			{
				if (!productsDic.ContainsKey(keys[i]))
				{
					productsDic.Add(keys[i], values[i]);
				}
			}

			return productsDic;
		}
	}

	/// <summary>
	/// Init must run before ReadSavedDataFromStorage, SaveDataToStorage or
	/// CopyCacheFilesSaveDataFromStorageToResources, since they use the two save-date info objects
	/// it creates.
	/// </summary>
	public class ProductManager : MonoBehaviour
	{
		public ProductRegistrationService productRegistrationService = null;

		private ProductDictionary productIdToProductData = new ProductDictionary();
		public bool settingUpProducts = false;
		private string saveLocation;
		private string dataPath = "/cacheData";
		private string resourcesPreCachePath = "PreCachedData";
		private string filePrefix = "products_";
		private bool savingToStorage = false;

		private CacheFilesSaveDateInfo storageCacheFilesSaveDateInfo = null;
		private CacheFilesSaveDateInfo resourcesCacheFilesSaveDateInfo = null;

		public void Init()
		{
			string storageFolder = Application.persistentDataPath + dataPath;
			storageCacheFilesSaveDateInfo = new CacheFilesSaveDateInfo();
			string filePath = storageFolder + "/ProductFilesSaveDateInfo.json";
			storageCacheFilesSaveDateInfo.filePath = filePath;
			RemoteDataService.LoadCacheFileSaveDateInfo(storageCacheFilesSaveDateInfo, false);
			// Assigned again after loading so that the object keeps the storage path whatever the
			// load put there.
			storageCacheFilesSaveDateInfo.filePath = filePath;
			resourcesCacheFilesSaveDateInfo = new CacheFilesSaveDateInfo();
			// The Resources path has no extension, as Resources.Load expects.
			resourcesCacheFilesSaveDateInfo.filePath = resourcesPreCachePath + "/" + "ProductFilesSaveDateInfo";
			RemoteDataService.LoadCacheFileSaveDateInfo(resourcesCacheFilesSaveDateInfo, true);
		}

		public ProductDictionary GetProducts()
		{
			return productIdToProductData;
		}

		/// <summary>
		/// Always returns a new ProductData. If the number is already registered, the returned
		/// object is not the stored one and is not added.
		/// </summary>
		public ProductData AddProduct(string productNumber)
		{
			ProductData product = new ProductData();
			product.info.header.productNumber = productNumber;
			if (!productIdToProductData.ContainsKey(productNumber))
			{
				productIdToProductData.Add(productNumber, product);
			}
			return product;
		}
		/// <summary>
		/// A product whose number is already registered is ignored; the first one stays.
		/// </summary>
		public void AddProduct(ProductData product)
		{
			string productNumber = product.info.header.productNumber;
			if (!productIdToProductData.ContainsKey(productNumber))
			{
				productIdToProductData.Add(productNumber, product);
			}
		}

		public void GetProducts(Action<ProductDictionary> onComplete)
		{
			StartCoroutine(GetProductsCo(onComplete));
		}

		/// <summary>
		/// Polls at each end of frame while another run holds settingUpProducts, so concurrent
		/// callers run one after another. Disk is read only when the dictionary is empty, and the
		/// flag is cleared after onComplete returns.
		/// </summary>
		private IEnumerator GetProductsCo(Action<ProductDictionary> onComplete)
		{
			if (settingUpProducts)
			{
				while(settingUpProducts)
				{
					yield return new WaitForEndOfFrame();
				}
			}
			settingUpProducts = true;

			// check if we have data, if not load the data from disk
			if (productIdToProductData.Count == 0)
			{
				ReadSavedDataFromStorage();
			}

			if (onComplete != null)
			{
				onComplete(productIdToProductData);
			}
			settingUpProducts = false;
		}

		public ProductData GetProduct(String productNumber)
		{
			ProductData data = null;
			productIdToProductData.TryGetValue(productNumber, out data);
			return data;
		}

		public void ClearProductData()
		{
			foreach (var key in productIdToProductData)
			{
				key.Value.ClearData();
			}
			productIdToProductData.Clear();
		}

		/// <summary>
		/// The default "" skips nothing unless some product is stored under an empty key.
		/// </summary>
		public int ReleaseProductImages(string exceptProduct = "")
		{
			int count = 0;
			foreach(var pd in productIdToProductData)
			{
				if (exceptProduct == pd.Key)
				{
					continue;
				}
				ProductData data = pd.Value;
				count += data.ReleaseImages();
			}
			return count;
		}

		public void CopyCacheFilesSaveDataFromStorageToResources()
		{
			// Save the data
			resourcesCacheFilesSaveDateInfo.CopyFrom(storageCacheFilesSaveDateInfo);
			RemoteDataService.SaveCacheFileSaveDateInfo(resourcesCacheFilesSaveDateInfo, true);
		}

		/// <summary>
		/// Reads products_&lt;culture&gt;.json from persistent storage and seeds it from the
		/// bundled Resources text if it is missing. It then chooses between storage and bundled
		/// text by their recorded save dates. The whole dictionary is replaced, not merged.
		/// </summary>
		public void ReadSavedDataFromStorage()
		{
			String registrationCulture = productRegistrationService.GetCultureParam();

			saveLocation = Application.persistentDataPath + dataPath;
			if (!Directory.Exists(saveLocation)) {
				Directory.CreateDirectory(saveLocation);
			}

			string storageFilename = filePrefix + registrationCulture;
			string pathStorage = saveLocation + "/" + storageFilename + ".json";

			//  this is the pre-cached data, copy it to temp location if it exist
			if (!File.Exists(pathStorage)) {
				TextAsset jsonPreCachedData = Resources.Load<TextAsset> (resourcesPreCachePath + "/" + storageFilename);

				if (jsonPreCachedData != null) 
				{
					File.WriteAllText (pathStorage, jsonPreCachedData.text);
				}
			}

			if (!File.Exists(pathStorage)) {
				return;
			}

			// compare dates of files in resource and storage if present
			string cacheText;
			// A comparison result of zero or below reads the storage file, and above zero reads
			// the bundled text. If the bundled asset is missing, storage is read anyway.
			if (RemoteDataService.CompareCacheFilesEntry(storageCacheFilesSaveDateInfo, resourcesCacheFilesSaveDateInfo, storageFilename) <= 0)
			{
				// load from storage
				cacheText = File.ReadAllText(pathStorage);
			}
			else
			{
				// load from resource
				TextAsset jsonPreCachedData = Resources.Load<TextAsset>(resourcesPreCachePath + "/" + storageFilename);
				if (jsonPreCachedData != null)
				{
					cacheText = jsonPreCachedData.text;
				}
				else
				{
					cacheText = File.ReadAllText(pathStorage);
				}
			}

			var data = new ProductListContainer();
			// check for json deserialization problems, fallback to resource file stored (cached) at build time.
			bool deserializationError = false;
			try 
			{
				JsonUtility.FromJsonOverwrite(cacheText, data);
			}
			catch (Exception)
			{
				deserializationError = true;
			}
			// Broken storage json is replaced by the bundled copy. If no bundled copy exists,
			// nothing is loaded.
			if (deserializationError)
			{
				TextAsset jsonPreCachedData = Resources.Load<TextAsset> (resourcesPreCachePath + "/" + storageFilename);
				
				if (jsonPreCachedData == null) 
				{
					return;
				}
				File.WriteAllText (pathStorage, jsonPreCachedData.text);
				cacheText = File.ReadAllText(pathStorage);
				JsonUtility.FromJsonOverwrite(cacheText,data);
			}

			// Replacing the dictionary drops any products added before this call.
			productIdToProductData = data.GetProductDictionary();
			data = null;
		}

		/// <summary>
		/// savingToStorage returns early on a nested call made while a save is running. The key
		/// recorded in the save-date info has no ".json", which matches the key
		/// ReadSavedDataFromStorage passes to CompareCacheFilesEntry.
		/// </summary>
		public void SaveDataToStorage()
		{
			if (savingToStorage)
			{
				return;
			}

			savingToStorage = true;

			String registrationCulture = productRegistrationService.GetCultureParam();

			saveLocation = Application.persistentDataPath + dataPath;
			if (!Directory.Exists(saveLocation))
			{
				Directory.CreateDirectory(saveLocation);
			}

			var data = new ProductListContainer();
			data.SetProducts(productIdToProductData);
			var textData = JsonUtility.ToJson(data);
			File.WriteAllText(saveLocation + "/" + filePrefix + registrationCulture + ".json", textData);
			storageCacheFilesSaveDateInfo.SetFilenameSaveDate(filePrefix + registrationCulture, DateTime.Now.ToString(RemoteDataService.DateTimeSerializationCulture));
			// Save the data
			RemoteDataService.SaveCacheFileSaveDateInfo(storageCacheFilesSaveDateInfo, false);
			savingToStorage = false;
		}

		/// <summary>
		/// An unknown product number gets an immediate null sprite rather than a fetch.
		/// </summary>
		public void GetProductIcon(String productNumber, Action<string, Sprite> callback, RemoteDataService rds)
		{
			if (callback == null)
			{
				return;
			}

			ProductData data = GetProduct(productNumber);
			if (data == null)
			{
				callback(productNumber, null);
				return;
			}

			data.GetProductIcon(callback, rds);
		}

		/// <summary>
		/// An unknown product number gets an immediate null sprite for the requested index.
		/// </summary>
		public void GetProductImage(String productNumber, Int32 index, Action<string, Int32, Sprite> callback, RemoteDataService rds)
		{
			if (callback == null)
			{
				return;
			}

			ProductData data = GetProduct(productNumber);
			if (data == null)
			{
				callback(productNumber, index, null);
				return;
			}

			data.GetProductImage(index, callback, rds);
		}
	}
}
