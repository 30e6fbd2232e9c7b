using UnityEngine;

namespace LEGO.ModelSDK
{
    /// <summary>
    /// Light simple variant that draws opaque, transparent, selection and onboarding layers over a
    /// solid-color or image background.
    /// </summary>
    public class RenderingInstructionOpaqueLiteSEList : RenderingInstructionOpaqueLiteS, IRenderingInstructionOpaqueLiteEList
    {
        protected override int GetCullingMask() {
            return (1 << (int)RenderingManager.OPAQUE_LAYER | //Opaque view
                                            1 << (int)RenderingManager.OPAQUE_SELECTION_LAYER | //Opaque Selection  view
                                            1 << (int)RenderingManager.ONBOARDING_LAYER | //onboarding 3D
                                            1 << (int)RenderingManager.ONBOARDING_UI_LAYER | //onboarding 3D
                                            1 << (int)RenderingManager.TRANSPARENT_LAYER | //Transparent view
                                            1 << (int)RenderingManager.TRANSPARENT_SELECTION_LAYER); //Transparent Selection view
                                                                                                     // UI is rendered by the 2D canvas
        }

        protected override CameraClearFlags GetClearFlags() {
            return CameraClearFlags.SolidColor;
        }
    }
}
