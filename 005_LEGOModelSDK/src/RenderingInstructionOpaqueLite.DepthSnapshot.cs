/*
 * A lightweight depth-peeling pass whose culling mask and clear flags are set by the caller. It
 * starts with the opaque layer and a solid-color clear. The clear-color and low-tier setters store
 * nothing. ClearAlpha blits Temp into Main through an alpha-adjust material with the global alpha
 * set to 0, loading that material on first use.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingInstructionOpaqueLiteDPSnapshot : RenderingInstructionOpaqueLiteDP, IRenderingInstructionOpaqueSnapshot
    {
        int _cullingMask = 1 << (int)RenderingManager.OPAQUE_LAYER; //Opaque view
        CameraClearFlags _clearFlags = CameraClearFlags.SolidColor;

        Material _adjustAlphaMaterial;

        public void SetClearColor(Color c) {
            //discarded o this mode
        }

        public void SetCullingMask(int mask) {
            _cullingMask = mask;
        }

        public void SetLowTierExtraLayers(int lowTierMask) {
            //discarted on this mode
        }

        protected override int GetCullingMask() {
            return _cullingMask;
        }

        protected override CameraClearFlags GetClearFlags() {
            return _clearFlags;
        }

        public void SetClearFlags(CameraClearFlags clearFlags) {
            _clearFlags = clearFlags;
        }

        public void ClearAlpha(RenderTexture destination) {
            RenderTextureSetDepthPeeling rtSet = renderTextureSet as RenderTextureSetDepthPeeling;

            if (_adjustAlphaMaterial == null) { _adjustAlphaMaterial = RenderingManager.AssetCache.GetMaterial(Constants.SN_ADJUST_ALPHA); }

            // The global alpha is shared: the ghost and outline passes also set it before their
            // own blits.
            Shader.SetGlobalFloat(Constants.SHADER_ALPHA, 0);
            Graphics.Blit(rtSet.Temp, rtSet.Main, _adjustAlphaMaterial);
        }
    }
}
