/*
 * Runs the PDF viewer screen. On enable it switches the canvas to a layout that follows device
 * rotation, downloads the document through a cached downloader one frame later, and loads it from
 * the cached file. On disable it restores the portrait app layout and unloads the document. Viewer
 * events drive the back-to-top button and a page-change counter that triggers memory cleanup when
 * low memory is reported. Closing waits until the Screen reports its show is complete before
 * asking the state manager to go back. Every canvas-scaler tween is tagged with the game object's
 * instance ID, so any of them can be killed before another starts.
 */
using DG.Tweening; 
using LEGO.Core.Localization;
using LEGO.ModelSDK;
using Paroxe.PdfRenderer;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Events;
using System;
using LEGO.CollectAndBuild;
using LEGO.CollectAndBuild.RDS;

namespace LEGO.CollectAndBuild
{
    using ScreenManagement;

    public class PDFViewerScreenController : MonoBehaviour
    {
        public DataManager dataManager;
        public StateManager stateManager;
        [SerializeField] protected PDFViewer pDFViewer;
        [SerializeField] protected BackToTop backToTop;
        public CanvasScaler canvasScaler;
        public RectTransform pdfTemplatePageView;
        public GameObject progressBar;

        private readonly ScreenOrientation appCanvasOrientation = ScreenOrientation.Portrait;
        private readonly ScreenOrientation pdfCanvasOrientation = ScreenOrientation.AutoRotation;
        private readonly float pdfScreenCanvasMatchValue = 0.5f;
        /// <summary>
        /// This readonly field has no initializer, so it stays 0, which matches the app canvas
        /// fully to width.
        /// </summary>
        private readonly float appCanvasMatchValue;

        private CachedFileDownloader cachedFileDownloader;
        /// <summary>
        /// Set only by the Screen's OnShowComplete event. GoBackToPreviousScreenCo waits on it, so
        /// a close requested mid-animation is deferred rather than dropped.
        /// </summary>
        private bool screenShowCompleted;

        /// <summary>
        /// Counts page changes since the last cleanup check or document load. With the limit of 10,
        /// the eleventh change runs the check and resets the counter to 0.
        /// </summary>
        private int pdfPageChangesCounter = 0;
        private const int pdfPageChangesToTriggerMemoryCleanup = 10; // 10 is just a good value that's working well

        private void OnEnable()
        {
            RemoteDataService.Instance.onNetworkConnectionError += OnNetworkConnectionErrorHandler;

            SetPDFCanvas(true);

            screenShowCompleted = false;
            GetComponent<Screen>().OnShowComplete += ShowScreenCompleted;

            pdfTemplatePageView.sizeDelta = new Vector2(0, 0);
            pDFViewer.PageFitting = PDFViewer.PageFittingType.ViewerWidth;

            if (backToTop != null)
            {
                pDFViewer.OnDocumentLoaded += backToTop.PDFDocumentLoaded;
                pDFViewer.OnDocumentUnloaded += backToTop.PDFDocumentUnloaded;
                backToTop.gameObject.SetActive(false); // Hide back to top button until it has to be shown
            }

            pDFViewer.OnDocumentLoaded += OnPdfLoaded;
            pDFViewer.OnCurrentPageChanged += OnPdfCurrentPageChanged;

            progressBar.SetActive(true);

            // Without a CachedFileDownloader on this object nothing is downloaded, and the
            // progress bar stays visible.
            cachedFileDownloader = GetComponent<CachedFileDownloader>();
            if (cachedFileDownloader == null)
                return;

            StartCoroutine(DownloadAndCacheDocumentCo());
        }

        private IEnumerator DownloadAndCacheDocumentCo()
        {
            yield return null; // Wait for the other OnEnable calls to finish before performing the PDF download

            cachedFileDownloader.StopRequestInProgress(); // Stop any request that might be left over

            // The callback receives a success flag, the local cached path and the requested URL.
            // On success the file is loaded starting at page index 0; otherwise the screen closes
            // itself.
            cachedFileDownloader.DownloadAndCacheFile(dataManager.pdfViewerDocumentUrl, (success, filePath, url) =>
            {
                // Only process own request and ignore potentially late comers from the previous instruction
                if (url != dataManager.pdfViewerDocumentUrl) return;

                progressBar.SetActive(false);

                // Process response
                if (success)
                {
                    pDFViewer.FileURL = dataManager.pdfViewerDocumentUrl; // this is just for tracking the URL
                    pDFViewer.LoadDocumentFromFile(filePath, 0);
                }
                else
                {
                    GoBackToPreviousScreen(false);
                }
            });
        }

        private void OnDisable()
        {
            GetComponent<Screen>().OnShowComplete -= ShowScreenCompleted;

            RemoteDataService.Instance.onNetworkConnectionError -= OnNetworkConnectionErrorHandler;
            if (backToTop != null)
            {
                pDFViewer.OnDocumentLoaded -= backToTop.PDFDocumentLoaded;
                pDFViewer.OnDocumentUnloaded -= backToTop.PDFDocumentUnloaded;
            }
            pDFViewer.OnDocumentLoaded -= OnPdfLoaded;
            pDFViewer.OnCurrentPageChanged -= OnPdfCurrentPageChanged;

            // Killing the canvas tween first keeps a still-running PDF tween from overwriting the
            // app match value and portrait orientation that are set directly below.
            DOTween.Kill(gameObject.GetInstanceID(), complete:false);
            canvasScaler.matchWidthOrHeight = appCanvasMatchValue;
            UnityEngine.Screen.orientation = appCanvasOrientation;

            Input.multiTouchEnabled = false;
            pDFViewer.UnloadDocument();
        }

        public void Update()
        {
            // Scroll velocity above 2 on either axis, for example a fling of (0, -350), switches
            // rendering to the high performance profile on every frame of the scroll. Nothing here
            // lowers it again.
            if (Mathf.Abs(pDFViewer.m_Internal.m_ScrollRect.velocity.x) > 2 || Mathf.Abs(pDFViewer.m_Internal.m_ScrollRect.velocity.y) > 2)
            {
                OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.HIGH);
            }
        }

        private void OnPdfLoaded(PDFViewer sender, PDFDocument document)
        {
            // A null document is ignored, so the back-to-top button stays hidden when loading
            // produces no document.
            if (document != null)
            {
                pdfPageChangesCounter = 0;
                if (backToTop != null)
                    backToTop.gameObject.SetActive(true); // Finally, show back to top button
            }
        }

        private void OnPdfCurrentPageChanged(PDFViewer sender, int oldPageIndex, int newPageIndex)
        {
            pdfPageChangesCounter++;
            if (pdfPageChangesCounter > pdfPageChangesToTriggerMemoryCleanup)
            {
                pdfPageChangesCounter = 0;

                // Cleanup runs only when RemoteDataService reports low memory; otherwise the
                // counter just resets.
                if (RemoteDataService.LowMemory)
                {
                    Resources.UnloadUnusedAssets();
                    System.GC.Collect();
                }
            }
        }
        
        private void ShowScreenCompleted(IScreen screen)
        {
            screenShowCompleted = true;
        }

        public void OnClickCloseScreenButton()
        {
            GoBackToPreviousScreen();
        }

        private void GoBackToPreviousScreen(bool trackPdfProgress = true)
        {
            // Goes through a coroutine so the close can wait for the show animation to finish.
            StartCoroutine(GoBackToPreviousScreenCo(trackPdfProgress));
        }

        private IEnumerator GoBackToPreviousScreenCo(bool trackPdfProgress)
        {
            // Wait until the screen is done showing.
            while (!screenShowCompleted)
                yield return null;

            Input.multiTouchEnabled = false;
            SetPDFCanvas(false);

            stateManager.Back();
        }

        /// <summary>
        /// On a network error only the layout returns to the portrait app settings; the screen
        /// itself stays open.
        /// </summary>
        private void OnNetworkConnectionErrorHandler()
        {
            SetPDFCanvas(false);
        }

        /// <summary>
        /// Turning on tweens the match value to 0.5 over 0.5 s and unlocks rotation. Turning off
        /// tweens back to the app value over 0.1 s, locks portrait and forces a canvas update when
        /// done. Each direction kills the previous tween with the same ID without completing it, so
        /// the new tween starts from wherever the old one stopped.
        /// </summary>
        private void SetPDFCanvas(bool on)
        {
            if (on)
            {
                DOTween.Kill(gameObject.GetInstanceID(), complete:false);
                DOTween.To(() => canvasScaler.matchWidthOrHeight, (float x) => canvasScaler.matchWidthOrHeight = x, pdfScreenCanvasMatchValue, 0.5f).SetId(gameObject.GetInstanceID()).Play();
                UnityEngine.Screen.orientation = pdfCanvasOrientation;
            }
            else
            {
                DOTween.Kill(gameObject.GetInstanceID(), complete:false);
                DOTween.To(() => canvasScaler.matchWidthOrHeight, (float x) => canvasScaler.matchWidthOrHeight = x, appCanvasMatchValue, 0.1f).SetId(gameObject.GetInstanceID()).OnComplete(CanvasScalerAdjustComplete).Play();
                UnityEngine.Screen.orientation = appCanvasOrientation;
            }
        }

        private void CanvasScalerAdjustComplete()
        {
            Canvas.ForceUpdateCanvases();
        }
        

    }
}
