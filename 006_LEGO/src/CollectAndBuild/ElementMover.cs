/*
 * Wraps a UI element's RectTransform and sets its position, size, pivot and scale either directly
 * or through DOTween OutBack tweens, which overshoot the target before settling. It also stores a
 * rest position that callers use as the origin for offsets.
 */
using UnityEngine;
using DG.Tweening;

namespace LEGO.CollectAndBuild
{

	public class ElementMover : MonoBehaviour
	{
		/// <summary>
		/// The owner records this rest position; no tween here changes it.
		/// </summary>
		private Vector2 initialPosition;
		RectTransform rTransform;
		public float easeOutOvershootMove = 2.3f;
		public float easeOutOvershootScale = 3.2f;
		public float moveDuration = 0.5f;
		public float scaleDuration = 0.6f;

		/// <summary>
		/// Every other method uses this cached RectTransform, so none of them works before Awake
		/// has run.
		/// </summary>
		public void Awake()
		{
			this.rTransform = this.GetComponent<RectTransform>();
		}

		public void SetInitialPosition(Vector2 position)
		{
			this.initialPosition = position;
		}

		public Vector2 GetInitialPosition()
		{
			return this.initialPosition;
		}

		public void SetTargetPosition(Vector2 position)
		{
			rTransform.DOAnchorPos(position, moveDuration, false).SetEase(Ease.OutBack, easeOutOvershootMove).Play();
		}

		public void SetPosition(Vector2 position)
		{
			this.rTransform.anchoredPosition = position;
		}

		public Vector2 GetPosition()
		{
			return this.rTransform.anchoredPosition;
		}

		public void SetSize(int width, int height)
		{
			this.rTransform.sizeDelta = new Vector2(width, height);
		}

		public void SetTargetScale(float scale)
		{
			rTransform.DOScale(scale, scaleDuration).SetEase(Ease.OutBack, easeOutOvershootScale).Play();
		}

		public void SetPivot(float x, float y)
		{
			this.rTransform.pivot = new Vector2(x, y);
		}
	}
}
