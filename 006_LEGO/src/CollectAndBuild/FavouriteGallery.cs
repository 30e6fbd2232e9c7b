/*
 * Shows favourite products as a horizontal carousel of buttons. Init takes the favourite product
 * numbers from the DataManager, and AddProducts creates one button with an ElementMover for each
 * number, stepping right from the centre. Move clamps the current index, and MoveElements then
 * tweens every element by one shared offset so the chosen one is centred and enlarged. LoadProduct
 * fills a button with its header and thumbnail from the RemoteDataService.
 */
using System.Collections.Generic;
using UnityEngine;
using LEGO.CollectAndBuild.RDS;
using DG.Tweening;

namespace LEGO.CollectAndBuild
{
	public class FavouriteGallery : MonoBehaviour
	{
		public RectTransform holder;
		public CategoryButton ButtonPrefab;
		// Data
		[HideInInspector] public DataManager dataManager;
		[HideInInspector] public RemoteDataService remoteDataService;
		List<CategoryButton> productButtons = new List<CategoryButton>();
		private List<ElementMover> movers;

		public event System.Action<string, ProductHeader> OnSelect;

		public int spacing;
		public int elementWidth;
		public int elementHeight;

		private float screenWidth;

		private int currentIndex;
		private int productsCount;

		/// <summary>
		/// dataManager must be assigned before this call. The rect width read here is the centre
		/// reference for every element's x.
		/// </summary>
		public void Init()
		{
			this.currentIndex = 0;
			RectTransform rTransform = this.GetComponent<RectTransform>();
			this.screenWidth = rTransform.rect.width;

			this.AddProducts(this.dataManager.GetFavouriteProducts());
		}

		public List<CategoryButton> GetProducts()
		{
			return productButtons;
		}

		private void AddProducts(List<string> productNumbers)
		{
			ElementMover mover;
			this.movers = new List<ElementMover>();

			this.productsCount = productNumbers.Count;
			for (int i = 0; i < this.productsCount; i++)
			{
				string productNumber = productNumbers[i];
				CategoryButton categoryButton = CreateButton(productNumber, ButtonPrefab);
				// This adds the event's current delegate, so each button forwards only the
				// handlers already subscribed to OnSelect at this moment.
				categoryButton.OnSelect += this.OnSelect;
				categoryButton.ActivateFavourite(true);

				productButtons.Add(categoryButton);
				mover = categoryButton.GetComponent<ElementMover>();

				mover.SetPivot(.5f, .2f);
				mover.SetSize(this.elementWidth, this.elementHeight);

				Vector2 newPos = mover.GetPosition();
				// Each element sits one step of elementWidth plus spacing further right, starting
				// from the centre. With width 1080, elementWidth 400 and spacing 40, the x values
				// are 540, 980 and 1420.
				newPos.x = this.screenWidth / 2f + (this.elementWidth + this.spacing) * i;
				newPos.y -= 50f;

				mover.SetPosition(newPos);
				mover.SetInitialPosition(newPos);

				if (i == 0)
				{
					mover.SetTargetScale(1.1f);
				}

				this.movers.Add(mover);
			}
		}

		public void LoadProduct(CategoryButton productButton)
		{
			if (productButton == null)
			{
				return;
			}

			// Buttons already filled, or with a request still pending, are skipped, so repeated
			// calls do not start parallel downloads.
			if (!productButton.HasContentLoaded && !productButton.contentRequestInProgress)
			{
				productButton.contentRequestInProgress = true;
				productButton.ShowLoadingPanel(true, true);

				remoteDataService.GetProductHeader(productButton.id, delegate (ProductHeader product)
				{
					// If the gallery was destroyed or deactivated before the reply arrived, the
					// reply is ignored.
					if (this == null)
					{
						return;
					}

					if (!this.gameObject.activeInHierarchy)
					{
						return;
					}

					// When the header fetch fails, the try count grows and the pending flag is
					// cleared, so a later call can request it again.
					if (product == null)
					{
						productButton.contentLoadTryCount += 1;
						productButton.contentRequestInProgress = false;
						productButton.ShowLoadingPanel(false);
						return;
					}

					productButton.SetName(product.name);
					productButton.SetProductNumber(product.productNumber);
					productButton.SetProductHeader(product);

					// The thumbnail is requested only after the header has arrived, and the
					// pending flag stays set until the image is in.
					remoteDataService.GetProductThumbnail(productButton.id, delegate (string productId, Sprite image, ProductData prod)
					{
						productButton.SetSprite(image);
						productButton.ShowLoadingPanel(false);
						productButton.contentRequestInProgress = false;
					});
				}, true);
			}
		}

		public void OnSwipePerformed(SwipeDetect.SwipeDirection direction)
		{
			if (direction == SwipeDetect.SwipeDirection.LEFT)
			{
				this.Move(1);
				return;
			}

			if (direction == SwipeDetect.SwipeDirection.RIGHT)
			{
				this.Move(-1);
				return;
			}
		}

		public void Move(int direction)
		{
			int oldIndex = this.currentIndex;
			this.currentIndex += direction;
			// Swiping past either end leaves the index on the first or last element, and no
			// animation starts.
			this.currentIndex = Mathf.Clamp(this.currentIndex, 0, this.productsCount - 1);
			if (oldIndex != this.currentIndex)
			{
				this.MoveElements(this.movers, this.currentIndex, oldIndex);
			}
		}

		public bool IsScrolledHorizontally()
		{
			// True once the first element is left of its rest position, which is the case whenever
			// the index is above 0.
			return this.movers != null && this.movers.Count > 0 && this.movers[0].GetPosition().x - this.movers[0].GetInitialPosition().x < 0;
		}

		private void MoveElements(List<ElementMover> elementMovers, int index, int oldIndex)
		{
			ElementMover crtElementMover;
			Vector2 initialPosition;
			Vector2 targetPosition;

			int count = elementMovers.Count;
			for (int i = 0; i < count; i++)
			{
				crtElementMover = elementMovers[i];
				initialPosition = crtElementMover.GetInitialPosition();
				targetPosition = initialPosition;
				// All elements shift by the same offset, so element index lands where element 0
				// started. For index 2, with width 400 and spacing 40, each element moves 880
				// left.
				targetPosition.x = initialPosition.x - (this.elementWidth + this.spacing) * index;
				crtElementMover.SetTargetPosition(targetPosition);

				if (i == index)
				{
					crtElementMover.SetTargetScale(1.15f);
				}
				else if (i == oldIndex)
				{
					crtElementMover.SetTargetScale(1);
				}
			}
		}

		public CategoryButton CreateButton(string productNumber, CategoryButton categoryButtonPrefab)
		{
			CategoryButton productButton = Instantiate(categoryButtonPrefab, this.holder, false);
			productButton.SetID(productNumber);
			productButton.EnableFavouriteButton(false);

			// On an active object, AddComponent runs the mover's Awake at once, so its
			// RectTransform is cached before AddProducts positions it.
			productButton.gameObject.AddComponent<ElementMover>();

			return productButton;
		}
	}
}
