using System;
using System.Collections;
using LEGO.Core.Localization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Android;

namespace LEGO.CollectAndBuild
{
    using ScreenManagement;

    public class CameraScreenController : MonoBehaviour
    {
        public QRCodeDecodeController qrController;
        [SerializeField]
        private DeviceCameraController deviceCameraController;
        public CameraCrosshair crosshair;
        public DataManager dataManager;
        public StateManager stateManager;
        public LoadingPanel loadingPanel;
        [SerializeField]
        protected NoInternetPopUp noInternetPopUp;

        /// <summary>
        /// Together with lastInvalidCodeScanned, this stops the same invalid code from
        /// re-triggering feedback. A different code can trigger it at once.
        /// </summary>
        private float lastInvalidCodeScanTime = 0.0f;

        /// <summary>
        /// Debug options
        /// </summary>
        public bool DebugReset;

        private ICodeValidator codeValidator;
        private IEnumerator gotoConfirmationCoroutine;
        private IEnumerator checkAllowAgainCoroutine;
        private IEnumerator requestPermissionCoroutine;
        #region ScanningProperties
        public GameObject qrCameraScanner;
        #endregion

        private bool cameraActivated;

        public float secondsToWaitToConfirm = 1.3f;
        public float secondsToWaitInvalidCode = 4.0f;
        private string lastInvalidCodeScanned = "";

        private float secondsToWaitBeforeRequestingPermission = 0.2f;
        private float secondsToWaitBeforeChechingForPermissionAgain = 0.1f;

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        private void Awake()
        {
            cameraActivated = false;
            codeValidator = new QrCodeValidator();
            // The permission request waits until the screen's show animation finishes.
            GetComponent<Screen>().OnShowComplete += HandlerOnShowComplete;
        }

        private void HandlerOnShowComplete(IScreen obj)
        {
            if (Permission.HasUserAuthorizedPermission(Permission.Camera) == false)
            {
                // Kick off a coroutine, wait a little bit otherwise it looks too strange on load
                requestPermissionCoroutine = DelayedRequestPermission();
                StartCoroutine(requestPermissionCoroutine);
            }
        }

        private IEnumerator DelayedRequestPermission()
        {
            // Do this to give the Unity Engine a chance, on some platforms the native permission request dialogue
            // interfers with the openining animation that brings this page to life
            yield return null;
            yield return new WaitForSeconds(secondsToWaitBeforeRequestingPermission);

            if (Permission.HasUserAuthorizedPermission(Permission.Camera))
            {
                // Permission already there, go on
                ActivateCamera();
            }
            else
            {
                // Permission is not there, let's ask
                Permission.RequestUserPermission(Permission.Camera);

                // Make sure we know wether the permission has been given after a brief wait
                checkAllowAgainCoroutine = DelayedCheckHasUserAuthorizedCameraPermission();
                StartCoroutine(checkAllowAgainCoroutine);
            }
        }
 
        void Update()
        {
            if (DebugReset == true)
            {
                DebugReset = false;
                crosshair.Reset();
                qrController.Reset();
            }

            // The high rendering profile is requested every frame while the camera screen is
            // active.
            OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.HIGH);
        }

        private void OnEnable()
        {
            loadingPanel.Show(false, false, false);

            cameraActivated = false;

            lastInvalidCodeScanned = "";
            lastInvalidCodeScanTime = 0.0f;

            // The camera starts only after themes have loaded and only if permission is already
            // granted. Otherwise the permission flow starts it.
            LEGO.CollectAndBuild.RDS.RemoteDataService.Instance.GetThemes(themeList =>
            {
                if (isActiveAndEnabled && Permission.HasUserAuthorizedPermission(Permission.Camera))
                {
                    ActivateCamera();
                }
            });
        }

        private IEnumerator DelayedCheckHasUserAuthorizedCameraPermission()
        {
            yield return new WaitForSeconds(secondsToWaitBeforeChechingForPermissionAgain);

            // Wait while the permission dialog holds the focus
            while (Application.isFocused == false)
            {
                yield return null;
            }

            if (Permission.HasUserAuthorizedPermission(Permission.Camera))
            {
                // WE GO! We have permission
                ActivateCamera();
            }
            else
            {
                // We should land here if the permission hasn't been granted first time when it was asked for.... exit to room
                Debug.Log("NO PERMISSION, GO BACK to your ROOM!");
                // A refused permission leaves the screen. The check runs once the dialog has
                // closed and the application has focus again.
                stateManager.Back();
            }
        }

        private IEnumerator DelayGoBack()
        {
            yield return null;
            yield return null;
            yield return null;

            Debug.Log("DelayGoBack: GO BACK!");
            stateManager.Back();
        }
        private void GetReferences()
        {
            if (deviceCameraController == null)
            {
                deviceCameraController = qrCameraScanner.GetComponent<DeviceCameraController>();
            }
        }

        private void EnableDeviceCameraController(bool enable)
        {
            GetReferences();
            if (deviceCameraController != null)
            {
                deviceCameraController.enabled = enable;
            }
        }

        private void ShowCameraUIAndStartCamera(bool startCamera)
        {
            EnableDeviceCameraController(startCamera);

            this.qrCameraScanner.SetActive(true);
            this.crosshair.Reset();
        }
        
        private void ActivateCamera()
        {
            // ActivateCamera can be reached from both OnEnable and the permission coroutines. This
            // guard keeps the scan handler from being subscribed twice.
            if (cameraActivated == true)
            {
                return;
            }

            // Start the device camera
            ShowCameraUIAndStartCamera(true);

            // Reset and start the QR code decoder middleware
            this.qrController.Reset();
            this.qrController.StartWork();
            this.qrController.onQRScanFinished += QrControllerOnOnQrScanFinished;

            // Mark the camera as activated
            cameraActivated = true;
        }

        private void OnDisable()
        {
            // Everything set up by ActivateCamera is undone only if activation actually happened.
            if (cameraActivated == true)
            {
                // Stop the camera
                if (qrCameraScanner != null)
                {
                    qrCameraScanner.SetActive(false);
                }
                this.qrController.onQRScanFinished -= QrControllerOnOnQrScanFinished;

                // Stop the QR code middleware
                this.qrController.StopWork();
            }

            // Stop the go to confirmation coroutine in case it is running!
            if (gotoConfirmationCoroutine != null)
            {
                // Both the pending state change and the coroutine are cancelled, so leaving the
                // screen cannot still open confirmation.
                stateManager.CancelGoToConfirmation();
                StopCoroutine(gotoConfirmationCoroutine);
                gotoConfirmationCoroutine = null;
            }

            // Stop the check permission again coroutine in case it is running
            if (checkAllowAgainCoroutine != null)
            {
                StopCoroutine(checkAllowAgainCoroutine);
                checkAllowAgainCoroutine = null;
            }

            // Stop the request permission coroutine in case it is running
            if (requestPermissionCoroutine != null)
            {
                StopCoroutine(requestPermissionCoroutine);
                requestPermissionCoroutine = null;
            }
        }

        /// <summary>
        /// Delay, then trigger entering the confirmation state.
        /// </summary>
        /// <returns></returns>
        private IEnumerator GoToConfirmation()
        {
            // Wait.
            yield return new WaitForSeconds(secondsToWaitToConfirm);

            // Enter the state.
            stateManager.GoToConfirmation();
        }

        /// <summary>
        /// Extracts the product number from the string scanned by the camera
        /// </summary>
        /// <returns>The product number found in the code or -1 if that code has an unexpected format.</returns>
        /// <param name="scannedText">The string read by the camera.</param>
        private int GetProductNumberFromScannedText(string scannedText)
        {
            int productNumber = -1;
            
            // The number is read from the third-to-last slash-separated segment. For example, in
            // "a/b/0012345/x/y" it is "0012345", which gives 12345.
            string[] tokens = scannedText.Split('/');
            if (tokens.Length > 3)
            {
                // Leading zeros are trimmed before parsing. If parsing fails, TryParse sets
                // productNumber to 0, not -1.
                Int32.TryParse(tokens[tokens.Length - 3].TrimStart('0'), out productNumber);
            }

            return productNumber;
        }

        private bool CanProcessInvalidCode(string invalidCode)
        {
            // A code can be handled if it differs from the last invalid code, or if
            // secondsToWaitInvalidCode has passed since that code was scanned.
            bool canProcess = (Time.realtimeSinceStartup - lastInvalidCodeScanTime >= secondsToWaitInvalidCode || !lastInvalidCodeScanned.Equals(invalidCode, StringComparison.Ordinal));

            return canProcess;
        }

        public void QrControllerOnOnQrScanFinished(string str)
        {
            string parsedCode = "";
            int productNumber = GetProductNumberFromScannedText(str);

            // The popup is shown only when both services report offline. Scanning goes on either
            // way.
            if (IntegrationHubManager.Instance.Offline)
            {
                if (LEGO.CollectAndBuild.RDS.RemoteDataService.Instance.Offline)
                    noInternetPopUp.Show();
            }

            if (CanProcessInvalidCode(str) == false)
            {
                // Repeats of a recent invalid code are dropped silently, and the decoder resets to
                // scan again.
                qrController.Reset();
                return;
            }

            var validated = codeValidator.Validate(str, ref parsedCode);
            var productAlreadyLoaded = false;

            if (validated == true)
            {
                LEGO.CollectAndBuild.RDS.ProductData productData = null;

                if (productNumber != -1)
                {
                    productData = LEGO.CollectAndBuild.RDS.RemoteDataService.Instance.GetProductManager().GetProduct(productNumber.ToString());

                    // A product already held locally skips the network header lookup.
                    productAlreadyLoaded = (productData != null);
                }

                if (productAlreadyLoaded == true)
                {
                    string productNumberStr = productNumber.ToString();

                    // Sets the user already has open their details page directly and skip
                    // confirmation.
                    if (dataManager.IsFavouriteProduct(productNumberStr) ||
                        dataManager.IsRegisteredProduct(productNumberStr))
                    {
                        dataManager.SetCurrentProductDetail(productNumberStr, DataManager.ProductDetailSetter.MY_SETS, productData.info.header);
                        stateManager.GoToProductDetails();
                        return;
                    }
                    else
                    {
                        this.TriggerConfirmationScreen(parsedCode, productNumberStr);
                    }
                }
                else
                {
                    // The loading panel covers the remote lookup and is hidden again in the
                    // callback.
                    loadingPanel.Show(true, false, false);

                    LEGO.CollectAndBuild.RDS.RemoteDataService.Instance.GetProductHeader(parsedCode, header =>
                    {
                        loadingPanel.Show(false, false, false);

                        // If null, it is NOT a valid LEGO Code
                        if (header == null)
                        {
                            Debug.Log("Invalid(1) LEGO product code");

                            this.ProcessInvalidProduct(str);
                        }
                        else if (header.productInfoModel != null)
                        {
                            this.TriggerConfirmationScreen(parsedCode, header.productNumber);
                        }
                        else
                        {
                            this.ProcessInvalidProduct(str);
                        }
                    }, false);
                }
            }
            else
            {
                this.ProcessInvalidProduct(str);
            }
        }

        /// <summary>
        /// Mark the code as valid, show the crosshair and trigger the confirmation state if needed.
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="productNumber"></param>
        private void TriggerConfirmationScreen(string productCode, string productNumber)
        {
            this.crosshair.SetValid(true);

            dataManager.SetScannedProductCode(productCode);
            dataManager.SetScannedProductNumber(productNumber);

            // The qrController is not reset on the valid path, so no further scan arrives while
            // the confirmation delay runs.
            gotoConfirmationCoroutine = GoToConfirmation();
            StartCoroutine(gotoConfirmationCoroutine);
        }

        private void ProcessInvalidProduct(string str)
        {
            // Feedback and the invalid-code timestamp are updated only when the throttle allows
            // it. The decoder is always reset so scanning continues.
            if (CanProcessInvalidCode(str))
            {
                this.crosshair.SetValid(false);
                Handheld.Vibrate();
                lastInvalidCodeScanned = str;
                lastInvalidCodeScanTime = Time.realtimeSinceStartup;
            }

            qrController.Reset();
        }
    }
}
