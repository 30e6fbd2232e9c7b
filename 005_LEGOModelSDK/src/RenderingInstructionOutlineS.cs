/*
 * Outline pass for the simple render path. After the base render it draws the current culling mask
 * into the Ghost texture with a stencil-colour shader. It then draws the selection layers into
 * Main with a mark shader that reads Ghost as a global texture. Last, it adds the arrow layer over
 * Main with different mark globals.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
	public class RenderingInstructionOutlineS : RenderingInstructionSimple, IRenderingInstructionOutline
	{
		private Shader _stencilColorShader;
		private Shader _markShader;

		public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera)
		{
			base.Render(source, destination, currentCamera);

			var r = renderTextureSet as RenderTextureSetSimple;

			// Half-res targets
			var low = RenderingManager.UseHalfResolution() ? r.Temp : source;
			
			// Ghost is cleared by hand and the camera is told not to clear, so the stencil draw
			// reuses the depth in low (Temp at half resolution, otherwise source). It draws with
			// whatever culling mask the base render left on the camera.
			ClearColorBuffer(r.Ghost, Color.clear);
			currentCamera.clearFlags = CameraClearFlags.Nothing;
			currentCamera.SetTargetBuffers(r.Ghost.colorBuffer, low.depthBuffer);
			currentCamera.RenderWithShader(_stencilColorShader, "");
			
			// calculate
			currentCamera.cullingMask = (1 << (int) RenderingManager.OPAQUE_SELECTION_LAYER) | 
			                            (1 << (int) RenderingManager.TRANSPARENT_SELECTION_LAYER);
			// Main is cleared to (1,0,0,0), so pixels the selection draw misses keep red at 1 and
			// alpha at 0.
			currentCamera.clearFlags = CameraClearFlags.SolidColor;
			currentCamera.backgroundColor = new Color(1, 0, 0, 0);
			currentCamera.SetTargetBuffers(r.Main.colorBuffer, r.Main.depthBuffer);
			Shader.SetGlobalFloat(Constants.SHADER_DP_MARK_Y, 0.0f);
			Shader.SetGlobalTexture(Constants.SHADER_GLOW_STENCIL_TX, r.Ghost);
			currentCamera.RenderWithShader(_markShader, "");

			// The arrow draw keeps Main's colour and depth. The mark shader sees DP_MARK_Y 1 and
			// DP_MARK 0 for arrows, while the selection draw above used DP_MARK_Y 0.
			currentCamera.clearFlags = CameraClearFlags.Nothing;
			currentCamera.cullingMask = 1 << (int) RenderingManager.ARROW_LAYER;
			Shader.SetGlobalFloat(Constants.SHADER_DP_MARK_Y, 1.0f);
			Shader.SetGlobalFloat(Constants.SHADER_DP_MARK, 0.0f);
			currentCamera.RenderWithShader(_markShader, "");
		}
		
		public override void Initialize(RenderTextureSet renderTextureSet)
		{
			base.Initialize(renderTextureSet);
			_stencilColorShader = RenderingManager.AssetCache.GetShader(Constants.SN_NP_STENCIL);
			_markShader = RenderingManager.AssetCache.GetShader(Constants.SN_NP_MARK);
		}
	}
}
