/*
 * Adds outline marks on top of the depth-peeling render. After the base pass it uses the same
 * camera twice with one outline shader, writing into the set's Mask colour buffer against the Temp
 * depth buffer. The SHADER_DP_MARK_Y global is switched from 1 to 0 between the two draws, which
 * lets the shader tell them apart.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
	public class RenderingInstructionOutlineDP : RenderingInstructionDepthPeeling, IRenderingInstructionOutline
	{
		private Shader _dpOutlineShader;
		
		public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera)
		{
			base.Render(source, destination, currentCamera);

			var s = renderTextureSet as RenderTextureSetDepthPeeling;

			// The first draw covers the arrow layer only and clears Mask to transparent, so no
			// marks from earlier frames survive.
			currentCamera.cullingMask = 1 << (int) RenderingManager.ARROW_LAYER;
			currentCamera.clearFlags = CameraClearFlags.SolidColor;
			currentCamera.backgroundColor = Color.clear;
			currentCamera.SetTargetBuffers(s.Mask.colorBuffer, s.Temp.depthBuffer);
			Shader.SetGlobalFloat(Constants.SHADER_DP_MARK_Y, 1.0f);
			currentCamera.RenderWithShader(_dpOutlineShader, "");

			currentCamera.cullingMask = (1 << (int) RenderingManager.OPAQUE_SELECTION_LAYER) |
			                            (1 << (int) RenderingManager.TRANSPARENT_SELECTION_LAYER) |
			                            (1 << (int) RenderingManager.TRANSPARENT_LAYER);
			// There is no clearing here, so the selection and transparent layers add to the arrow
			// marks and depth already in Mask and Temp. The camera keeps this mask and these flags
			// after Render returns.
			currentCamera.clearFlags = CameraClearFlags.Nothing;
			Shader.SetGlobalFloat(Constants.SHADER_DP_MARK_Y, 0.0f);
			currentCamera.RenderWithShader(_dpOutlineShader, "");
		}

		
		public override void Initialize(RenderTextureSet renderTextureSet)
		{
			base.Initialize(renderTextureSet);
			_dpOutlineShader = RenderingManager.AssetCache.GetShader(Constants.SN_DP_TRANSPARENT_OUTLINE);
		}
	}
}
