/*
 * Keeps the user's registered and favourite product ids and a recently-added counter in
 * PlayerPrefs. It also holds in-memory selections shared between screens: current product, theme,
 * last scan and PDF url. Both lists are serialised together as JSON under one key and rewritten on
 * every change. The counter lives under its own key and notifies subscribers through
 * OnRecentlyAddedProductCounterUpdated. Awake loads both.
 */
using LEGO.CollectAndBuild.RDS;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using LEGO.CollectAndBuild;

/// <summary>
/// DataManager is a holder for the data that has to be persisted and the media data.
/// This class keeps the internal data and offers access to other classes.
/// The class DataHolder will hold all the data that is stored as Json.
/// </summary>
public class DataManager : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key for the JSON of dataHolder; Clear deletes only this key, not the counter.
    /// </summary>
    private string KEY = "Data";

    public DataHolder dataHolder;

    [HideInInspector]
    public ScreenOrientation lastScreenOrientation = ScreenOrientation.Portrait;


    private const string KEY_RECENTLY_ADDED_PRODUCTS_COUNTER = "LLC_RECENTLY_ADDED_PRODUCTS_COUNTER";

    [System.Serializable]
    public class DataHolder {
        /// <summary>
        /// Newest first: RegisterProduct and FavouriteProduct insert at index 0 and skip ids
        /// already present.
        /// </summary>
        public List<string> registeredProducts;
        public List<string> favouriteProducts;

        public DataHolder() {
            registeredProducts = new List<string>();
            favouriteProducts = new List<string>();
        }
    }

    public enum ProductDetailSetter
    {
        NONE,
        CATEGORY,
        MY_SETS,
        FAVOURITES
    }

    private string currentProductDetail;
    LEGO.CollectAndBuild.RDS.ProductInformation currentProductInfo;
    LEGO.CollectAndBuild.RDS.ProductHeader currentProductHeader;

    public int recentlyAddedProductsCounter;

    // Current theme ID
    private string currentThemeID;


    private string lastScannedProductCode;

    private string lastScannedProductNumber;


    public string pdfViewerDocumentUrl;

    private ProductDetailSetter lastProductDetailSetter;


    public string CurrentThemeId
    {
        get { return currentThemeID; }
        set { currentThemeID = value; }
    }
    // Use this for initialization
    void Awake()
    {        
        Load();
        LoadRecentlyAddedProductsCounter();
    }

    /// <summary>
    /// Stores the product, the screen kind that opened it and its header together;
    /// GetLastProductDetailSetter later returns that kind.
    /// </summary>
    public void SetCurrentProductDetail(string value, ProductDetailSetter setter, ProductHeader productHeader)
    {        
        currentProductDetail = value;        
        lastProductDetailSetter = setter;
        currentProductHeader = productHeader;
    }

    public string GetCurrentProductDetail()
    {
        return currentProductDetail;
    }

    public ProductDetailSetter GetLastProductDetailSetter()
    {
        return lastProductDetailSetter;
    }

    public void SetCurrentProductInformation(LEGO.CollectAndBuild.RDS.ProductInformation productInfo)
    {
        currentProductInfo = productInfo;
    }

    public LEGO.CollectAndBuild.RDS.ProductInformation GetCurrentProductInformation()
    {
        return currentProductInfo;
    }

    public LEGO.CollectAndBuild.RDS.ProductHeader GetCurrentProductHeader()
    {
        return currentProductHeader;
    }

    public List<string> GetRegisteredProducts()
    {        
        // Returns copies, so changes by callers do not reach the stored lists or PlayerPrefs.
        return new List<string>(dataHolder.registeredProducts);
    }

    public List<string> GetFavouriteProducts()
    {
        return new List<string>(dataHolder.favouriteProducts);
    }

    public bool IsFavouriteProduct(string productId)
    {
        return dataHolder.favouriteProducts != null && dataHolder.favouriteProducts.Contains(productId);
    }

    public bool IsRegisteredProduct(string productId)
    {
        return dataHolder.registeredProducts != null && dataHolder.registeredProducts.Contains(productId);
    }

    public int GetRegisteredItemsCount()
    {
        return dataHolder.registeredProducts.Count;
    }

    public int GetFavouriteItemsCount()
    {
        return dataHolder.favouriteProducts.Count;
    }

    public void RegisterProduct(string productID, bool register)
    {        
        if (register)
        {
            if (!dataHolder.registeredProducts.Contains(productID))
            {
                // Inserting at 0 keeps the most recent registration first; a repeat registration
                // keeps its original position.
                dataHolder.registeredProducts.Insert(0, productID);
            }
        }
        else
        {
            if (dataHolder.registeredProducts.Contains(productID))
            {
                dataHolder.registeredProducts.Remove(productID);
            }
        }


        // Saves on every call, even when the list did not change.
        Save();
    }

    /// <summary>
    /// Each change saves the counter immediately and passes the new value to subscribers, for
    /// example 2 becomes 3 and they receive 3.
    /// </summary>
    public void IncreaseRecentlyAddedProductCounter()
    {
        recentlyAddedProductsCounter++;
        SaveRecentlyAddedProductsCounter();

        if (OnRecentlyAddedProductCounterUpdated != null)
        {
            OnRecentlyAddedProductCounterUpdated(recentlyAddedProductsCounter);
        }
    }


    public void ResetRecentlyAddedProductCounter()
    {       
        recentlyAddedProductsCounter = 0;        
        SaveRecentlyAddedProductsCounter();

        if (OnRecentlyAddedProductCounterUpdated != null)
        {
            OnRecentlyAddedProductCounterUpdated(recentlyAddedProductsCounter);
        }
    }

    public int GetRecentlyAddedProductsCounter()
    {
        return recentlyAddedProductsCounter;
    }

    private void SaveRecentlyAddedProductsCounter()
    {
        PlayerPrefs.SetInt(KEY_RECENTLY_ADDED_PRODUCTS_COUNTER, recentlyAddedProductsCounter);
        PlayerPrefs.Save();
    }

    private void LoadRecentlyAddedProductsCounter()
    {
        recentlyAddedProductsCounter = PlayerPrefs.GetInt(KEY_RECENTLY_ADDED_PRODUCTS_COUNTER, 0);
    }

    public string GetLastScannedProductCode()
    {
        return lastScannedProductCode;
    }

    public string GetLastScannedProductNumber()
    {
        return lastScannedProductNumber;
    }

    public void FavouriteProduct(string productID, bool favourite)
    {
        if (favourite)
        {
            if (!dataHolder.favouriteProducts.Contains(productID))
            {
                dataHolder.favouriteProducts.Insert(0, productID);
            }
        }
        else
        {
            // List.Remove does nothing for an absent id, so no Contains check is needed here.
            dataHolder.favouriteProducts.Remove(productID);
        }

        Save();
        
        // Tracking is told after saving, with the new favourite count; by default
        // IntegrationHubTracking debounces this per product.
        IntegrationHubTracking.Instance.TrackCustomFavorite(favourite, productID, GetFavouriteItemsCount());
    }

    public System.Action<int> OnRecentlyAddedProductCounterUpdated;


    private void Save()
    {
        var jsonData = JsonUtility.ToJson(dataHolder);
        PlayerPrefs.SetString(KEY, jsonData);
        PlayerPrefs.Save();
    }

    private void Load()
    {        
        dataHolder = new DataHolder();
        if (PlayerPrefs.HasKey(KEY))
        {
            string stringJson = PlayerPrefs.GetString(KEY);
            // Replaces the empty default when a saved copy exists, so the fresh DataHolder remains
            // only when nothing was saved.
            dataHolder = JsonUtility.FromJson<DataHolder>(stringJson);
        }
    }

    public void Clear()
    {
        if (PlayerPrefs.HasKey(KEY))
        {
            PlayerPrefs.DeleteKey(KEY);
        }
        PlayerPrefs.Save();
        Load();

        // Reloads the active scene so screens rebuild from the now-empty lists; the counter and
        // other PlayerPrefs keys are untouched.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void SetScannedProductCode(string code)
    {
        lastScannedProductCode = code;
    }

    public void SetScannedProductNumber(string number)
    {
        lastScannedProductNumber = number;
    }
}
