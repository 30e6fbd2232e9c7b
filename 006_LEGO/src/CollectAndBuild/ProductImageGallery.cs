/*
 * Slides through a product's images using two holders: the main one rests at x 0 and the next one
 * is parked one gallery width to the side. A transition loads the target image into the next
 * holder and tweens both holders. When it completes, the index moves, that image is loaded into
 * the main holder and the positions reset. Images arrive separately through AddProductImage and
 * are stored by index, and a holder whose image has not arrived shows its loading panel. Swipes
 * and buttons both lead to GoToNextImage and GoToPreviousImage, and navigation is locked while a
 * slide runs.
 */
using System.Collections.Generic;
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
	public class ProductImageGallery : MonoBehaviour
    {
		/// <summary>
		/// When true, navigation stops at the first and last image and dots track the index; when
		/// false it wraps around as long as there are at least two images.
		/// </summary>
		public bool UseNavigationPoints;	
		
		public Button previousImageButton;
		public Button nextImageButton;

		public RectTransform mainImageHolder;
		public RectTransform nextImageHolder;

		public Image mainImage;
		public Image nextImage;
		
		public LoadingPanel mainLoadingPanel;
		public LoadingPanel nextLoadingPanel;

		private int currentImageIndex;
		private int nextImageIndex;
		private int maxImagesNum;
		
		/// <summary>
		/// Loaded sprites by image index; an index stays absent until its sprite has been added.
		/// </summary>
		private Dictionary<int, Sprite> indexToImages = new Dictionary<int, Sprite>();
		
		public List<ImageGaleryNavigationPoint> navigationPoints = new List<ImageGaleryNavigationPoint>();
		public Transform navigationPointsHolder;
		public GameObject navigationPointPrefab;
		
		public float galeryWidth;
		private const float ANIMATION_DURATION = 0.3f;

		private UIGestures uiGestures;

		/// <summary>
		/// Cleared for the length of a slide so gestures and buttons cannot start a second slide on
		/// top of it.
		/// </summary>
		private bool imageNavigationEnabled = true;

		public Action<int, int> OnTransitionFinishedEvent;
		public Action<int, int> OnTransitionStartedEvent;
		public Action OnNavigationButtonPressedEvent;

		void Awake()
		{
			uiGestures = GetComponent<UIGestures>();
		}

		void OnEnable()
		{
			// Width is read again on enable because every holder position is a multiple of it.
			galeryWidth = GetComponent<RectTransform>().rect.width;
			SetMainImageAnchorPosX(0f);
			SetNextImageAnchorPosX(galeryWidth);

			if (uiGestures != null)
			{
				uiGestures.OnGestureEvent += OnGestureEvent;
			}

			imageNavigationEnabled = true;
		}

		void OnDisable()
		{
			if (uiGestures != null) 
			{
				uiGestures.OnGestureEvent -= OnGestureEvent;
			}
			
			mainLoadingPanel.Show(false, false, false);		
			nextLoadingPanel.Show(false, false, false);		
		}

		private void OnGestureEvent(UIGestures.GestureType gestureType)
		{
			if(!imageNavigationEnabled)
				return;
			
			// Swiping left brings in the next image and swiping right the previous one; other
			// gesture types are ignored.
			switch (gestureType)
			{
				case UIGestures.GestureType.SwipeLeft:
					GoToNextImage();
					break;
				
				case UIGestures.GestureType.SwipeRight:
					GoToPreviousImage();
					break;
			}
		}

		public void OnPreviousImageButtonPressed()
		{
			GoToPreviousImage();
			// Raised whether or not a slide actually started.
			OnNavigationButtonPressedEvent?.Invoke();
		}

		public void OnNextImageButtonPressed()
		{
			GoToNextImage();
			OnNavigationButtonPressedEvent?.Invoke();
		}

		public void GoToNextImage()
		{
			// Example without dots and 3 images: from index 2 the target wraps to 0; with dots the
			// same call does nothing at index 2.
			if ((UseNavigationPoints && currentImageIndex < maxImagesNum - 1) || (!UseNavigationPoints && maxImagesNum > 1))
			{
				EnableNavigation(false);
				// Parks the incoming holder on the right so it enters from that side while the
				// main holder leaves to the left.
				SetNextImageAnchorPosX(galeryWidth);
				ShowNextImage(true);

				if (currentImageIndex < maxImagesNum - 1)
				{
					nextImageIndex = currentImageIndex + 1;
				}
				else
				{
					nextImageIndex = 0;
				}                
				SetNextImage(nextImageIndex);
				// Only the main holder's tween carries the completion callback; both use the same
				// duration and ease.
				mainImageHolder.DOAnchorPosX(-galeryWidth, ANIMATION_DURATION).SetEase(Ease.OutQuint).OnComplete(OnSlideToNextImageComplete).Play();
				nextImageHolder.DOAnchorPosX(0f, ANIMATION_DURATION).SetEase(Ease.OutQuint).Play();
				OnTransitionStartedEvent?.Invoke(nextImageIndex, maxImagesNum);
				OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.HIGH, 1f);
			}
		}

		public void GoToPreviousImage()
		{
			if ((UseNavigationPoints && currentImageIndex > 0) || (!UseNavigationPoints && maxImagesNum > 1))
			{
				EnableNavigation(false);
				// For the previous image the incoming holder starts on the left; the completion
				// handler moves it back to the right.
				SetNextImageAnchorPosX(-galeryWidth);
				ShowNextImage(true);
				// From index 0 this wraps to the last image, e.g. 2 when there are 3.
				nextImageIndex = currentImageIndex == 0 ? maxImagesNum - 1 : currentImageIndex - 1;

				SetNextImage(nextImageIndex);
				mainImageHolder.DOAnchorPosX(galeryWidth, ANIMATION_DURATION).SetEase(Ease.OutQuint).OnComplete(OnSlideToPreviousImageComplete).Play();
				nextImageHolder.DOAnchorPosX(0f, ANIMATION_DURATION).SetEase(Ease.OutQuint).Play();
				OnTransitionStartedEvent?.Invoke(nextImageIndex, maxImagesNum);
				OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.HIGH, 1f);
			}
		}

		private void OnSlideToNextImageComplete()
		{
			// Repeats the wrap rule used for nextImageIndex, so the new index matches the image
			// already shown in the next holder.
			if (currentImageIndex < maxImagesNum - 1)
			{
				currentImageIndex++;
			}
			else
			{
				currentImageIndex = 0;
			}
			
			SetCurrentIndex(currentImageIndex);
			
			SetMainImage(currentImageIndex);
			// With the main holder back at 0 and showing the new image, the next holder can be
			// hidden without a visible jump.
			SetMainImageAnchorPosX(0f);
			SetNextImageAnchorPosX(galeryWidth);
			ShowNextImage(false);

			EnableNavigation(true);
			// Needed after EnableNavigation(true), which turns both buttons on; in dot mode this
			// switches off the button at an end.
			UpdateNavigationButtonsActiveState();
			
			OnTransitionFinishedEvent?.Invoke(currentImageIndex, maxImagesNum);
		}

		private void OnSlideToPreviousImageComplete()
		{
			if (currentImageIndex == 0)
			{
				currentImageIndex = maxImagesNum - 1;
			}
			else
			{
				currentImageIndex--;
			}
			
			SetCurrentIndex(currentImageIndex);
		
			SetMainImage(currentImageIndex);
			SetMainImageAnchorPosX(0f);
			SetNextImageAnchorPosX(galeryWidth);
			ShowNextImage(false);

			EnableNavigation(true);
			UpdateNavigationButtonsActiveState();
			
			OnTransitionFinishedEvent?.Invoke(currentImageIndex, maxImagesNum);
		}


		/// <summary>
		/// Falls back to a null sprite and the loading panel when the image has not arrived yet;
		/// AddProductImage fills it in later.
		/// </summary>
		void SetMainImage(int index) 
		{
			if (indexToImages.ContainsKey(index))
			{
				mainImage.sprite = indexToImages[index];
				mainLoadingPanel.Show(false);
			}
			else
			{
				mainImage.sprite = null;
				mainLoadingPanel.Show(true);
			}
		}
		
		void SetNextImage(int index) 
		{
			if (indexToImages.ContainsKey(index))
			{
				nextImage.sprite = indexToImages[index];
				nextLoadingPanel.Show(false);
			}
			else 
			{
				nextImage.sprite = null;
				nextLoadingPanel.Show(true);
			}
		}
		

		/// <summary>
		/// Resets positions and counts for a set of imagesNum images; sprites already stored stay
		/// until ClearImages. Buttons appear only for two or more images, and both loading panels
		/// show until images are added.
		/// </summary>
		public void Init(int imagesNum)
		{
			galeryWidth = GetComponent<RectTransform>().rect.width;
			SetGalerySize(imagesNum);
			ShowNavigationButtons(imagesNum > 1);

			SetMainImageAnchorPosX(0f);
			ShowNextImage(false);
			SetNextImageAnchorPosX(galeryWidth);
			if (UseNavigationPoints)
			{
				SetNavigationPointsNum(imagesNum);
			}
			ShowNavigationPoints(UseNavigationPoints);
			SetCurrentIndex(0);
			mainLoadingPanel.Show(true);		
			nextLoadingPanel.Show(true);		
		}

		private void SetCurrentIndex(int index)
		{
			currentImageIndex = index;
			if (UseNavigationPoints)
			{
				UpdateNavigationPoints();
			}
			UpdateNavigationButtonsActiveState();
		}
		
		public void ClearImages()
		{
			nextImage.sprite = null;
			mainImage.sprite = null;
			indexToImages.Clear();
			maxImagesNum = 0;
			
			SetCurrentIndex(0);
		}

		/// <summary>
		/// Only the first sprite for an index is kept. Index 0 always goes to the main holder and
		/// also activates the gallery; other indices go to the holder currently showing that index,
		/// or are just stored.
		/// </summary>
		public void AddProductImage(int index, Sprite sprite)
		{
			if (indexToImages.ContainsKey(index))
			{
				return;
			}

			indexToImages[index] = sprite;

			if (index == 0)
			{
				SetMainImage(sprite);
				Show(true);
			}
			else if (index == currentImageIndex)
			{
				SetMainImage(sprite);	
			}
			else if (index == nextImageIndex)
			{
				SetNextImage(sprite);
			}
		}

		private void SetGalerySize(int size)
		{
			maxImagesNum = size;
		}

		public void SetNavigationPointsNum(int navigationPointsNum)
		{
			ClearNavigationPoints();
			for (int i = 0; i < navigationPointsNum; i++)
			{
				// The prefab must carry an ImageGaleryNavigationPoint, since
				// UpdateNavigationPoints calls into every entry.
				GameObject newNavPoint = Instantiate(navigationPointPrefab, navigationPointsHolder);
				navigationPoints.Add(newNavPoint.GetComponent<ImageGaleryNavigationPoint>());
			}
		}

		private void ClearNavigationPoints()
		{
			foreach (ImageGaleryNavigationPoint np in navigationPoints)
			{
				Destroy(np.gameObject);
			}
			navigationPoints.Clear();
		}

		public void ShowNavigationPoints(bool show)
		{
			if (navigationPointsHolder != null)
			{
				navigationPointsHolder.gameObject.SetActive(show);
			}
		}

		void UpdateNavigationPoints()
		{
			if (navigationPoints != null)
			{
				for (int i = 0, count = navigationPoints.Count; i < count; i++)
				{
					if (i == currentImageIndex)
					{
						navigationPoints[i].SetCurrent();
					}
					else
					{
						navigationPoints[i].SetNext();
					}
				}
			}
		}

		public void Show(bool show)
		{
			gameObject.SetActive(show);
		}
	
		void ShowMainImage(bool show)
		{
			mainImageHolder.gameObject.SetActive(show);
		}

		void ShowNextImage(bool show)
		{
			nextImageHolder.gameObject.SetActive(show);
		}

		void SetMainImage(Sprite sprite)
		{
			mainImage.sprite = sprite;
			mainImage.type = Image.Type.Simple;
			mainLoadingPanel.Show(false);
		}

		void SetNextImage(Sprite sprite)
		{
			nextImage.sprite = sprite;
			nextImage.type = Image.Type.Simple;
			nextLoadingPanel.Show(false);
		}

		void SetMainImageAnchorPosX(float posX)
		{
			mainImageHolder.anchoredPosition = new Vector2(posX, mainImageHolder.anchoredPosition.y);
		}

		void SetNextImageAnchorPosX(float posX)
		{
			nextImageHolder.anchoredPosition = new Vector2(posX, nextImageHolder.anchoredPosition.y);
		}

		public void ShowNavigationButtons(bool show)
		{
			previousImageButton.gameObject.SetActive(show);
			nextImageButton.gameObject.SetActive(show);
		}

		public void EnableNavigation(bool enable)
		{
			imageNavigationEnabled = enable;
			
			previousImageButton.interactable = enable;
			nextImageButton.interactable = enable;
		}

		/// <summary>
		/// Example in dot mode with 3 images: at index 0 only next is usable, at index 2 only
		/// previous. Without dots both depend on the image count alone.
		/// </summary>
		public void UpdateNavigationButtonsActiveState()
		{
			if (UseNavigationPoints)
			{
				previousImageButton.interactable = currentImageIndex > 0;
				nextImageButton.interactable = currentImageIndex < maxImagesNum - 1;
			}
			else
			{
				previousImageButton.interactable = maxImagesNum > 1;
				nextImageButton.interactable = maxImagesNum > 1;
			}
		}

		public int GetCurrentImageIndex()
		{
			return currentImageIndex;
		}

		public int GetImagesNum()
		{
			return maxImagesNum;
		}
	}
}
