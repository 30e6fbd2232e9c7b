/*
 * Composites into the texture set's Output texture, blending the background only after
 * SetBlendBackground(true) has been called; the default is off.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingInstructionBlendAlphaDPSnapshot : RenderingInstructionBlendAlphaDP, IRenderingInstructionBlendAlphaSnapshot {
        
        protected bool _blendBackground;

        protected override RenderTexture GetOutputTexture(RenderTextureSetDepthPeeling rt){
            return rt.Output;
        }
        
        protected override bool ShouldBlendBackground(){
            return _blendBackground;
        }

        public void SetBlendBackground(bool on)
        {
            _blendBackground = on;
        }
        
    }
}
