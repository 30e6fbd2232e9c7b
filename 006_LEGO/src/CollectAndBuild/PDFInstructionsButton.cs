/*
 * A button that previews a building-instructions booklet and opens its PDF.
 * SetBuildingInstructionsInfo stores the booklet data, fits its image (or a default one) into a
 * 1000-unit box and fades it in. A click records the PDF URL in the DataManager, opens the PDF
 * viewer and tracks the booklet.
 */
using LEGO.CollectAndBuild.RDS;
using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace LEGO.CollectAndBuild
{
	public class PDFInstructionsButton : MonoBehaviour
	{
		public StateManager stateManager;
		[HideInInspector] public DataManager dataManager;

		public LoadingPanel loadingPanel;

		private BuildingInstructions pdfBuildingInstruction;
		public Image image;
		public Button button;

		private string productNumber;
		private int bookletNumber;

		public Sprite defaultImage;

		private float defaultImageSize = 1000f;

		public void SetBuildingInstructionsInfo(BuildingInstructions info, string prodNumber, int bookNumber)
		{
			if (info == null)
			{
				return;
			}

			// OnSelect needs these stored values, so a click only works after a call with non-null
			// info.
			pdfBuildingInstruction = info;
			productNumber = prodNumber;
			bookletNumber = bookNumber;
			if (info.image == null)
			{
				image.sprite = defaultImage;
			}
			else
			{
				image.sprite = info.image;
			}

			float newWidth, newHeight;
			float spriteRatio = image.sprite.textureRect.width / image.sprite.textureRect.height;
			// The longer side becomes 1000: a 1600 by 1000 image gives 1000 by 625, and an 800 by
			// 1200 image gives about 667 by 1000.
			if (spriteRatio >= 1.0f)
			{
				newWidth = defaultImageSize;
				newHeight = defaultImageSize / spriteRatio;
			}
			else
			{
				newHeight = defaultImageSize;
				newWidth = defaultImageSize * spriteRatio;
			}

			RectTransform rTransform = image.GetComponent<RectTransform>();
			// Kills any size tween still running on the image, such as the loading one, before
			// starting the new one.
			rTransform.DOKill();
			rTransform.DOSizeDelta(new Vector2(newWidth, newHeight), 0.5f).SetEase(Ease.OutSine).Play();
			image.color = new Color32(255, 255, 225, 0);
			image.DOFade(1, 1).Play();
			OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.HIGH, 1);

			button.onClick.AddListener(OnSelect);
		}

		public System.Action buttonClicked;
		private void OnSelect()
		{
			if (buttonClicked != null)
			{
				buttonClicked();
			}
			

			// On devices reporting 2048 MB of memory or less, theme and product images are
			// released before the viewer opens.
			if (SystemInfo.systemMemorySize <= 2048)
			{
				RemoteDataService.Instance.GetThemeManager().ReleaseImages();
				RemoteDataService.Instance.FreeAllProductImages(productNumber);
			}

			dataManager.pdfViewerDocumentUrl = pdfBuildingInstruction.url;
			stateManager.GoToPDFViewer();

			IntegrationHubTracking.Instance.TrackStatePdfInstructionsBooklet(productNumber, bookletNumber);
		}

		public void ShowLoadingPanel(bool show, bool delayed = false)
		{
			if (loadingPanel)
			{
				loadingPanel.Show(show, true, delayed);
				if (show)
				{
					// The image grows from zero to the size of the loading panel's first child
					// over 0.1 s.
					RectTransform loadingTransform = loadingPanel.GetComponent<RectTransform>().GetChild(0).GetComponent<RectTransform>();
					RectTransform rTransform = image.GetComponent<RectTransform>();
					float newWidth = loadingTransform.sizeDelta.x;
					float newHeight = loadingTransform.sizeDelta.y;

					rTransform.sizeDelta = new Vector2(0, 0);
					rTransform.DOSizeDelta(new Vector2(newWidth, newHeight), 0.1f).SetEase(Ease.OutSine).Play();
					OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.HIGH, 1);
				}
			}
		}
	}
}
