using UnityEngine;

namespace LEGO.ModelSDK
{
    /// <summary>
    /// Light simple variant for the EOP layers including transparent and UI, clearing only depth.
    /// </summary>
    public class RenderingInstructionOpaqueLiteSEop : RenderingInstructionOpaqueLiteS, IRenderingInstructionOpaqueLiteEop
    {
        protected override int GetCullingMask() {
            return (1 << (int)RenderingManager.EOP_OPAQUE_LAYER | //EOP opaque layer
                                            1 << (int)RenderingManager.EOP_LAYER | //EOP normal  and transparent layer
                                            1 << (int)RenderingManager.EOP_TRANSPARENT_LAYER | //EOP normal  and transparent layer
                                            1 << (int)RenderingManager.EOP_UI_LAYER); //UI over the 3D
        }

        protected override CameraClearFlags GetClearFlags() {
            return CameraClearFlags.Depth;
        }
    }
}
