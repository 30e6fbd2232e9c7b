/*
 * Draws the arrow layer over the main colour buffer of a depth-peeling texture set, testing
 * against that set's depth buffer without clearing either buffer. The texture set must be a
 * RenderTextureSetDepthPeeling, because the cast result is dereferenced without a check.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingInstructionArrowsDP : RenderingInstructionDepthPeeling, IRenderingInstructionArrows
    {
        private Shader _dpArrowShader;

        public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera)
        {
            base.Render(source, destination, currentCamera);

            // Only the arrow layer is drawn, using the depth-peeling arrow replacement shader
            // loaded in Initialize.
            currentCamera.cullingMask = 1 << (int)RenderingManager.ARROW_LAYER;
            currentCamera.clearFlags = CameraClearFlags.Nothing;

            var rt = renderTextureSet as RenderTextureSetDepthPeeling;

            currentCamera.SetTargetBuffers(rt.Main.colorBuffer, rt.Depth.depthBuffer);
            currentCamera.RenderWithShader(_dpArrowShader, "");
        }

        public override void Initialize(RenderTextureSet renderTextureSet)
        {
            base.Initialize(renderTextureSet);
            _dpArrowShader = RenderingManager.AssetCache.GetShader(Constants.SN_DP_ARROW);
        }
    }
}
