using UnityEngine;

namespace LEGO.ModelSDK
{
    /// <summary>
    /// Light variant for the opaque, selection and onboarding layers; the solid-color clear enables
    /// the background image or overlay color.
    /// </summary>
    public class RenderingInstructionOpaqueLiteDPEList : RenderingInstructionOpaqueLiteDP, IRenderingInstructionOpaqueLiteEList
    {
        protected override int GetCullingMask() {
            return (1 << (int)RenderingManager.OPAQUE_LAYER | //Opaque view
                                            1 << (int)RenderingManager.OPAQUE_SELECTION_LAYER | //Opaque Selection  view
                                            1 << (int)RenderingManager.ONBOARDING_LAYER); //onboarding 3D
            // UI is rendered by the 2D canvas
        }

        protected override CameraClearFlags GetClearFlags() {
            return CameraClearFlags.SolidColor;
        }
    }
}
