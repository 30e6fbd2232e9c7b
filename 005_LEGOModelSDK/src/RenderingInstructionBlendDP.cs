/*
 * Composites the main texture, up to four depth-peeled layers and a mask texture with the
 * depth-peeling blend material, optionally adding an outline. Its state comes from setters called
 * before Render. The result goes to the texture set's Output texture when a ghost pass follows or
 * output caching is on, and otherwise straight to the destination.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingInstructionBlendDP : RenderingInstructionDepthPeeling, IRenderingInstructionBlend
    {
        private Material _blendMaterial;
        
        private bool _hasOutline;
        private bool _hasGhost;
        
        private Color _outlineColor;
        
        private Vector2 _texelSize;
        
        private float _outlineThickness;
        
        private float _layers;
        
        private bool _cacheOutput;
        
        public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera)
        {
            base.Render(source, destination, currentCamera);

            var rt = renderTextureSet as RenderTextureSetDepthPeeling;

            if (_hasOutline)
            {
                Shader.SetGlobalColor(Constants.SHADER_DP_OUTLINE_COLOR, _outlineColor);
                // The offset is the texel size times twice the thickness: at 1920x1080 with
                // thickness 2, that is (1/1920, 1/1080) times 4.
                Shader.SetGlobalVector(Constants.SHADER_TEXEL_SIZE, _texelSize * _outlineThickness * 2f);
                _blendMaterial.EnableKeyword(Constants.KW_USE_OUTLINE);
            }
            else _blendMaterial.DisableKeyword(Constants.KW_USE_OUTLINE);

            Shader.SetGlobalTexture(Constants.SHADER_MAIN_TEX, rt.Main);
            Shader.SetGlobalTexture(Constants.SHADER_DP_LAYER0_TEX, rt.DpLayer[0]);

            if (_layers > 1) Shader.SetGlobalTexture(Constants.SHADER_DP_LAYER1_TEX, rt.DpLayer[1]);
            if (_layers > 2) Shader.SetGlobalTexture(Constants.SHADER_DP_LAYER2_TEX, rt.DpLayer[2]);
            if (_layers > 3) Shader.SetGlobalTexture(Constants.SHADER_DP_LAYER3_TEX, rt.DpLayer[3]);

            Shader.SetGlobalTexture(Constants.SHADER_DP_MARK_TEX, rt.Mask);
            
            // With a ghost pass and no caching, the result stays only in rt.Output and the
            // destination is not written here.
            Graphics.Blit(rt.DpLayer[0], _hasGhost || _cacheOutput ? rt.Output : destination, _blendMaterial, 0);
            
            // Caching writes once into Output and then copies it, so the destination gets the
            // result while Output keeps a copy.
            if(_cacheOutput) Graphics.Blit(rt.Output, destination);
        }

        public override void Initialize(RenderTextureSet renderTextureSet)
        {
            base.Initialize(renderTextureSet);
            _blendMaterial = RenderingManager.AssetCache.GetMaterial(Constants.SN_DP_BLEND);
        }

        public void SetOutline(bool on)
        {
            _hasOutline = on;
        }

        public void SetOutlineColor(Color color)
        {
            _outlineColor = color;
        }

        public void SetTexelSize(Vector2 texelSize)
        {
            _texelSize = texelSize;
        }

        public void SetOutlineThickness(float thickness)
        {
            // Thickness is floored at 2, so 1 becomes 2 and 3 stays 3.
            _outlineThickness = Mathf.Max(thickness, 2);
        }
        
        public void SetLayers(int layers)
        {
            if (_layers != layers)
            {
                _layers = layers;

                // Variants switch only when the count changes; layer textures 1 to 3 are bound in
                // Render according to the same count.
                EnableMaterialKeyword(_blendMaterial, Constants.KW_USE_LAYER3, layers >= 3);
                EnableMaterialKeyword(_blendMaterial, Constants.KW_USE_LAYER4, layers >= 4);
            }
        }

        public void SetGhost(bool on)
        {
            _hasGhost = on;
        }

        public void CacheOutput(bool on)
        {
            _cacheOutput = on;
        }
    }
}
