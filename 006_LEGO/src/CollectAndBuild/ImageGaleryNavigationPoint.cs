/*
 * A navigation dot that switches its Image sprite among the current, next and previous sprites
 * held by SpriteResources.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
	public class ImageGaleryNavigationPoint : MonoBehaviour
	{
		private Image image;

		void OnEnable()
		{
			// The setters depend on this cached Image, so the object must have been enabled at
			// least once before they are called.
			this.image = this.GetComponent<Image>();
		}

		public void SetCurrent()
		{
			this.image.sprite = SpriteResources.Instance.sprImageNavigationCurrent;
		}

		public void SetNext()
		{
			this.image.sprite = SpriteResources.Instance.sprImageNavigationNext;
		}

		public void SetPrevious()
		{
			this.image.sprite = SpriteResources.Instance.sprImageNavigationPrevious;
		}
	}
}
