using UnityEngine;
using UnityEngine.UI;
using static LEGO.CollectAndBuild.LocalizeAndStyle;
using TMPro;
using LEGO.CollectAndBuild.RDS;

namespace LEGO.CollectAndBuild
{
    /// <summary>
    /// Confirms the last scanned set and registers it only once the product header carries a
    /// primary image; otherwise shows the error icon and message instead.
    /// </summary>
    public class ConfirmationScreenController : MonoBehaviour
    {
        public DataManager dataManager;
        public AssetManager assetManager;
        public Image ProductImage;
        public RemoteDataService remoteDataService; // <- this is the service that provides access to remote data
        
        // Auxiliary loading panel
        public LoadingPanel loadingPanel;
        public GameObject    checkmark;
        public GameObject    imageErrorIcon;

        public Image         image;

        public TextMeshProUGUI productNameText;
        public TextMeshProUGUI productNumberText;
        public TextMeshProUGUI congratulationsMessage;
        public TextMeshProUGUI errorMessage;

        public SoundPlayer   soundPlayer;

        public TMProStyle    nameStyle;
        public TMProStyle    productNumberStyle;

        protected IntegrationHubManager integrationHub;

        void OnEnable()
        {
            // Init integration hub manager, if we're on autonomous mode
            Init();
            // Init runs before Clean and the remote calls so that Redeem at the end of OnEnable
            // has a hub reference to use when one exists in the scene.
            Clean();

            // Get the last product number we scanned
            string productNumber = dataManager.GetLastScannedProductNumber();
            
            // Get the code of the barcode that was scanned to get this product
            string barcode = dataManager.GetLastScannedProductCode();

            // Show the internal loading panel
            loadingPanel.Show(true);
            checkmark.SetActive(false);
            imageErrorIcon.SetActive(false);
            
            // Start loading the product info
            remoteDataService.GetProductHeader(productNumber, 
                (product) => {
                    // The registration check below reads product.primaryImage from the header, not
                    // the primaryImage passed to this callback, so the image request is awaited
                    // but its result is not what decides.
                    remoteDataService.GetProductPrimaryImage(productNumber, (productNumberInfo, primaryImage) =>
                    {
                        // When we have the image, our work is done.
                        // It's important to check that we have a valid image, because we want
                        // to confirm we're registering a product not just from a barcode, but
                        // from one with a valid image.
                        if (product.primaryImage != null) {
                            checkmark.SetActive(true);
                            Sprite image = product.primaryImage;
                            // The aspect ratio is width over height, e.g. a 400x300 sprite gives
                            // 1.333; the sprite is only assigned when the image has an
                            // AspectRatioFitter.
                            if (this.image != null && image != null)  {
                                AspectRatioFitter fitter = this.image.GetComponent<AspectRatioFitter>();
                                if (fitter != null)
                                {
                                    fitter.aspectRatio = image.rect.width / image.rect.height;
                                    this.image.sprite = image;
                                }
                            }
                            productNameText._SetTextWithStyle(product.name, nameStyle);
                            productNumberText._SetTextWithStyle(product.productNumber, productNumberStyle);
                            // This plain assignment replaces whatever text the styled call above
                            // produced for the product number.
                            productNumberText.text = product.productNumber;
                            // Registration happens only on this branch, so a set whose header has
                            // no primary image is never added to the owned sets.
                            dataManager.RegisterProduct(product.productNumber, true);

                            congratulationsMessage.gameObject.SetActive(true);
                            soundPlayer.PlaySound();
                        }
                        else {
                            imageErrorIcon.SetActive(true);
                            errorMessage.gameObject.SetActive(true);
                        }

                        // Hide the loading panel
                        loadingPanel.Show(false);
                        Debug.Log(product.name);
                    });
                }, true);

            // [Integration] The first time we're here, we proceed to redeem the barcode we scanned,
            // to validate it on the Integration Hub side
            Redeem(barcode);
        }

        /// <summary>
        /// Runs on every OnEnable, right after the product request starts, and does not wait for it
        /// to finish.
        /// </summary>
        protected void Redeem(string lastScannedProductCode)
        {
            if (integrationHub != null)
            {
                integrationHub.RedeemCode(lastScannedProductCode);
            }
        }

        /// <summary>
        /// Resets the widgets from the previous confirmation so a new scan does not briefly show
        /// old values; the null checks only cover the optional fields.
        /// </summary>
        protected void Clean()
        {
            if(image != null)
            {
                image.sprite = null;
            }

            if(congratulationsMessage != null)
            {
                congratulationsMessage.gameObject.SetActive(false);
            }

            if (errorMessage != null)
            {
                errorMessage.gameObject.SetActive(false);
            }

            productNameText.text = "";
            productNumberText.text = "";
        }

        protected void Init()
        {
            // [Integration] Make sure we have an instance of the integration hub manager.
            // This will be the case if we're running this project in autonomous more.
            if(integrationHub == null)
            {
                // Cached after the first lookup, so the scene is searched only until a manager has
                // been found.
                integrationHub = Object.FindObjectOfType<IntegrationHubManager>();
                if(integrationHub == null)
                {
                    Debug.LogWarning("We're assuming there has to be at least one IntegrationHubManager in the scene. Make sure this is on purpuse");
                }
            }
        }
    }
}
