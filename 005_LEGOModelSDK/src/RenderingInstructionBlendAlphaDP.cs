/*
 * Composites the main texture and up to four depth-peeled transparent layers into one image with
 * the end-of-pipeline blend material and a global alpha. Subclasses change the inputs and target
 * through virtual hooks: main texture, per-layer texture, output texture, keyword setup and
 * background blending. With no output texture the result goes straight to the Render destination,
 * which is the default here. The layer count decides both which layer textures are bound and which
 * shader variants are enabled.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingInstructionBlendAlphaDP : RenderingInstructionDepthPeeling, IRenderingInstructionBlendAlpha
    {
        /// <summary>
        /// Count of transparent layers to composite; layer 0 is always bound and layers 1 to 3 only
        /// when the count is high enough.
        /// </summary>
        protected float layers;
        private   float _alpha;
        
        protected Material eopBlendMaterial;
        
        protected RenderTexture outputRT;
        
        protected bool useInternalRT;
        
        /// <summary>
        /// Overridden by subclasses to switch the background-blend shader variant off or on.
        /// </summary>
        protected virtual bool ShouldBlendBackground(){
            return true;
        }

        public void UsePipelineRT(bool use)
        {
            useInternalRT = use;
        }
        
        protected virtual RenderTexture GetOutputTexture(RenderTextureSetDepthPeeling rt){
            return null;
        }

        protected virtual RenderTexture GetMainTexture(RenderTextureSetDepthPeeling rt){
            return rt.Main;
        }

        protected virtual void EnableKeywords()
        {

            // For whole-number counts, layers > 2 matches layers >= 3 as used in SetLayers, so
            // both places pick the same variants; these keywords are reapplied on every render.
            EnableMaterialKeyword(eopBlendMaterial, Constants.KW_USE_LAYER3, layers > 2);
            EnableMaterialKeyword(eopBlendMaterial, Constants.KW_USE_LAYER4, layers > 3);
            EnableMaterialKeyword(eopBlendMaterial, Constants.KW_KEEP_ALPHA, false);
            EnableMaterialKeyword(eopBlendMaterial, Constants.KW_BLEND_BACKGROUND, ShouldBlendBackground());
            
        }

        protected virtual RenderTexture GetTransparentLayerTexture(int layer, RenderTextureSetDepthPeeling rt){
            return rt.DpLayer[layer];
        }
        
        public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera)
        {
            base.Render(source, destination, currentCamera);

            var rt = renderTextureSet as RenderTextureSetDepthPeeling;
            
            Shader.SetGlobalTexture(Constants.SHADER_MAIN_TEX, GetMainTexture(rt));
            Shader.SetGlobalTexture(Constants.SHADER_DP_LAYER0_TEX, GetTransparentLayerTexture(0, rt));

            // With layers 2, only layer textures 0 and 1 are bound and the LAYER3 and LAYER4
            // variants are off.
            if (layers > 1) Shader.SetGlobalTexture(Constants.SHADER_DP_LAYER1_TEX, GetTransparentLayerTexture(1, rt));
            if (layers > 2) Shader.SetGlobalTexture(Constants.SHADER_DP_LAYER2_TEX, GetTransparentLayerTexture(2, rt));
            if (layers > 3) Shader.SetGlobalTexture(Constants.SHADER_DP_LAYER3_TEX, GetTransparentLayerTexture(3, rt));
                
            Shader.SetGlobalFloat(Constants.SHADER_ALPHA, _alpha);
            
            outputRT = GetOutputTexture(rt);
            
            EnableKeywords();

            // The blit source is always DpLayer[0], whatever GetTransparentLayerTexture returns
            // for layer 0.
            Graphics.Blit(rt.DpLayer[0], outputRT != null ? outputRT : destination, eopBlendMaterial, 0);
            
        }
        
        public override RenderTexture GetOutputRT()
        {
            return outputRT;
        }

        public override void Initialize(RenderTextureSet renderTextureSet)
        {
            base.Initialize(renderTextureSet);
            eopBlendMaterial = RenderingManager.AssetCache.GetMaterial(Constants.SN_EOP_BLEND);
        }
        
        public virtual void SetLayers(int layers)
        {
            // Keywords are only changed when the count actually changes.
            if (this.layers != layers)
            {
                this.layers = layers;

                EnableMaterialKeyword(eopBlendMaterial, Constants.KW_USE_LAYER3, layers >= 3);
                EnableMaterialKeyword(eopBlendMaterial, Constants.KW_USE_LAYER4, layers >= 4);
            }
        }

        public void SetAlpha(float alpha)
        {
            _alpha = alpha;
        }

    }
}
