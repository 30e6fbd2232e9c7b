using System;
using System.Collections.Generic;
using LEGO.CollectAndBuild.RDS.ProductRegistration;
using UnityEngine;
#if MODELSDK_INSTALLED
using LEGO.CollectAndBuild.RDS.AssetCache;
using static LEGO.CollectAndBuild.RDS.AssetCache.AssetCacher;
#endif

namespace LEGO.CollectAndBuild.RDS
{
    [Serializable]
    public class ThemeInfo
    {
        public DateTime imagesUrlExpireDate;
        public DateTime bgUrlExpireDate;

        public string imagesUrlExpireDateString = "";
        public string bgUrlExpireDateString = "";

        public string id;
        public string name;

        public string imageUrl;
        [NonSerialized]
        public Sprite image;
        [NonSerialized]
        public bool imageUrlChanged;

        public string logoUrl;
        [NonSerialized]
        public Sprite logo;
        [NonSerialized]
        public bool logoUrlChanged;

        public string backgroundUrl;
        [NonSerialized]
        public Sprite background;
        [NonSerialized]
        public bool backgroundUrlChanged;

        [SerializeField] List<string> productIDs = new List<string>();

        public ThemeInfo()
        {
            productIDs = new List<string>();
        }

        public ThemeInfo(BackendThemeData theme)
        {
            UpdateData(theme);
        }

        public void OnAfterDeserialize()
        {
            if (!DateTime.TryParse(imagesUrlExpireDateString,
                RemoteDataService.DateTimeSerializationCulture, System.Globalization.DateTimeStyles.None,
                out imagesUrlExpireDate))
                imagesUrlExpireDate = DateTime.Now;

            if (!DateTime.TryParse(bgUrlExpireDateString,
                RemoteDataService.DateTimeSerializationCulture,
                System.Globalization.DateTimeStyles.None,
                out bgUrlExpireDate))
                bgUrlExpireDate = DateTime.Now;
        }

        public void OnBeforeSerialize()
        {
            imagesUrlExpireDateString = imagesUrlExpireDate.ToString(RemoteDataService.DateTimeSerializationCulture);
            bgUrlExpireDateString = bgUrlExpireDate.ToString(RemoteDataService.DateTimeSerializationCulture);
        }

        public bool NeedsUpdating()
        {
            bool retVal = false;

            if (image == null)
            {
                if (string.IsNullOrEmpty(imageUrl))
                {
                    // No loaded image and no URL
                    retVal = true;
                }
                else
                {
#if MODELSDK_INSTALLED
                    ResourcesToAssetCache.Instance.CheckURLAgainstCache(imageUrl);
                    if (!AssetCacher.Instance.IsInCache(imageUrl) && imagesUrlExpireDate <= DateTime.Now)
                        retVal = true;
#endif
                }
            }


            if (logo == null && !string.IsNullOrEmpty(logoUrl))
            {
#if MODELSDK_INSTALLED
                ResourcesToAssetCache.Instance.CheckURLAgainstCache(logoUrl);
                if (!AssetCacher.Instance.IsInCache(logoUrl) && imagesUrlExpireDate <= DateTime.Now)
                    retVal = true;
#endif
            }

            if (background == null && !string.IsNullOrEmpty(backgroundUrl))
            {
#if MODELSDK_INSTALLED
                ResourcesToAssetCache.Instance.CheckURLAgainstCache(backgroundUrl);
                if (!AssetCacher.Instance.IsInCache(backgroundUrl) && bgUrlExpireDate <= DateTime.Now)
                    retVal = true;
#endif
            }

            return retVal;
        }

        public bool UpdateData(BackendThemeData theme)
        {
            bool retVal = false;

            if (id != theme.ThemeId)
            {
                retVal = true;
                id = theme.ThemeId;
            }

            if (name != theme.Title)
            {
                retVal = true;
                name = theme.Title;
            }

            if (theme.Thumbnail != null && theme.Thumbnail.Url != null && imageUrl != theme.Thumbnail.Url)
            {
                imageUrl = theme.Thumbnail.Url;
                
                imagesUrlExpireDate = ProductData.GetExpireTime(imageUrl);
                imageUrlChanged = true;
                retVal = true;
            }

            if (theme.Logo != null && theme.Logo.Url != null && logoUrl != theme.Logo.Url)
            {
                logoUrl = theme.Logo.Url;
                
                imagesUrlExpireDate = ProductData.GetExpireTime(logoUrl);
                logoUrlChanged = true;
                retVal = true;
            }


            return retVal;
        }


        public bool SetBackgroundUrl(string url)
        {
            // Ensure url isn't null and url is different from current url
            if (url != null && backgroundUrl != url)
            {
                backgroundUrl = url;
                backgroundUrlChanged = true;
                return true;
            }

            return false;
        }

        public void AddProduct(ProductData product)
        {
            if (!productIDs.Contains(product.info.header.productNumber))
                productIDs.Add(product.info.header.productNumber);
        }

        public void RemoveProduct(string id)
        {
            if (productIDs.Contains(id))
                productIDs.Remove(id);
        }

        public void ClearProducts()
        {
            productIDs.Clear();
        }


        public List<string> GetProducts()
        {
            return productIDs;

        }

        /// <summary>
        /// Lexigraphical sort (high to low) of the product ids returned by GetProducts
        /// </summary>
        public void SortProducts()
        {
            productIDs.Sort((p1, p2) => p2.CompareTo(p1));
        }

        public void GetLogo(ProductProvider productProvider, Action<string, Sprite> callback)
        {
            void onLogoLoaded(string themeId, Sprite sprite)
            {
                logo = sprite;
                callback(themeId, sprite);
            };

            if (logo != null)
            {
                callback?.Invoke(id, logo);
            }
            else if (String.IsNullOrEmpty(logoUrl))
            {
                callback?.Invoke(id, null);
            }
            else
            {
                productProvider.GetImageAsync(id, logoUrl, onLogoLoaded, false, true, true);
            }
        }

        public int ReleaseImages()
        {
            int imagesDestoryed = 0;

            if (image != null)
            {
                UnityEngine.Object.Destroy(image.texture);
                image = null;
                imagesDestoryed++;
            }

            if (logo != null)
            {
                UnityEngine.Object.Destroy(logo.texture);
                logo = null;
                imagesDestoryed++;
            }

            if (background != null)
            {
                UnityEngine.Object.Destroy(background.texture);
                background = null;
                imagesDestoryed++;
            }

            return imagesDestoryed;
        }

        /// <summary>
        ///     Copy images from other theme to this theme
        /// </summary>
        public void CopyImagesFrom(ThemeInfo otherTheme)
        {
            if (image == null && otherTheme.image != null)
            {
                image = otherTheme.image;
            }

            if (logo == null && otherTheme.logo != null)
            {
                logo = otherTheme.logo;
            }

            if (background == null && otherTheme.background != null)
            {
                background = otherTheme.background;
            }
        }


        /// <summary>
        ///     Copy product ids from other theme to this theme
        /// </summary>
        public void CopyProductsFrom(ThemeInfo otherTheme)
        {
            List<string> productIds = otherTheme.GetProducts();
            if(productIds == null)
            {
                return;
            }
            productIDs.Clear();
            foreach (var id in productIds)
            {
                productIDs.Add(id);
            }
        }

        public bool UpdateProducts(GetProductsResponse backendProducts, ProductManager productManager)
        {
            if (backendProducts == null)
                return false;

            bool retVal = false;

            var currentProducts = productIDs;

            var updatedProducts = new List<string>();

            // Add new products and update existing products
            foreach (var backendProduct in backendProducts.products)
            {
                updatedProducts.Add(backendProduct.ProductNumber);

                if (!currentProducts.Contains(backendProduct.ProductNumber))
                {
                    retVal = true;

                    ProductData product = productManager.GetProduct(backendProduct.ProductNumber);
                    if (product == null)
                    {
                        product = productManager.AddProduct(backendProduct.ProductNumber);
                    }
                    
                    product.Setup(backendProduct);

                    AddProduct(product);
                }
                else
                {
                    var product = productManager.GetProduct(backendProduct.ProductNumber);
                    if (product != null)
                    {
                        if (product.Setup(backendProduct))
                            retVal = true;
                    }
                }
            }

            // Determine if any products need to be removed
            List<string> toRemove = new List<string>();

            foreach (var product in currentProducts)
            {
                if (!updatedProducts.Contains(product))
                    toRemove.Add(product);
            }

            // Remove any deleted products
            foreach (var product in toRemove)
            {
                retVal = true;
                RemoveProduct(product);
            }

            SortProducts();
            return retVal;
        }
    }

    class ThemesListContainer
    {
        public List<ThemeInfo> themes = new List<ThemeInfo>();
    }
}
