/*
 * Applies a subclass's tablet layout changes at Start, on tablet devices only.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
	public abstract class ScreenModifier : MonoBehaviour
	{
		private void Start()
		{
			if (Singleton<DeviceTypeModifier>.instance.IsTablet())
			{
				this.ApplyTabletSetup();
			}
		}

		protected abstract void ApplyTabletSetup();
	}
}
