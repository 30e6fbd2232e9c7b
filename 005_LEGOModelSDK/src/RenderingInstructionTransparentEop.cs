/*
 * A depth-peeled transparent pass limited to the EOP transparent layer; all of the peeling logic
 * comes from the base class.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
	public class RenderingInstructionTransparentEop : RenderingInstructionTransparentDP, IRenderingInstructionTransparentEop
	{ 
		protected override int GetCullingMask()
		{
			return (1 << (int) RenderingManager.EOP_TRANSPARENT_LAYER);
		}
	}
}
