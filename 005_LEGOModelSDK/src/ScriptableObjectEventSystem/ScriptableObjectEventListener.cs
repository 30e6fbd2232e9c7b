/*
 * Connects an event asset to an inspector-configured UnityEvent. While the component is enabled,
 * TriggerResponses is subscribed to the asset, and each raised value is passed on to the
 * UnityEvent. Disabling the component unsubscribes it. The Void classes are the concrete,
 * serializable forms Unity needs.
 */
using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.Events;

namespace LEGO.ModelSDK.ScriptableObjectEventSystem
{
	public class ScriptableObjectEventListenerVoid : ScriptableObjectEventListener<Void, ScriptableObjectEventVoid, UnityVoidEvent> { }

	public abstract class ScriptableObjectEventListener<T,SE,UER> : MonoBehaviour where SE : ScriptableObjectEvent<T> where UER : UnityEvent<T>
	{
		[SerializeField] protected SE _ScriptableObjectEvent;
		[SerializeField] protected UER _UnityEventResponse;
		protected void OnEnable()
		{
			// With no event asset assigned, the listener subscribes to nothing; OnDisable checks
			// the same way.
			if (_ScriptableObjectEvent == null) return;
			_ScriptableObjectEvent.EventListeners += TriggerResponses;
		}

		protected void OnDisable()
		{
			if (_ScriptableObjectEvent == null) return;
			_ScriptableObjectEvent.EventListeners -= TriggerResponses;
		}

		/// <summary>
		/// ContextMenu lets the responses be fired by hand from the inspector.
		/// </summary>
		[ContextMenu("Trigger Responses")]
		public void TriggerResponses(T val)
		{
			_UnityEventResponse.Invoke(val);
		}
	}

	[System.Serializable]
	public class UnityVoidEvent : UnityEvent<Void> { }
}
