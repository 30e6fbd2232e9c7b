/*
 * Implements the outline and ghost setter interface on the simple pipeline. It stores the ghost
 * flag, color, texel size and thickness, while Render performs only the base pass.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingInstructionODRS : RenderingInstructionSimple, IRenderingInstructionODR
    {
        bool _ghosts;
        Color _outlineColor;
        Vector2 _texelSize;
        float _outlineThickness;

        public override void Render(RenderTexture source, RenderTexture destination, Camera currentCamera) {
            base.Render(source, destination, currentCamera);
        }

        public void EnableGhosts(bool on) {
            _ghosts = on;
        }

        public void SetOutlineColor(Color color) {
            _outlineColor = color;
        }

        public void SetTexelSize(Vector2 texelSize) {
            _texelSize = texelSize;
        }

        public void SetOutlineThickness(float thickness) {
            // Uses the same clamp as the depth-peeling variant: any thickness below 2 becomes 2.
            _outlineThickness = Mathf.Max(thickness, 2);
        }
    }
}
