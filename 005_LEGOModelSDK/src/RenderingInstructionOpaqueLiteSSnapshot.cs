/*
 * Snapshot variant of the lite opaque pass, where callers set the layers, clear colour and clear
 * flags instead of taking them from the camera. The main pass draws the union of the main mask and
 * the low-tier mask. ExtraRender then redraws only the low-tier layers over it with the
 * alpha-adjust shader and the alpha global at 1. ClearAlpha blits the Temp texture into Main with
 * the alpha global at 0.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
	public class RenderingInstructionOpaqueLiteSSnapshot: RenderingInstructionOpaqueLiteS, IRenderingInstructionOpaqueSnapshot
	{
		/// <summary>
		/// Defaults are the opaque layer as the main mask, the transparent layer as the low-tier
		/// extra, a transparent clear colour and solid-colour clearing.
		/// </summary>
		private int _cullingMask = 1 << (int) RenderingManager.OPAQUE_LAYER;
		private int _cullingMaskLT = 1 << (int) RenderingManager.TRANSPARENT_LAYER;

		private Color _clearColor = Color.clear;
		private CameraClearFlags _clearFlags = CameraClearFlags.SolidColor;

		public void SetCullingMask(int mask)
		{
			_cullingMask = mask;
		}

		public void SetLowTierExtraLayers(int lowTierMask)
		{
			_cullingMaskLT = lowTierMask;
		}
        
		
		protected override bool MustUseInternalTexture()
		{
			return true;
		}

		protected override int GetCullingMask()
		{
			return _cullingMask | _cullingMaskLT;
		}
        
		protected override Color GetBackgroundColor()
		{
			return _clearColor;
		}

		protected override void ExtraRender()
		{
			// Extra render to preserve alpha values
			currentCamera.cullingMask = _cullingMaskLT;
			// Clearing is turned off so this second draw lands on top of the first pass's colour
			// and depth instead of wiping them.
			currentCamera.clearFlags = CameraClearFlags.Nothing;
			Shader.SetGlobalFloat(Constants.SHADER_ALPHA, 1.0f);
			currentCamera.RenderWithShader(adjustAlphaShader, "");
		}

		public void SetClearColor(Color c)
		{
			_clearColor = c;
		}

		protected override CameraClearFlags GetClearFlags()
		{
			return _clearFlags;
		}

		public void SetClearFlags(CameraClearFlags clearFlags)
		{
			_clearFlags = clearFlags;
		}

		private Material _adjustAlphaMaterial;
		public void ClearAlpha(RenderTexture destination)
		{
			// The material is fetched from the asset cache on first use and kept for later calls.
			if (_adjustAlphaMaterial == null)
			{
				_adjustAlphaMaterial = RenderingManager.AssetCache.GetMaterial(Constants.SN_ADJUST_ALPHA);
			}

			var c = renderTextureSet as RenderTextureSetSimple;

			var d = destination;
			// MustUseInternalTexture returns true here, so the destination argument is replaced by
			// the set's Main texture on every call.
			if (MustUseInternalTexture())
			{
				d = c.Main;
			}
			
			Shader.SetGlobalFloat(Constants.SHADER_ALPHA, 0.0f);
			Graphics.Blit(c.Temp, d, _adjustAlphaMaterial);
		}
		
	}
}
