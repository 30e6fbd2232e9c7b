/*
 * A depth-peeled transparent pass that draws the transparent layer, plus the transparent selection
 * layer except while RenderingManager reports a transition.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
	public class RenderingInstructionTransparentStep: RenderingInstructionTransparentDP, IRenderingInstructionTransparentStep
	{
		protected override int GetCullingMask()
		{
			return RenderingManager.IsInTransition
				       ? (1 << (int) RenderingManager.TRANSPARENT_LAYER)
				       : (1 << (int) RenderingManager.TRANSPARENT_LAYER) | 
				         (1 << (int) RenderingManager.TRANSPARENT_SELECTION_LAYER);
		}
	}
}
