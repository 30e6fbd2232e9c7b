/*
 * Base class for lightweight opaque passes on the depth-peeling pipeline. It does one camera
 * render of the layers chosen by a subclass into the main color buffer and a depth buffer, then
 * publishes that depth texture globally. Subclasses override the mask, background color,
 * clear-flag and depth-texture hooks. The defaults draw nothing and clear only depth. When the
 * chosen clear is a color clear and a background texture is set, the texture is blitted into Main
 * and the clear becomes depth-only; without a texture the overlay color becomes the background.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingInstructionOpaqueLiteDP : RenderingInstructionDepthPeeling
    {
        Color _bkgColor = Color.clear;
        Color _overlayColor = Color.white;
        //-------
        // background variables
        Texture _bkgTex;
        Material _texClearMaterial;

        public override void Initialize(RenderTextureSet renderTextureSet) {
            base.Initialize(renderTextureSet);
            _texClearMaterial = new Material(RenderingManager.AssetCache.GetShader(Constants.SN_TEX_CLEAR));
        }

        public void SetBackgroundData(Texture tex, Color bkgColor, Color overlayColor) {
            _bkgTex = tex;
            _bkgColor = bkgColor;
            _overlayColor = overlayColor;
        }


        protected virtual int GetCullingMask() {
            return 0;
        }

        protected virtual Color GetBackgroundColor() {
            return new Color(0, 0, 0, 0);
        }

        protected virtual CameraClearFlags GetClearFlags() {
            return CameraClearFlags.Depth;
        }

        protected virtual RenderTexture GetDepthTexture(RenderTextureSetDepthPeeling rt) {
            // Returns null when the set is not a depth-peeling set, because the cast in Render
            // then yields null.
            if (rt != null) {
                return rt.Depth;
            }
            return null;
        }

        public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera) {
            base.Render(source, destination, currentCamera);

            RenderTextureSetDepthPeeling rtSet = renderTextureSet as RenderTextureSetDepthPeeling;

            currentCamera.cullingMask = GetCullingMask();
            currentCamera.backgroundColor = GetBackgroundColor();
            currentCamera.clearFlags = GetClearFlags();

            // The background is applied only for SolidColor or its alias Color. Depth, Nothing and
            // Skybox leave Main as it is.
            if(currentCamera.clearFlags == CameraClearFlags.SolidColor || currentCamera.clearFlags == CameraClearFlags.Color) {
                if (_bkgTex != null) {
                    _texClearMaterial.SetColor(Constants.SHADER_BKG_COLOR, _bkgColor);
                    _texClearMaterial.SetColor(Constants.SHADER_COLOR, _overlayColor);
                    Graphics.Blit(_bkgTex, rtSet.Main, _texClearMaterial);
                    // Switching to Depth keeps the camera clear from erasing the blitted image.
                    currentCamera.clearFlags = CameraClearFlags.Depth;
                } else {
                    currentCamera.backgroundColor = _overlayColor;
                }
            }

            RenderTexture depthRt = GetDepthTexture(rtSet);
            currentCamera.SetTargetBuffers(rtSet.Main.colorBuffer, depthRt.depthBuffer); // this is the main difference from the simple texture
            currentCamera.Render();
            Shader.SetGlobalTexture(Constants.SHADER_DP_MAIN_DEPTH, depthRt);
        }

        /// <summary>
        /// Exposes Main, the color buffer this pass renders into.
        /// </summary>
        public virtual RenderTexture GetRenderTexture() {
            return (renderTextureSet as RenderTextureSetDepthPeeling).Main;
        }
    }
}
