/*
 * Depth-peeled rendering of the ghost transparent layer. Each peel pass is drawn with the global
 * ghost alpha. A blit then writes Main into that layer's texture through the blend-ghosts
 * material, with Temp2, Temp and the layer depth bound as globals.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
	public class RenderingInstructionTransparentGhost: RenderingInstructionTransparentDP, IRenderingInstructionTransparentGhost
	{
		private Material _blendGhostsMaterial;

		protected override int GetCullingMask()
		{
			return (1 << (int) RenderingManager.GHOST_TRANSPARENT_LAYER);
		}
		
		protected override RenderTexture GetDepthTexture(RenderTextureSetDepthPeeling rt, int layer)
		{
			// Layer 0 peels against Temp3's depth instead of Temp.
			if(layer == 0) return rt.Temp3;
			return rt.DpDepth[layer & 1];
		}

		protected void ApplyMainDepth(int layer)
		{
			var rt = renderTextureSet as RenderTextureSetDepthPeeling;

			// Binds the three depth sources for pass 2 of the blend-ghosts material, then blits
			// Main into DpLayer[layer].
			Shader.SetGlobalTexture(Constants.SHADER_DP_MAIN_DEPTH, rt.Temp2);
			Shader.SetGlobalTexture(Constants.SHADER_DP_DEPTH0_TEX, rt.Temp);
			Shader.SetGlobalTexture(Constants.SHADER_DP_DEPTH1_TEX, GetDepthTexture(rt, layer));

			Graphics.Blit(rt.Main, rt.DpLayer[layer], _blendGhostsMaterial, 2);
		}

		public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera)
		{
			// Render2 gives the base depth-peeling render without the parent's alpha-1 layer loop,
			// which the loop below replaces.
			Render2(source, destination, currentCamera);
			for(var layer = 0; layer < layers; layer++)
			{
				RenderTransparentLayer(layer, RenderingManager.GhostAlpha);
				ApplyMainDepth(layer);
			}
		}
		
		public override void Initialize(RenderTextureSet renderTextureSet)
		{
			base.Initialize(renderTextureSet);
			_blendGhostsMaterial = RenderingManager.AssetCache.GetMaterial(Constants.SN_DP_BLEND_GHOSTS);;
		}
	}
}
