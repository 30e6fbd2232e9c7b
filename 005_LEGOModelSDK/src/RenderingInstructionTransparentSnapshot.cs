/*
 * A depth-peeled transparent pass whose culling mask the caller sets through SetCullingMask; it
 * starts as the transparent layer alone.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
	public class RenderingInstructionTransparentSnapshot : RenderingInstructionTransparentDP, IRenderingInstructionTransparentSnapshot
	{
		private int _cullingMask = 1 << (int) RenderingManager.TRANSPARENT_LAYER;
		
		public void SetCullingMask(int mask)
		{
			_cullingMask = mask;
		}

		protected override int GetCullingMask()
		{
			return _cullingMask;
		}
	}
}
