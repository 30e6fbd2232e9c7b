/*
 * Builds a soft shadow texture on top of the depth-peeling render. RenderShadowMap draws opaque
 * depth, transparent shadow colour and a base shadow into the set's textures, then resets a stage
 * counter. Each later Render advances that counter by one step of a blur chain that ping-pongs
 * between ShadowBaseTex1 and ShadowBaseTex2. When one-shot shadows are on, the whole remaining
 * chain runs in a single frame. The counter and the on/off flag are static, so every instance
 * shares them.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
	public class RenderingInstructionShadow : RenderingInstructionDepthPeeling, IRenderingInstructionShadow
	{
		private Material _shadowBlurMaterial;
		private Shader _shadowMapShader, _shadowColorShader, _shaderBaseShader;
		
		public override void Initialize(RenderTextureSet renderTextureSet)
		{
			base.Initialize(renderTextureSet);
			_shadowBlurMaterial = RenderingManager.AssetCache.GetMaterial(Constants.SN_SHADOW_BLUR);
			_shadowMapShader = RenderingManager.AssetCache.GetShader(Constants.SN_SHADOW_MAP);
			_shadowColorShader = RenderingManager.AssetCache.GetShader(Constants.SN_SHADOW_COLOR);
			_shaderBaseShader = RenderingManager.AssetCache.GetShader(Constants.SN_SHADOW_BASE);
		}

		/// <summary>
		/// Static switch read by every instance's Render; while it is false the blur stages do not
		/// advance.
		/// </summary>
		private static bool _renderShadows = false;
		public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera)
		{
			base.Render(source, destination, currentCamera);
			
			var s = renderTextureSet as RenderTextureSetDepthPeeling;
			if (_renderShadows)
			{
				// One stage runs per frame. After RenderShadowMap sets the stage to -3, the first
				// three calls only count up. Stages 0 to 11 each blit once, and later calls only
				// keep incrementing.
				SoftenShadow(s);

				if (RenderingManager.oneShotShadows)
				{
					// Finishes the chain in this frame. Starting from -3, the call above leaves
					// -2, and this loop makes fourteen more calls until the stage reaches 12.
					while (_shadowStage <= 11)
					{
						SoftenShadow(s);
					}
				}
			}
		}

		public override void RenderShadowMap(Camera shadowCamera, Camera softShadowCamera, GameObject basePlaneObject)
		{
			// The base plane is switched on here and left on.
			basePlaneObject.SetActive(true);
			
			var s = renderTextureSet as RenderTextureSetDepthPeeling;

			// Compute Shadow Map
			shadowCamera.SetTargetBuffers(s.ShadowMap.colorBuffer, s.ShadowMap.depthBuffer);
			// Shadow map: the opaque and opaque-selection layers are drawn with the shadow-map
			// shader into ShadowMap, which is cleared to red where nothing is drawn.
			shadowCamera.clearFlags = CameraClearFlags.SolidColor;
			shadowCamera.backgroundColor = Color.red;
			shadowCamera.cullingMask = (1 << (int) RenderingManager.OPAQUE_LAYER) |
			                           (1 << (int) RenderingManager.OPAQUE_SELECTION_LAYER);
			shadowCamera.RenderWithShader(_shadowMapShader, "");

			// Compute Shadow Color
			shadowCamera.targetTexture = s.ShadowColor;
			// With a culling mask of 0, the plain Render only clears ShadowColor to white. The
			// transparent draw below then adds onto it without clearing, depth-tested against
			// ShadowMap's depth buffer.
			shadowCamera.backgroundColor = Color.white;
			shadowCamera.cullingMask = 0;
			shadowCamera.Render();

			shadowCamera.SetTargetBuffers(s.ShadowColor.colorBuffer, s.ShadowMap.depthBuffer);
			shadowCamera.clearFlags = CameraClearFlags.Nothing;
			shadowCamera.cullingMask = (1 << (int) RenderingManager.TRANSPARENT_LAYER) |
			                           (1 << (int) RenderingManager.TRANSPARENT_SELECTION_LAYER);
			shadowCamera.RenderWithShader(_shadowColorShader, "");
			// A culling mask of -1 restores every layer on the shadow camera.
			shadowCamera.cullingMask = -1;

			// Soft Shadow Computation
			softShadowCamera.SetTargetBuffers(s.ShadowBaseTex1.colorBuffer, s.ShadowBaseTex1.depthBuffer);
			// The soft-shadow pass reads both textures and the shadow camera's projection through
			// globals, so these must be set before it renders into ShadowBaseTex1.
			Shader.SetGlobalTexture(Constants.SHADER_SHADOW_MAP, s.ShadowMap);
			Shader.SetGlobalTexture(Constants.SHADER_SHADOW_COLOR, s.ShadowColor);

			var cPro = shadowCamera;
			// Packs (1, near, far, 1/far); for example, a far plane of 100 gives 0.01 as the last
			// component.
			Shader.SetGlobalVector(Constants.SHADER_SHADOW_PROJ_PARAMS, 
				new Vector4(1, cPro.nearClipPlane, cPro.farClipPlane, 1/cPro.farClipPlane));
			var matrix = cPro.projectionMatrix;
			Shader.SetGlobalMatrix(Constants.SHADER_SHADOW_PROJ, matrix);
			Shader.SetGlobalMatrix(Constants.SHADER_SHADOW_VIEW, cPro.worldToCameraMatrix);
			softShadowCamera.RenderWithShader(_shaderBaseShader, "");

			// Restarts the blur chain three steps before stage 0.
			_shadowStage = -3;
		}

		/// <summary>
		/// Runs one blur step for the current stage, then advances it. Even stages blit Tex1 to
		/// Tex2 and odd stages blit back, so after stage 11 the result sits in ShadowBaseTex1.
		/// Stages 0–3 use passes 1 and 2, stages 4–7 use pass 3 and stages 8–11 use pass 0. The
		/// last two groups set blur radius 5, 13, 23 and 25 in turn. Any other stage value matches
		/// no case and only increments.
		/// </summary>
		private void SoftenShadow(RenderTextureSetDepthPeeling rt)
		{
			switch (_shadowStage)
			{
				case 0:
					Graphics.Blit(rt.ShadowBaseTex1, rt.ShadowBaseTex2, _shadowBlurMaterial, 1);
					break;
				case 1:
					Graphics.Blit(rt.ShadowBaseTex2, rt.ShadowBaseTex1, _shadowBlurMaterial, 2);
					break;
				case 2:
					Graphics.Blit(rt.ShadowBaseTex1, rt.ShadowBaseTex2, _shadowBlurMaterial, 1);
					break;
				case 3:
					Graphics.Blit(rt.ShadowBaseTex2, rt.ShadowBaseTex1, _shadowBlurMaterial, 2);
					break;
				case 4:
					Shader.SetGlobalFloat(Constants.SHADER_BLUR_RADIUS, 5.0f);
					Graphics.Blit(rt.ShadowBaseTex1, rt.ShadowBaseTex2, _shadowBlurMaterial, 3);
					break;
				case 5:
					Shader.SetGlobalFloat(Constants.SHADER_BLUR_RADIUS, 13.0f);
					Graphics.Blit(rt.ShadowBaseTex2, rt.ShadowBaseTex1, _shadowBlurMaterial, 3);
					break;
				case 6:
					Shader.SetGlobalFloat(Constants.SHADER_BLUR_RADIUS, 23.0f);
					Graphics.Blit(rt.ShadowBaseTex1, rt.ShadowBaseTex2, _shadowBlurMaterial, 3);
					break;
				case 7:
					Shader.SetGlobalFloat(Constants.SHADER_BLUR_RADIUS, 25.0f);
					Graphics.Blit(rt.ShadowBaseTex2, rt.ShadowBaseTex1, _shadowBlurMaterial, 3);
					break;
				case 8:
					Shader.SetGlobalFloat(Constants.SHADER_BLUR_RADIUS, 5.0f);
					Graphics.Blit(rt.ShadowBaseTex1, rt.ShadowBaseTex2, _shadowBlurMaterial, 0);
					break;
				case 9:
					Shader.SetGlobalFloat(Constants.SHADER_BLUR_RADIUS, 13.0f);
					Graphics.Blit(rt.ShadowBaseTex2, rt.ShadowBaseTex1, _shadowBlurMaterial, 0);
					break;
				case 10:
					Shader.SetGlobalFloat(Constants.SHADER_BLUR_RADIUS, 23.0f);
					Graphics.Blit(rt.ShadowBaseTex1, rt.ShadowBaseTex2, _shadowBlurMaterial, 0);
					break;
				case 11:
					Shader.SetGlobalFloat(Constants.SHADER_BLUR_RADIUS, 25.0f);
					Graphics.Blit(rt.ShadowBaseTex2, rt.ShadowBaseTex1, _shadowBlurMaterial, 0);
					break;
			}

			// This runs even when no case matched, which is how the negative warm-up stages and
			// the finished state advance.
			_shadowStage += 1;
		}

		// ReSharper disable once IdentifierTypo
		private static int _shadowStage = 0;
		
		/// <summary>
		/// This affects all instances, since the flag is static.
		/// </summary>
		public void SetRenderShadows(bool on)
		{
			_renderShadows = on;
		}
	}
}
