/*
 * Draws ghost-layer geometry, plus arrows when enabled, into the depth-peeling ghost texture. It
 * then blends that texture with the source using pass 2 of the ghost-blend material, writing the
 * result back into the ghost texture. The camera pass pairs the ghost color buffer with Temp2's
 * depth buffer. The background is either blitted from a texture or cleared to the overlay color by
 * the camera. Before the blend, main depth, Temp, Temp2 and the ghost alpha are published
 * globally. Unlike the other instructions, Initialize takes the pipeline rather than a texture
 * set.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{

    public class RenderingInstructionOpaqueGhost : RenderingInstructionDepthPeeling, IRenderingInstructionOpaqueGhost
    {
        Material _blendGhostsMaterial;
        bool _includeArrows;
        Color _bkgColor = Color.clear;
        Color _overlayColor = Color.white;

        //-------
        // background variables
        Texture _bkgTex;
        Material _texClearMaterial;

        public void SetBackgroundData(Texture tex, Color bkgColor, Color overlayColor) {
            _bkgTex = tex;
            _bkgColor = bkgColor;
            _overlayColor = overlayColor;
        }

        public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera) {
            base.Render(source, destination, currentCamera);

            RenderTextureSetDepthPeeling rtSet = renderTextureSet as RenderTextureSetDepthPeeling;

            currentCamera.SetTargetBuffers(rtSet.Ghost.colorBuffer, rtSet.Temp2.depthBuffer);

            // clear shaded image, other layers are rendered with it
            if (_bkgTex != null) {
                _texClearMaterial.SetColor(Constants.SHADER_BKG_COLOR, _bkgColor);
                _texClearMaterial.SetColor(Constants.SHADER_COLOR, _overlayColor);
                Graphics.Blit(_bkgTex, rtSet.Ghost, _texClearMaterial);

                // After the blit only depth is cleared, so the ghosts draw over the background
                // image.
                currentCamera.clearFlags = CameraClearFlags.Depth;
            }
            else {
                currentCamera.clearFlags = CameraClearFlags.SolidColor;
                currentCamera.backgroundColor = _overlayColor;
            }


            currentCamera.cullingMask = 1 << (int)RenderingManager.GHOST_LAYER;

            if (_includeArrows) {
                // The arrow layer is ORed into the ghost-only mask.
                currentCamera.cullingMask |= 1 << (int)RenderingManager.ARROW_LAYER;
            }
            currentCamera.Render();

            Shader.SetGlobalTexture(Constants.SHADER_DP_MAIN_DEPTH, rtSet.Depth);
            Shader.SetGlobalTexture(Constants.SHADER_DP_DEPTH0_TEX, rtSet.Temp);
            Shader.SetGlobalTexture(Constants.SHADER_DP_DEPTH1_TEX, rtSet.Temp2);
            Shader.SetGlobalFloat(Constants.SHADER_ALPHA, RenderingManager.GhostAlpha);

            // The blend reads the depth globals set just above and writes into the same ghost
            // texture that was rendered.
            Graphics.Blit(source, rtSet.Ghost, _blendGhostsMaterial, 2);
        }

        public override void Initialize(RenderingPipeline2DepthPeeling pipeline) {
            base.Initialize(pipeline);
            _blendGhostsMaterial = RenderingManager.AssetCache.GetMaterial(Constants.SN_DP_BLEND_GHOSTS);
            _texClearMaterial = new Material(RenderingManager.AssetCache.GetShader(Constants.SN_TEX_CLEAR));
        }

        public void IncludeArrows(bool include) {
            _includeArrows = include;
        }
    }
}
