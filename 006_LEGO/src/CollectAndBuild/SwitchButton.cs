/*
 * Drives an on/off switch made of a groove and a sliding handle. SetState jumps straight to a
 * state without raising switchEvent. Toggle flips the state, tweens the handle and the groove
 * colour over 0.2 seconds and raises switchEvent at once. It swaps the handle sprite only when the
 * slide ends.
 */
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
	using System;
	using UnityEngine;

	/// <summary>
	/// A concrete, serializable subclass lets the bool event be set up in the Inspector.
	/// </summary>
	[Serializable]
	public class SwitchEvent : UnityEvent<bool>
	{
	}


	public class SwitchButton : MonoBehaviour
	{
		public bool active;
		public Image Groove;
		public Image Handle;
		public Sprite HandleOn;
		public Sprite HandleOff;
		public Color ColorOn;
		public Color ColorOff;

		private Color ColorDestination;
		private Vector2 anchorPosition;
		private Vector2 handleDestination;
		public SwitchEvent switchEvent;

		private float HandleLeftPosition
		{
			get { return 0f; }
		}

		private float HandleRightPosition
		{
			// Recomputed from the parent on every call: a parent sizeDelta.x of 100 gives 100 ×
			// 0.3916 = 39.16.
			get { return ((RectTransform) Handle.rectTransform.parent).sizeDelta.x * (1f - 0.6084f); }
		}

		void Start()
		{
			SetHandleDestination(HandleRightPosition);
		}

		public void SetState(bool on)
		{
			active = on;
			Vector2 position = Handle.rectTransform.anchoredPosition;
			position.x = on ? HandleRightPosition : HandleLeftPosition;
			Groove.color = on ? ColorOn : ColorOff;
			Handle.rectTransform.anchoredPosition = position;
			Handle.sprite = active ? HandleOn : HandleOff;
		}

		public void Toggle()
		{
			active = !active;

			if (!active)
			{
				SetHandleDestination(HandleLeftPosition);
				ColorDestination = ColorOff;
			}
			else
			{
				SetHandleDestination(HandleRightPosition);
				ColorDestination = ColorOn;
			}

			Handle.rectTransform.DOAnchorPos(handleDestination, 0.2f).OnComplete(SwapArt).Play();

			Groove.DOColor(ColorDestination, 0.2f).Play();
			switchEvent.Invoke(active);
		}

		void SetHandleDestination(float position)
		{
			// Keeps the handle's current y and replaces only x.
			anchorPosition = Handle.rectTransform.anchoredPosition;
			anchorPosition.x = position;
			handleDestination = anchorPosition;
		}

		void SwapArt()
		{
			Handle.sprite = active ? HandleOn : HandleOff;
		}
	}
}
