/*
 * Shows and hides one screen of the app, with or without an Animator. SetVisible fires the
 * AnimateIn or AnimateOut trigger and disables input. OnAnimateIn and OnAnimateOut then restore
 * input, or deactivate the object, and raise the show or hide event. Init must run first, because
 * it is the only place canvasGroup is cached.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild.ScreenManagement
{
	public class Screen : MonoBehaviour, IScreen
	{
		public StateManager.State associatedState;
		
		private Animator animator;
		private CanvasGroup canvasGroup;
		
		public Overlay overlay;
		public BottomStrip.BottomButtonSelectionOption buttomButtonToSelect;
		public bool showBottomStrip;

		public event System.Action<IScreen> OnShowComplete;
		public event System.Action<IScreen> OnHideComplete;

		private void OnEnable() 
		{
			// Each screen sets the shared bottom strip's visibility and selected button when it
			// becomes active.
			overlay.bottomStrip.ShowHide(showBottomStrip);
			overlay.bottomStrip.SelectButton(buttomButtonToSelect);
		}

		public void OnAnimateOut()
		{
			gameObject.SetActive(false);
			if (OnHideComplete != null)
			{
				OnHideComplete(this);
			}

			canvasGroup.interactable = false;
		}

		public void OnAnimateIn()
		{
			if (OnShowComplete != null)
			{
				OnShowComplete(this);
			}

			canvasGroup.interactable = true;
			overlay.bottomStrip.SetInteractable(true);
		}
		
		public void Init()
		{
			
			canvasGroup = GetComponent<CanvasGroup>();
			gameObject.SetActive(false);
		}

		public void SetVisible(bool visible, bool setOnTop = true)
		{
			if (visible && setOnTop) 
			{	
				// Places the screen second from last among its siblings, e.g. index 3 of 5, so the
				// last sibling keeps drawing above it.
				transform.SetSiblingIndex(transform.parent.childCount -2);
			}
			
			if (!visible)
			{
				overlay.bottomStrip.SetInteractable(false);
			}
		
			animator = GetComponent<Animator>();
			if (animator != null)
			{
				if (visible)
				{

					gameObject.SetActive(visible);
					animator.SetTrigger("AnimateIn");
					// Evaluates the Animator at once so the trigger takes effect in this frame.
					animator.Update(0f);
				}
				else
				{
					animator.SetTrigger("AnimateOut");
					animator.Update(0f);
				}

				if (canvasGroup != null)
				{
					canvasGroup.interactable = false;
				}
				else
				{
					Debug.Log("Canvas group is null");
				}
			}
			else
			{
				gameObject.SetActive(visible);
				
				// Without an Animator the callbacks run at once; the hide callback only when a
				// listener is subscribed.
				if (visible) 
				{
					OnAnimateIn();
				}
				
				if (!visible && OnHideComplete != null) 
				{
					OnAnimateOut();
				}
			}
		}
	}
}
