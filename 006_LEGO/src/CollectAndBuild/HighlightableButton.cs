/*
 * Switches a button between a highlighted look and a normal look by showing one of two optional
 * objects, then notifies OnStateChange.
 */
using LEGO.ModelSDK;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
	public class HighlightableButton : MonoBehaviour
	{
		public bool active;
		public GameObject ActiveGameObject;
		public GameObject InactiveGameObject;
		private Button buttonReference;

		public Action<bool> OnStateChange;

		public void Activate(bool active)
		{
			EnableOrDisableButton(active);

			this.active = active;

			if (ActiveGameObject != null)
			{
				ActiveGameObject.SetActive(active);
			}

			if (InactiveGameObject != null)
			{
				InactiveGameObject.SetActive(!active);
			}

			if (OnStateChange != null)
			{
				OnStateChange(active);
			}
		}

		protected virtual void EnableOrDisableButton(bool active)
		{
			if (buttonReference == null)
			{
				buttonReference = GetComponent<Button>();
			}

			// A highlighted button is made unclickable and a normal one clickable; subclasses can
			// override this to keep clicks enabled.
			buttonReference.enabled = !active;
		}
	}
}
