/*
 * Base class for lightweight opaque passes on the simple pipeline. It does one camera render of
 * the layers a subclass chooses, then calls the ExtraRender hook. Subclasses pick the mask, clear
 * flags and background color, and decide whether to render into the set's Main texture. Otherwise
 * color goes to the destination, or to the screen when the destination is null, with depth taken
 * from the temp or source texture. A color clear with a background texture set becomes a blit
 * followed by a depth-only clear.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingInstructionOpaqueLiteS : RenderingInstructionSimple
    {
        /// <summary>
        /// This field is assigned only when the internal texture is used, and GetOutputRT returns
        /// it, so it stays null until such a render happens.
        /// </summary>
        protected RenderTexture outputRT;
        protected Shader adjustAlphaShader;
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

        public override void Initialize(RenderTextureSet renderTextureSet) {
            base.Initialize(renderTextureSet);
            // This shader is loaded with Shader.Find, unlike the asset-cache lookup used for the
            // clear material.
            adjustAlphaShader = Shader.Find(Constants.SN_ADJUST_ALPHA);
            _texClearMaterial = new Material(RenderingManager.AssetCache.GetShader(Constants.SN_TEX_CLEAR));
        }


        protected virtual int GetCullingMask() {
            return 0;
        }

        protected virtual Color GetBackgroundColor() {
            return new Color(1, 0, 0, 0);
        }

        protected virtual CameraClearFlags GetClearFlags() {
            return CameraClearFlags.Depth;
        }

        protected virtual bool MustUseInternalTexture() {
            return false;
        }

        public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera) {
            base.Render(source, destination, currentCamera);
            RenderTextureSetSimple rtSet = renderTextureSet as RenderTextureSetSimple;
            // The depth buffer comes from rtSet.Temp at half resolution and from the source
            // otherwise.
            RenderTexture targetRT = (RenderingManager.UseHalfResolution() ? rtSet.Temp : source);


            currentCamera.clearFlags = GetClearFlags();
            currentCamera.cullingMask = GetCullingMask();
            currentCamera.backgroundColor = GetBackgroundColor();


            if (MustUseInternalTexture()) {
                currentCamera.targetTexture = rtSet.Main;
                outputRT = rtSet.Main;
            } else {
                if (destination == null) {
                    // A null target texture makes the camera render straight to the screen.
                    currentCamera.targetTexture = null;
                } else {
                    currentCamera.SetTargetBuffers(destination.colorBuffer, targetRT.depthBuffer);
                }
            }

            if (currentCamera.clearFlags == CameraClearFlags.SolidColor || currentCamera.clearFlags == CameraClearFlags.Color) { //destination might be null, and use targettexture instead
                if (_bkgTex != null) {
                    _texClearMaterial.SetColor(Constants.SHADER_BKG_COLOR, _bkgColor);
                    _texClearMaterial.SetColor(Constants.SHADER_COLOR, _overlayColor);
                    // The blit target is null when rendering to the screen.
                    Graphics.Blit(_bkgTex, MustUseInternalTexture() ? rtSet.Main : destination, _texClearMaterial);
                    currentCamera.clearFlags = CameraClearFlags.Depth;
                } else {
                    currentCamera.backgroundColor = _overlayColor;
                }
            }
            // The camera uses the target, mask and possibly depth-only clear set above, after
            // which subclasses may add passes in ExtraRender.
            currentCamera.Render();

            ExtraRender();
        }

        public virtual RenderTexture GetRenderTexture() {
            RenderTextureSetSimple rtSet = renderTextureSet as RenderTextureSetSimple;
            // Main is returned only when the internal texture is in use; null means the output
            // went to the destination or to the screen.
            if (MustUseInternalTexture()) {
                return rtSet.Main;

            }
            return null;
        }

        protected virtual void ExtraRender() {

        }

        public override RenderTexture GetOutputRT() {
            return outputRT;
        }
    }
}
