/*
 * Configures the lightweight depth-peeling pass to draw the EOP opaque, EOP and EOP UI layers
 * while clearing only depth. Because the clear is depth-only, the background-texture branch in the
 * base Render never runs.
 */
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingInstructionOpaqueLiteDPEop : RenderingInstructionOpaqueLiteDP, IRenderingInstructionOpaqueLiteEop
    {
        protected override int GetCullingMask() {
            return (1 << (int)RenderingManager.EOP_OPAQUE_LAYER | //EOP opaque layer
                                            1 << (int)RenderingManager.EOP_LAYER | //EOP Selection layer
                                            1 << (int)RenderingManager.EOP_UI_LAYER); //UI over the 3D
        }

        protected override CameraClearFlags GetClearFlags() {
            return CameraClearFlags.Depth;
        }
    }
}
