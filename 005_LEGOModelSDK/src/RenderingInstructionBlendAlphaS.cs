/*
 * Alpha-blend step for the simple, non-depth-peeling path: instead of compositing peeled layers,
 * it renders the transparent and UI layers over the destination with an alpha-adjusting
 * replacement shader. SetLayers and SetAlpha only store their values, because Render pushes a
 * fixed alpha of 1.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingInstructionBlendAlphaS: RenderingInstructionSimple, IRenderingInstructionBlendAlpha
    {
        private float _layers;
        private float _alpha;
        
        private Shader _adjustAlphaShader;

        public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera)
        {
            base.Render(source, destination, currentCamera);
            
            Shader.SetGlobalFloat(Constants.SHADER_ALPHA, 1);
            
            // No clear, so the transparent and UI objects draw on top of whatever destination
            // already holds.
            currentCamera.clearFlags = CameraClearFlags.Nothing;
            currentCamera.cullingMask = 1 << (int)RenderingManager.EOP_TRANSPARENT_LAYER | 1 << (int)RenderingManager.EOP_UI_LAYER;
            currentCamera.targetTexture = destination;
            currentCamera.RenderWithShader(_adjustAlphaShader, "");
        }

        public override void Initialize(RenderTextureSet renderTextureSet)
        {
            base.Initialize(renderTextureSet);
            _adjustAlphaShader = RenderingManager.AssetCache.GetShader(Constants.SN_ADJUST_ALPHA);
        }

        public void SetLayers(int layers)
        {
            _layers = layers;
        }

        public void SetAlpha(float alpha)
        {
            _alpha = alpha;
        }

        public void UsePipelineRT(bool use)
        {
        }
    }
}
