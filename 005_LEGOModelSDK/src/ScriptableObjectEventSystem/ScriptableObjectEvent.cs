/*
 * ScriptableObject event channel: Raise passes the item to every subscribed Action<T>. The Void
 * variant raises default(Void) and can be created from the asset menu.
 */
using LEGO.ModelSDK;
using UnityEngine;

namespace LEGO.ModelSDK.ScriptableObjectEventSystem
{
	[CreateAssetMenu(menuName = "Scriptable Object Events/Void Event")]
	public class ScriptableObjectEventVoid : ScriptableObjectEvent<Void>
	{
		public void Raise()
		{
			base.Raise(default(Void));
		}
	}

	[System.Serializable]
	public abstract class ScriptableObjectEvent<T> : ScriptableObject
	{
		public void Raise(T item)
		{
			EventListeners.Invoke(item);
		}
		
		/// <summary>
		/// Starting with an empty delegate means Invoke in Raise never meets null, even when
		/// nothing is subscribed.
		/// </summary>
		public event System.Action<T> EventListeners = delegate { };
	}
}
