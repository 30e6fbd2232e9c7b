/*
 * Draws the opaque, default, default-transparent, default depth-peeling and transparent layers in
 * one lite opaque pass, keeping the camera's own clear settings.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
	public class RenderingInstructionOpaqueLiteSGen: RenderingInstructionOpaqueLiteS, IRenderingInstructionOpaqueLiteGen
	{
		protected override int GetCullingMask()
		{
			return (1 << (int) RenderingManager.OPAQUE_LAYER) |
			       (1 << (int) RenderingManager.DEFAULT_LAYER) | 
			       (1 << (int) RenderingManager.DEFAULT_TRANSPARENT_LAYER) |
			       (1 << (int) RenderingManager.DEFAULT_DP_LAYER) | 
			       (1 << (int) RenderingManager.TRANSPARENT_LAYER);
		}

		/// <summary>
		/// Returns the camera's current clear flags, and below its background colour, so this pass
		/// clears exactly as the camera is already set up.
		/// </summary>
		protected override CameraClearFlags GetClearFlags()
		{
			return currentCamera.clearFlags;
		}

		protected override Color GetBackgroundColor()
		{
			return currentCamera.backgroundColor;
		}
	}
}
