/*
 * After the depth-peeling base render, draws the onboarding UI layer into a texture supplied by
 * SetBlendTexture, on top of whatever that texture already holds.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
	public class RenderingInstructionUIDP : RenderingInstructionDepthPeeling, IRenderingInstructionUI
	{
		private Shader _adjustAlphaShader;

		public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera)
		{
			base.Render(source, destination, currentCamera);

			var rt = _blendTexture;
			currentCamera.cullingMask = 1 << (int) RenderingManager.ONBOARDING_UI_LAYER;
			currentCamera.backgroundColor = new Color(0, 0, 0, 0);
			// Clearing only depth keeps the blend texture's existing colour, so the background
			// colour set above is never written.
			currentCamera.clearFlags = CameraClearFlags.Depth;
			currentCamera.targetTexture = rt;
			currentCamera.Render();
		}

		public override void Initialize(RenderTextureSet renderTextureSet)
		{
			base.Initialize(renderTextureSet);
			_adjustAlphaShader = RenderingManager.AssetCache.GetShader(Constants.SN_ADJUST_ALPHA);
		}

		private RenderTexture _blendTexture;
		/// <summary>
		/// Must be set before Render; with no texture set, targetTexture becomes null and the
		/// camera renders to the screen.
		/// </summary>
		public void SetBlendTexture(RenderTexture texture)
		{
			_blendTexture = texture;
		}
	}
}
