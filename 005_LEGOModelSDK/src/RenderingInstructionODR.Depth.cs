/*
 * Runs the depth-peeling base pass, then blits the peeled output through an outline material into
 * the destination. When ghosts are enabled, the outline material's ghost keyword is turned on and
 * the first three peeled layers, the ghost texture and the ghost alpha are published as global
 * shader values before the blit. When ghosts are off, the keyword is turned off. Outline color,
 * texel size and thickness are stored by the setters and applied on each Render. Initialize must
 * run before Render because it fetches the outline material.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingInstructionODRDP : RenderingInstructionDepthPeeling, IRenderingInstructionODR
    {
        bool _ghosts;
        Material _outlineMaterial;
        Color _outlineColor;
        Vector2 _texelSize;
        float _outlineThickness;

        public void EnableGhosts(bool on) {
            _ghosts = on;
        }

        public override void Initialize(RenderTextureSet renderTextureSet) {
            base.Initialize(renderTextureSet);
            _outlineMaterial = RenderingManager.AssetCache.GetMaterial(Constants.SN_ODR_OUTLINE);
        }

        public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera) {
            base.Render(source, destination, currentCamera);
            RenderTextureSetDepthPeeling rtSet = renderTextureSet as RenderTextureSetDepthPeeling;


            if(_ghosts){
                _outlineMaterial.EnableKeyword(Constants.KW_USE_GHOSTS);
                Shader.SetGlobalTexture(Constants.SHADER_DP_LAYER0_TEX, rtSet.DpLayer[0]);
                Shader.SetGlobalTexture(Constants.SHADER_DP_LAYER1_TEX, rtSet.DpLayer[1]);
                Shader.SetGlobalTexture(Constants.SHADER_DP_LAYER2_TEX, rtSet.DpLayer[2]);
                Shader.SetGlobalTexture(Constants.SHADER_DP_LAYER3_TEX, rtSet.Ghost);
                Shader.SetGlobalFloat(Constants.SHADER_ALPHA, RenderingManager.GhostAlpha);
            } 
            else {
                _outlineMaterial.DisableKeyword(Constants.KW_USE_GHOSTS);
            }
            
            Shader.SetGlobalColor(Constants.SHADER_DP_OUTLINE_COLOR, _outlineColor);
            // The published vector is texel size times thickness times two. With a texel size of
            // (1/1920, 1/1080) and a thickness of 3, it becomes (6/1920, 6/1080).
            Shader.SetGlobalVector(Constants.SHADER_TEXEL_SIZE, _texelSize * _outlineThickness * 2);
            Shader.SetGlobalTexture(Constants.SHADER_MAIN_TEX, rtSet.Output);
            Shader.SetGlobalTexture(Constants.SHADER_DP_MARK_TEX, rtSet.Mask);
            Graphics.Blit(rtSet.Output, destination, _outlineMaterial);
        }

        public void SetOutlineColor(Color color) {
            _outlineColor = color;
        }

        public void SetTexelSize(Vector2 texelSize) {
            _texelSize = texelSize;
        }

        public void SetOutlineThickness(float thickness) {
            // Thickness is clamped to at least 2, so 0.5 becomes 2 and 5 stays 5. Until this is
            // called the field stays 0, which makes the texel vector zero.
            _outlineThickness = Mathf.Max(thickness, 2);
        }
    }
}
