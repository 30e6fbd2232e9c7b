/*
 * Builds a ghost image on the simple pipeline in three camera passes into the ghost texture, then
 * blends it onto the destination using the ghost alpha. The first pass only clears: either a
 * background texture is blitted or the target is filled with the solid overlay color. The second
 * pass draws the transparent ghost layer with the ghost replacement shader against the target's
 * depth buffer. The third pass draws the ghost and transparent ghost layers, plus arrows if
 * enabled, with their own materials. Initialize must run first to load the shader and both
 * materials.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingInstructionOpaqueGhostS : RenderingInstructionSimple, IRenderingInstructionOpaqueGhost
    {
        Shader _ghostShader;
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

        public void IncludeArrows(bool include) {
            _includeArrows = include;
        }

        public override void Initialize(RenderTextureSet renderTextureSet) {
            base.Initialize(renderTextureSet);
            _ghostShader = RenderingManager.AssetCache.GetShader(Constants.SN_NP_GHOST);
            _blendGhostsMaterial = RenderingManager.AssetCache.GetMaterial(Constants.SN_NP_BLEND_GHOSTS);
            _texClearMaterial = new Material(RenderingManager.AssetCache.GetShader(Constants.SN_TEX_CLEAR));
        }

        public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera) {
            base.Render(source, destination, currentCamera);

            RenderTextureSetSimple rtSet = renderTextureSet as RenderTextureSetSimple;
            // At half resolution the depth buffer comes from rtSet.Temp; otherwise it comes from
            // the source.
            RenderTexture targetRT = (RenderingManager.UseHalfResolution() ? rtSet.Temp : source);

            currentCamera.SetTargetBuffers(rtSet.Ghost.colorBuffer, rtSet.Ghost.depthBuffer);

            // clear shaded image, other layers are rendered with it
            if (_bkgTex != null) {
                _texClearMaterial.SetColor(Constants.SHADER_BKG_COLOR, _bkgColor);
                _texClearMaterial.SetColor(Constants.SHADER_COLOR, _overlayColor);
                Graphics.Blit(_bkgTex, rtSet.Ghost, _texClearMaterial);

                currentCamera.clearFlags = CameraClearFlags.Depth;
            }
            else {
                currentCamera.clearFlags = CameraClearFlags.SolidColor;
                currentCamera.backgroundColor = _overlayColor;
            }

            currentCamera.cullingMask = 0; // to clear the background color properly, it needs something to render
            // This render touches no objects and only applies the clear chosen above to the ghost
            // texture and its depth.
            currentCamera.Render();


            // Color stays in the ghost texture but depth switches to targetRT's buffer, so ghost
            // fragments are tested against whatever depth that buffer already holds.
            currentCamera.SetTargetBuffers(rtSet.Ghost.colorBuffer, targetRT.depthBuffer);
            currentCamera.cullingMask = 1 << (int)RenderingManager.GHOST_TRANSPARENT_LAYER;
            currentCamera.clearFlags = CameraClearFlags.Nothing;
            // With an empty replacement tag, every object in the mask is drawn with the ghost
            // shader.
            currentCamera.RenderWithShader(_ghostShader, "");

            // The transparent ghost layer is drawn again here, this time with its own materials
            // and on top of the replacement-shader pass.
            currentCamera.cullingMask = 1 << (int)RenderingManager.GHOST_LAYER |
                                        1 << (int)RenderingManager.GHOST_TRANSPARENT_LAYER;

            if (_includeArrows) {
                currentCamera.cullingMask |= 1 << (int)RenderingManager.ARROW_LAYER;
            }
            currentCamera.Render();

            Shader.SetGlobalFloat(Constants.SHADER_ALPHA, RenderingManager.GhostAlpha);
            // The blend material reads the alpha set on the line above while copying the ghost
            // texture to the destination.
            Graphics.Blit(rtSet.Ghost, destination, _blendGhostsMaterial);
        }
    }
}
