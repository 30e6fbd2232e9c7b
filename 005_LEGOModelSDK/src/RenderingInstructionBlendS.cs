/*
 * Final blend for the simple path: it copies the rendered image to the destination, drawing an
 * outline on the way when one is enabled. With half resolution on, the image is read from the
 * texture set's Temp texture instead of the incoming source. The ghost and layer setters only
 * store values, and CacheOutput does nothing.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingInstructionBlendS : RenderingInstructionSimple, IRenderingInstructionBlend
    {
        private Material _outlineMaterial;
        
        private bool _hasGhost;
        private bool _hasOutline;

        private Color _outlineColor;
        
        private Vector2 _texelSize;
        
        private float _outlineThickness;
        
        private float _layers;
        
        public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera)
        {
            base.Render(source, destination, currentCamera);

            var rt = renderTextureSet as RenderTextureSetSimple;

            // At half resolution the image to copy is in rt.Temp, not the source passed in.
            var renderSource = RenderingManager.UseHalfResolution() ? rt.Temp : source;
            
            if (_hasOutline)
            {
                Shader.SetGlobalColor(Constants.SHADER_DP_OUTLINE_COLOR, _outlineColor);
                // Same offset as the depth-peeling blend: texel size times twice the thickness,
                // which is at least 2.
                Shader.SetGlobalVector(Constants.SHADER_TEXEL_SIZE, _texelSize * _outlineThickness * 2f);
            
                // The set's Main texture serves as the mark texture telling the outline material
                // where to draw.
                Shader.SetGlobalTexture(Constants.SHADER_DP_MARK_TEX, rt.Main);
                Graphics.Blit(renderSource, destination, _outlineMaterial);
            }
            else
                Graphics.Blit(renderSource, destination);
        }
        
        public override void Initialize(RenderTextureSet renderTextureSet)
        {
            base.Initialize(renderTextureSet);
            _outlineMaterial = RenderingManager.AssetCache.GetMaterial(Constants.SN_NP_OUTLINE);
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
            // Floors the thickness at 2, so thinner values such as 0.5 are raised to 2.
            _outlineThickness = Mathf.Max(thickness, 2);
        }

        public void SetLayers(int layers)
        {
            _layers = layers;
        }
        
        public void SetGhost(bool on)
        {
            _hasGhost = on;
        }

        public void CacheOutput(bool on)
        {
        }
    }
}
