/*
 * Depth-peeled transparent rendering. Render runs the depth-peeling base pass, then one pass per
 * peel layer. Each pass draws the mask from GetCullingMask into DpLayer[layer] and peels against
 * the previous layer's depth through a global texture. Subclasses choose the layers to draw and
 * may swap the depth textures; the mask here is 0, so the standard-object pass is the only other
 * source of drawn objects.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
	public class RenderingInstructionTransparentDP: RenderingInstructionDepthPeeling
	{
		private Shader _dpFirstLayerShader;
		private Shader _dpFirstLayerDepthShader;
		private Shader _dpSecondLayerShader;

		private Shader _dpFirstLayerStandardShader;
		private Shader _dpSecondLayerStandardShader;

		/// <summary>
		/// Number of peel passes, set through SetLayers and compared against the int loop counter.
		/// DpLayer must hold at least this many textures.
		/// </summary>
		protected float layers;

		private bool _renderStandardObjects = false;

		protected virtual int GetCullingMask()
		{
			return 0;
		}

		/// <summary>
		/// Layer 0 uses Temp's depth. Later layers alternate by the low bit: layers 1, 2 and 3 get
		/// DpDepth[1], DpDepth[0] and DpDepth[1]. Each pass can therefore read the previous layer's
		/// depth while writing its own.
		/// </summary>
		protected virtual RenderTexture GetDepthTexture(RenderTextureSetDepthPeeling rt, int layer)
		{
			if(layer == 0) return rt.Temp;
			return rt.DpDepth[layer & 1];
		}

		protected void RenderTransparentLayer(int layer, float alpha)
		{
			var rt = renderTextureSet as RenderTextureSetDepthPeeling;

			if(layer > 0)
			{
				// Peel layers after the first read the depth written by the layer before.
				Shader.SetGlobalTexture(Constants.SHADER_DP_PREV_TEX, GetDepthTexture(rt, layer - 1));
			}
			else
			{
				// First layer only: a depth pre-pass into DpLayer[1] and DpDepth[1], whose results
				// become the DP_NORMAL and DP_DEPTH0_TEX globals. Layer 1 later renders into these
				// same two textures.
				currentCamera.clearFlags = CameraClearFlags.SolidColor;
				currentCamera.cullingMask = GetCullingMask();
				currentCamera.backgroundColor = new Color(0, 0, 0, 0);

				// Standard objects are added to the pre-pass so they take part in the first-layer
				// depth.
				if (_renderStandardObjects)
					currentCamera.cullingMask |= 1 << (int) RenderingManager.DEFAULT_DP_LAYER;
				
				currentCamera.SetTargetBuffers(rt.DpLayer[1].colorBuffer, rt.DpDepth[1].depthBuffer);
				currentCamera.RenderWithShader(_dpFirstLayerDepthShader, ""); // Calculate first order layer depth

				Shader.SetGlobalTexture(Constants.SHADER_DP_NORMAL, rt.DpLayer[1]);
				Shader.SetGlobalTexture(Constants.SHADER_DP_DEPTH0_TEX, rt.DpDepth[1]);
			}

			var dpDepth = GetDepthTexture(rt, layer);
			// Every layer clears its own colour and depth target to transparent black before
			// drawing.
			currentCamera.clearFlags = CameraClearFlags.SolidColor;
			currentCamera.cullingMask = GetCullingMask();
			currentCamera.backgroundColor = new Color(0, 0, 0, 0);
			Shader.SetGlobalFloat(Constants.SHADER_ALPHA, alpha);
			
			currentCamera.SetTargetBuffers(rt.DpLayer[layer].colorBuffer, dpDepth.depthBuffer);
			// Objects are matched to the replacement shader's subshaders by their Type tag; the
			// standard-object draw below uses no tag.
			currentCamera.RenderWithShader(layer == 0 ? _dpFirstLayerShader : _dpSecondLayerShader, "Type"); // Compute alpha blend

			// Standard objects are drawn on top of the layer just rendered, without clearing,
			// using the matching first-layer or later-layer standard shader.
			if (_renderStandardObjects)
			{
				currentCamera.clearFlags = CameraClearFlags.Nothing;
				currentCamera.cullingMask = 1 << (int) RenderingManager.DEFAULT_DP_LAYER;
				currentCamera.RenderWithShader(layer == 0 ? _dpFirstLayerStandardShader : _dpSecondLayerStandardShader, "");
			}
		}

		public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera)
		{
			base.Render(source, destination, currentCamera);
			// Each peel pass here uses alpha 1.
			for(var layer = 0; layer < layers; layer++)
			{
				RenderTransparentLayer(layer, 1.0f);
			}
		}

		/// <summary>
		/// Runs only the depth-peeling base render without the layer loop, for subclasses that
		/// drive the peel passes themselves.
		/// </summary>
		public void Render2(RenderTexture source, RenderTexture destination, Camera currentCamera)
		{
			base.Render(source, destination, currentCamera);
		}

		public override void Initialize(RenderTextureSet renderTextureSet)
		{
			base.Initialize(renderTextureSet);
			_dpFirstLayerShader = RenderingManager.AssetCache.GetShader(Constants.SN_DP_FIRST_LAYER);
			_dpFirstLayerDepthShader = RenderingManager.AssetCache.GetShader(Constants.SN_DP_FIRST_LAYER_DEPTH);
			_dpSecondLayerShader = RenderingManager.AssetCache.GetShader(Constants.SN_DP_SECOND_LAYER);

			_dpFirstLayerStandardShader = RenderingManager.AssetCache.GetShader(Constants.SN_DP_FIRST_LAYER_ST);;
			_dpSecondLayerStandardShader = RenderingManager.AssetCache.GetShader(Constants.SN_DP_SECOND_LAYER_ST);;
		}

		public void SetLayers(int layers)
		{
			this.layers = layers;
		}

		public void SetRenderStandardObjects(bool on)
		{
			_renderStandardObjects = on;
		}
	}
}
