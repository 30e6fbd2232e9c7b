/*
 * Alpha-composites depth-peeled layers with a ghost layer added as the last one, reading the
 * texture set's Output as the main texture and writing straight to the destination. The layer
 * count stored is one more than requested so that the ghost texture takes the final slot, and the
 * keep-alpha variant is enabled so the result keeps its alpha.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{

    public class RenderingInstructionBlendAlphaDPGhost : RenderingInstructionBlendAlphaDP, IRenderingInstructionBlendAlphaGhost
    {
        protected override RenderTexture GetOutputTexture(RenderTextureSetDepthPeeling rt){
            return null;
        }

        protected override void EnableKeywords()
        {
        
            EnableMaterialKeyword(eopBlendMaterial, Constants.KW_USE_LAYER3, layers > 2);
            EnableMaterialKeyword(eopBlendMaterial, Constants.KW_USE_LAYER4, layers > 3);
            EnableMaterialKeyword(eopBlendMaterial, Constants.KW_KEEP_ALPHA, true);
            
        }

        protected override RenderTexture GetMainTexture(RenderTextureSetDepthPeeling rt)
        {
            return rt.Output;
        }
        
        protected override RenderTexture GetTransparentLayerTexture(int layer, RenderTextureSetDepthPeeling rt)
        {
            // With SetLayers(2), layers is 3: layers 0 and 1 read DpLayer and layer 2 reads the
            // ghost texture.
            return layer >= layers - 1 ? rt.Ghost : rt.DpLayer[layer];
        }

        public override void SetLayers(int layers)
        {
            if (this.layers != layers + 1)
            {
                this.layers = layers + 1; // EOP and ghost

                // Tested against the requested count, so requesting 2 enables LAYER3, matching
                // layers > 2 on the stored count of 3.
                EnableMaterialKeyword(eopBlendMaterial, Constants.KW_USE_LAYER3, layers >= 2);
                EnableMaterialKeyword(eopBlendMaterial, Constants.KW_USE_LAYER4, layers >= 3);
            }
        }

        protected override bool ShouldBlendBackground()
        {
            return false;
        }
    }
}
