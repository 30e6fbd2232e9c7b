/*
 * A loading overlay with a stepped spinning indicator. Enabling the object picks an indicator
 * sprite if none is set, applies the background option and starts a chain of DOTween steps. Show
 * fades the panel in or out through its CanvasGroup, or switches it at once. Hiding stops the
 * spinner chain, which is tagged with this object's instance ID.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{

	public class LoadingPanel : MonoBehaviour
	{

		public enum IndicatorType { Small, Big };

		public IndicatorType indicatorType;

		private CanvasGroup canvasGroup;

		public RectTransform loadingIndicator;

		public bool showPanelBackground;
		private Vector3 loadingRotation;

		private float fadeDuration = 0.5f;
		private float showDelay = 0.3f;

		public float rotationSpeed = 1.0f;

		public Sprite loadingIndicatorSmall;
		public Sprite loadingIndicatorBig;

		private Image panelBackgroundImage;
		private Image loadingIndicatorImage;

		private void Awake()
		{
			this.panelBackgroundImage = this.GetComponent<Image>();
			this.loadingIndicatorImage = this.loadingIndicator.GetComponent<Image>();
			this.canvasGroup = this.GetComponent<CanvasGroup>();
		}

		void OnEnable()
		{
			// Steps continue from the indicator's current angle, so re-enabling the panel does not
			// reset the rotation.
			loadingRotation = loadingIndicator.eulerAngles;

			if (this.panelBackgroundImage == null)
			{
				this.panelBackgroundImage = this.GetComponent<Image>();
			}

			if (this.loadingIndicatorImage == null)
			{
				this.loadingIndicatorImage = this.loadingIndicator.GetComponent<Image>();
			}

			if (this.loadingIndicatorImage != null && this.loadingIndicatorImage.sprite == null)
			{
				// Only an empty Image gets the sprite chosen by indicatorType, and SetNativeSize
				// then sizes it to that sprite.
				this.loadingIndicatorImage.sprite = this.indicatorType == IndicatorType.Small ? this.loadingIndicatorSmall : this.loadingIndicatorBig;
				this.loadingIndicatorImage.SetNativeSize();
			}

			this.ShowPanelBackground(this.showPanelBackground);

			this.StartAnimation();
		}

		void OnDisable()
		{
			StopAnimation();
		}

		void ShowPanelBackground(bool show)
		{
			this.panelBackgroundImage.enabled = show;
		}

		public void Show(bool show, bool animated = false, bool delayed = false)
		{
			if (this.canvasGroup == null)
			{
				this.canvasGroup = this.GetComponent<CanvasGroup>();
			}

			if (animated)
			{
				if (show)
				{
					this.gameObject.SetActive(true);
					this.canvasGroup.alpha = 0;
					// The panel starts transparent and fades to full over 0.5 s, starting after
					// 0.3 s when delayed is true.
					DOTweenModuleUI.DOFade(this.canvasGroup, 1f, fadeDuration).SetDelay(delayed ? showDelay : 0).Play();
				}
				else
				{
					// An already inactive panel is left alone; otherwise deactivation waits until
					// the 0.5 s fade out completes.
					if (this.gameObject.activeSelf)
					{
						StopAnimation();
						DOTweenModuleUI.DOFade(canvasGroup, 0, fadeDuration).OnComplete(() =>
						{
							this.gameObject.SetActive(false);
						}).Play();
					}
				}
			}
			else
			{
				if (!show) StopAnimation();

				this.canvasGroup.alpha = show ? 1 : 0;
				this.gameObject.SetActive(show);
			}
		}

		private void StartAnimation()
		{
			DoRotationStep();
		}

		private void StopAnimation()
		{
			DOTween.Kill(this.gameObject.GetInstanceID());
		}

		private void DoRotationStep()
		{
			this.loadingRotation = this.loadingRotation + new Vector3(0, 0, 360 / 12);
			// A zero-length rotate after a delay of 1/(rotationSpeed*12) seconds. At speed 1 that
			// is 12 steps of 30 degrees per second, one full turn. Each step's completion starts
			// the next, forming an endless chain.
			this.loadingIndicator.DORotate(this.loadingRotation, 0).SetDelay(1f / (this.rotationSpeed * 12)).SetId(this.gameObject.GetInstanceID()).OnComplete(() =>
			{
				this.DoRotationStep();
			}).Play();

			OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.MEDIUM, 1);
		}
	}
}
