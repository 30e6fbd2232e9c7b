/*
 * One shelf row that holds category buttons up to a limit given by the caller, counting how many
 * it has created. Close collapses it with three parallel 0.25-second tweens and deactivates it
 * once the scale reaches zero.
 */
using UnityEngine;
using DG.Tweening;

namespace LEGO.CollectAndBuild
{
	public class Shelf : MonoBehaviour
    {
		public RectTransform productsHolder;
		private int productsOnThisShelf ;
		public void Awake()
		{
			productsOnThisShelf = 0;
		}

		public RectTransform GetProductHolder()
		{
			return productsHolder ;
		}

		public void Destroy()
		{
			// The qualified call reaches UnityEngine.Object.Destroy instead of this parameterless
			// method.
			GameObject.Destroy(gameObject);
		}

		public void Close()
		{
			RectTransform rect = GetComponent<RectTransform>();
			rect.DOSizeDelta(new Vector2(rect.sizeDelta.x, 0f), 0.25f).Play();
			productsHolder.DOSizeDelta(new Vector2(productsHolder.sizeDelta.x, 0f), 0.25f).Play();
			rect.transform.DOScaleY(0f, 0.25f).OnComplete(() =>
			{
				gameObject.SetActive(false);
			}).Play();
		}

		public CategoryButton CreateThemeButton (string productNumber, CategoryButton categoryButtonPrefab)
		{
			CategoryButton newCategoryButton = Instantiate(categoryButtonPrefab, GetProductHolder(), false);
			newCategoryButton.SetID(productNumber);
			productsOnThisShelf++;
			return newCategoryButton;
		}
		
		public bool CanHoldMoreElements(int productsPerShelf)
		{
			// The count only grows, e.g. with a limit of 4 the shelf is full after four
			// CreateThemeButton calls.
			return productsOnThisShelf < productsPerShelf;
		}
    }
}
