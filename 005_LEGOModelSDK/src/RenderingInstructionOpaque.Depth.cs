/*
 * Renders opaque geometry into the depth-peeling set's main color and depth buffers, optionally
 * with shadows, then publishes that depth as a global texture for later passes. Each frame first
 * prepares the main target in one of two ways. A background texture can be blitted through the
 * clear material after a depth clear. Otherwise, an empty camera render clears the target with the
 * overlay color or with the camera's own settings. The opaque layers are then drawn into the same
 * buffers without clearing. Initialize must run first to load the shadow shader and build the
 * clear material.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingInstructionOpaqueDP : RenderingInstructionDepthPeeling, IRenderingInstructionOpaque
    {
        /// <summary>
        /// Background color starts transparent and overlay color starts white until
        /// SetBackgroundData replaces them.
        /// </summary>
        Color _bkgColor = Color.clear;
        Color _overlayColor = Color.white;
        Shader _opaqueShadowShader;
        bool _clearDepthTexture;
        bool _renderShadows;
        bool _useCameraData;

        //-------
        // background variables
        Texture _bkgTex;
        Material _texClearMaterial;

        public override void Initialize(RenderTextureSet renderTextureSet) {
            base.Initialize(renderTextureSet);
            _opaqueShadowShader = RenderingManager.AssetCache.GetShader(Constants.SN_OPAQUE_WITH_SHADOWS);
            _texClearMaterial = new Material(RenderingManager.AssetCache.GetShader(Constants.SN_TEX_CLEAR));
        }

        public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera) {

            base.Render(source, destination, currentCamera);

            RenderTextureSetDepthPeeling rtSet = renderTextureSet as RenderTextureSetDepthPeeling;

            // The background image is drawn only when the manager is not suppressing backgrounds
            // and a texture has been set.
            bool drawBkgTex = !RenderingManager.IsBackgroundSupressed() && _bkgTex != null;
            if (drawBkgTex || _clearDepthTexture) {
                // clear depth before rendering the image into rt[MAIN]
                ClearTextureDepth(rtSet.Depth);
                // clear main texture
                if (drawBkgTex) {
                    _texClearMaterial.SetColor(Constants.SHADER_BKG_COLOR, _bkgColor);
                    _texClearMaterial.SetColor(Constants.SHADER_COLOR, _overlayColor);
                    Graphics.Blit(_bkgTex, rtSet.Main, _texClearMaterial);
                }
            }
            else {
                // With camera data off, the clear is a solid fill in the overlay color.
                CameraClearFlags clearFlags = _useCameraData ? currentCamera.clearFlags : CameraClearFlags.SolidColor;
                Color backgroundColor = _useCameraData ? currentCamera.backgroundColor : _overlayColor;

                // A culling mask of 0 draws no objects, so this Render call only applies the clear
                // to the main color and depth buffers.
                currentCamera.cullingMask = 0;
                currentCamera.SetTargetBuffers(rtSet.Main.colorBuffer, rtSet.Depth.depthBuffer);
                currentCamera.backgroundColor = backgroundColor;
                currentCamera.clearFlags = clearFlags;
                currentCamera.Render();
            }

            // render Opaque color and depth
            if (RenderingManager.IsInTransition) {
                // During a transition the opaque selection layer is left out of the mask.
                currentCamera.cullingMask = 1 << (int)RenderingManager.OPAQUE_LAYER;
            }
            else {
                currentCamera.cullingMask = 1 << (int)RenderingManager.OPAQUE_LAYER | 1 << (int)RenderingManager.OPAQUE_SELECTION_LAYER;
            }

            // Clearing is turned off so this pass draws over the background prepared above.
            currentCamera.clearFlags = CameraClearFlags.Nothing;
            currentCamera.SetTargetBuffers(rtSet.Main.colorBuffer, rtSet.Depth.depthBuffer);

            if(_renderShadows) {
                // Shadow-mapped shading through the replacement shader, matched by the "Type" tag,
                // is used only above intensity 0.75. At 0.75 or below, a plain render is done
                // instead.
                if (RenderingManager.GetShadowIntensity() > 0.75f)
                {
                    Shader.SetGlobalTexture(Constants.SHADER_SHADOW_MAP, rtSet.ShadowMap);
                    Shader.SetGlobalTexture(Constants.SHADER_SHADOW_COLOR, rtSet.ShadowColor);
                    currentCamera.RenderWithShader(_opaqueShadowShader, "Type");

                } else {
                    currentCamera.Render();
                }

                // A second, non-clearing pass adds the shadow-base layer on top and reads the
                // shadow base texture bound just before it.
                currentCamera.clearFlags = CameraClearFlags.Nothing;
                currentCamera.cullingMask = (1 << (int)RenderingManager.SHADOW_BASE_LAYER);
                Shader.SetGlobalTexture(Constants.SHADER_SHADOW_BASE_TEX, rtSet.ShadowBaseTex1);
                currentCamera.Render();
            } else {
                currentCamera.Render();
            }

            // Later passes read the opaque depth through this global.
            Shader.SetGlobalTexture(Constants.SHADER_DP_MAIN_DEPTH, rtSet.Depth);
        }

        public void SetBackgroundData(Texture tex, Color bkgColor, Color overlayColor) {
            _bkgTex = tex;
            _bkgColor = bkgColor;
            _overlayColor = overlayColor;
        }

        public void SetClearDepthTexture(bool on) {
            _clearDepthTexture = on;
        }

        public void SetRenderShadows(bool on) {
            _renderShadows = on;
        }

        public void SetUseCameraData(bool on) {
            _useCameraData = on;
        }
    }
}
