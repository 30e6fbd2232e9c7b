/*
 * Builds the building-instructions list for the product currently selected in the data manager. On
 * enable it fills the name and number headers and creates one placeholder button for each
 * instruction set the header counts. Once the remote product data is confirmed valid, it requests
 * each instruction set by index and fills the matching button as each reply arrives. Returning
 * from the PDF viewer state skips this rebuild and only fades the overlay out, while clicking a
 * button fades the overlay in. Canvas pixel-perfect rendering is on while the screen is enabled
 * and off once it is disabled.
 */
using System.Collections.Generic;
using DG.Tweening;
using static LEGO.CollectAndBuild.LocalizeAndStyle;
using LEGO.CollectAndBuild.RDS;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace LEGO.CollectAndBuild
{
    public class PDFInstructionsScreenController : MonoBehaviour
    {
        public DataManager dataManager;
        public StateManager stateManager;
        public RemoteDataService remoteDataService;
        public TextMeshProUGUI productNameText;
        public TextMeshProUGUI productNumberText;

        private string currentProductNumber;
        private ProductInformation productInfo;

        public GameObject pdfInstructionsButtonPrefab;

        public ScrollRect scrollRect;
        public Transform pdfInstructionsContainer;
        private List<PDFInstructionsButton> pdfInstructionsButtons = new List<PDFInstructionsButton>();

        public CanvasGroup overlayCanvasGroup;
        public CanvasScaler canvasScaler;


        void OnEnable()
        {
            EnablePixelPerfect(true);
            // Coming back from the viewer keeps the existing buttons and scroll position; any
            // other previous state rebuilds everything and hides the overlay.
            if (!stateManager.StateComingFromIs("Base Layer.PDFViewer"))
            {
                Init();
                overlayCanvasGroup.gameObject.SetActive(false);
                return;
            }

            FadeOutOverlay();
        }


        void OnDisable()
        {
            EnablePixelPerfect(false);
        }

        void EnablePixelPerfect(bool on)
        {
            canvasScaler.gameObject.GetComponent<Canvas>().pixelPerfect = on;
        }

        void Init()
        {
            // get the last product number we recentlys scanned
            currentProductNumber = dataManager.GetCurrentProductDetail();

            // get this product information from the product cache
            productInfo = dataManager.GetCurrentProductInformation();

            // Set up the headers
            productNameText._SetTextWithStyle (productInfo.header.name,         TMProStyle.TitleLarge);
            productNumberText._SetTextWithStyle (productInfo.header.productNumber, TMProStyle.NumberLarge);

            // list is probably scrolled up, each scroll is new instance
            scrollRect.verticalNormalizedPosition = 1f;

            // The buttons must exist before any instruction request starts, because
            // BuildingInstructionsReceived looks up pdfInstructionsButtons by the request index.
            InitPdfInstructionsButtons(productInfo.header.buildingInstructionsCount);

            // Fetch the product building instructions
            remoteDataService.MakeSureProductDataAreValid(currentProductNumber, 
                (refreshed) => { RetrievePDFInstructionsCoverImages(); }  // possibly async
            );
        }

        private void InitPdfInstructionsButtons(int numButtons)
        {
            // clear the old ones if an older product details view was showed
            ClearPdfInstructionsButtons();

            // A count of zero or less creates no buttons, so later replies would have no button to
            // fill.
            for (int i=0; i<numButtons; i++)
            {
                PDFInstructionsButton newButton = Instantiate(pdfInstructionsButtonPrefab, pdfInstructionsContainer).GetComponent<PDFInstructionsButton>();

                newButton.buttonClicked += FadeInOverlay;

                newButton.ShowLoadingPanel(true, true);

                // we have to provide the reference due to the generated/instantiated object(s)
                newButton.dataManager = dataManager;

                pdfInstructionsButtons.Add(newButton);
            }
        }

        private void ClearPdfInstructionsButtons()
        {
            foreach (PDFInstructionsButton button in pdfInstructionsButtons)
            {
                Destroy(button.gameObject);
            }

            pdfInstructionsButtons.Clear();
        }

        private void RetrievePDFInstructionsCoverImages()
        {
            int buildingInstructionsCount = productInfo.header.buildingInstructionsCount;

            // Both this loop and the button loop read buildingInstructionsCount from productInfo,
            // so request i lines up with the button created at position i.
            for (int i=0; i<buildingInstructionsCount; i++)
            {
                remoteDataService.GetProductBuildingInstructions(
                    currentProductNumber,
                    i,
                    BuildingInstructionsReceived
                );
            }
        }

        private void BuildingInstructionsReceived(string productNumber, int index, BuildingInstructions buildingInstructions)
        {
            Debug.Log("+++++++++ BUILD INSTR RECEIVED 1");
            // Drops replies for any product other than the one now shown, such as a late answer to
            // a request made before the screen was set up for another product.
            if (productNumber != currentProductNumber) { return; }

            Debug.Log("+++++++++ BUILD INSTR RECEIVED 2");
            // The shown number is one-based, so the reply for index 0 is labelled 1.
            pdfInstructionsButtons[index].SetBuildingInstructionsInfo(buildingInstructions, productNumber, index + 1);
            pdfInstructionsButtons[index].ShowLoadingPanel(false, false);
        }

        private void FadeOutOverlay()
        {
            // DOKill(false) stops a running fade without completing it, so that fade's OnComplete
            // never deactivates the overlay after this call.
            overlayCanvasGroup.DOKill(false);
            overlayCanvasGroup.gameObject.SetActive(true);

            overlayCanvasGroup.alpha = 1f;
            // Fades from fully opaque to transparent over one second, then deactivates the
            // overlay.
            overlayCanvasGroup.DOFade(0, 1f).OnComplete(
                () => overlayCanvasGroup.gameObject.SetActive(false)
            ).Play();
        }

        private void FadeInOverlay()
        {
            overlayCanvasGroup.DOKill(false);
            overlayCanvasGroup.gameObject.SetActive(true);

            overlayCanvasGroup.alpha = 0f;
            // Fades in over 0.3 seconds and leaves the overlay active; it is only faded out again
            // when the screen is re-enabled from the viewer.
            overlayCanvasGroup.DOFade(1f, 0.3f).Play();
        }
    }
}
