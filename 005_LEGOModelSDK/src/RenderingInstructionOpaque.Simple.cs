/*
 * Renders opaque and transparent layers in one camera pass on the simple pipeline; outside
 * transitions it also draws the selection and arrow layers. At half resolution the target is the
 * set's temp texture, otherwise the incoming source. If a background texture is set it is blitted
 * into that target first; otherwise the overlay color becomes the camera background. The
 * depth-clear, shadow and camera-data setters exist for the shared interface and store nothing.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingInstructionOpaqueS : RenderingInstructionSimple, IRenderingInstructionOpaque
    {
        Color _bkgColor = Color.clear;
        Color _overlayColor = Color.white;

        //-------
        // background variables
        Texture _bkgTex;
        Material _texClearMaterial;

        public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera) {

            base.Render(source, destination, currentCamera);

            RenderTextureSetSimple rtSet = renderTextureSet as RenderTextureSetSimple;

            // In half-resolution mode the image goes into rtSet.Temp; otherwise the source texture
            // receives it directly.
            RenderTexture targetRT = (RenderingManager.UseHalfResolution() ? rtSet.Temp : source);

            // Render Opaque and Transparent (directly) scene layers, draw them to temp image
            if (RenderingManager.IsInTransition) {
                currentCamera.cullingMask = 1 << (int)RenderingManager.OPAQUE_LAYER |
                                            1 << (int)RenderingManager.TRANSPARENT_LAYER;
            }
            else {
                currentCamera.cullingMask = 1 << (int)RenderingManager.OPAQUE_LAYER |
                                            1 << (int)RenderingManager.OPAQUE_SELECTION_LAYER |
                                            1 << (int)RenderingManager.ARROW_LAYER |
                                            1 << (int)RenderingManager.TRANSPARENT_LAYER |
                                            1 << (int)RenderingManager.TRANSPARENT_SELECTION_LAYER;
            }

            // A Unity object tests false when null or destroyed, so the blit path runs only with a
            // live background texture.
            if (_bkgTex) {
                _texClearMaterial.SetColor(Constants.SHADER_BKG_COLOR, _bkgColor);
                _texClearMaterial.SetColor(Constants.SHADER_COLOR, _overlayColor);
                Graphics.Blit(_bkgTex, targetRT, _texClearMaterial);
            }
            else {
                currentCamera.backgroundColor = _overlayColor;
            }

            // Only depth is cleared, so whatever the blit or earlier passes left in the target's
            // color stays underneath the scene.
            currentCamera.clearFlags = CameraClearFlags.Depth; // added not to interfere with rendering the Ghost Layer when using Snapshot
            currentCamera.targetTexture = targetRT;
            currentCamera.Render();
        }

        public override void Initialize(RenderTextureSet renderTextureSet) {
            base.Initialize(renderTextureSet);
            // Each Initialize call builds a new clear material instance.
            _texClearMaterial = new Material(RenderingManager.AssetCache.GetShader(Constants.SN_TEX_CLEAR));
        }

        public void SetBackgroundData(Texture tex, Color bkgColor, Color overlayColor) {
            _bkgTex = tex;
            _bkgColor = bkgColor;
            _overlayColor = overlayColor;
        }

        public void SetClearDepthTexture(bool on) {
            //no effect
        }

        public void SetRenderShadows(bool on) {
            //no effect
        }

        public void SetUseCameraData(bool on) {
            //no effect
        }

    }
}
