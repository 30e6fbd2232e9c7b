using UnityEngine;

namespace LEGO.ModelSDK
{
    /// <summary>
    /// Runs the base alpha composite into the texture set's Output texture without background
    /// blending, then copies that result to the destination with a blend-copy material. The
    /// intermediate result therefore stays available in Output after Render.
    /// </summary>
    public class RenderingInstructionBlendAlphaDPGen : RenderingInstructionBlendAlphaDP, IRenderingInstructionBlendAlphaGen
    {

        protected Material blendCopyMaterial;
        protected Material colorMaterial;


        public override void Initialize(RenderTextureSet renderTextureSet)
        {
            base.Initialize(renderTextureSet);
            
            blendCopyMaterial = RenderingManager.AssetCache.GetMaterial(Constants.SN_BLEND_COPY);
            colorMaterial = RenderingManager.AssetCache.GetMaterial(Constants.SN_NP_CLEAR);
        }
        
        protected override RenderTexture GetOutputTexture(RenderTextureSetDepthPeeling rt){
            return rt.Output;
        }

        public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera)
        {
            
            var rt = renderTextureSet as RenderTextureSetDepthPeeling;
            
            base.Render(source, destination, currentCamera);
            
            

            // The base call above has already written the composite into rt.Output, so this blit
            // copies it to the destination.
            Graphics.Blit(GetOutputTexture(rt), destination, blendCopyMaterial, 0);
        }

        protected override bool ShouldBlendBackground(){
            return false;
        }
    }
}
