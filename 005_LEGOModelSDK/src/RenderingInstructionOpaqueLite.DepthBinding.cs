using UnityEngine;

namespace LEGO.ModelSDK
{
    /// <summary>
    /// Generic light variant that copies the camera's own clear flags and background color.
    /// </summary>
    public class RenderingInstructionOpaqueLiteDPGen : RenderingInstructionOpaqueLiteDP, IRenderingInstructionOpaqueLiteGen
    {
        //This is used by all paths that do not use any other opaque instruction (generic 3d content)

        protected override int GetCullingMask() {
            return (1 << (int)RenderingManager.OPAQUE_LAYER | //Opaque view
                                            1 << (int)RenderingManager.DEFAULT_LAYER | //default layer (non generic instructions / preview)
                                            1 << (int)RenderingManager.DEFAULT_TRANSPARENT_LAYER); //default trasparent layer
        // UI is rendered by the 2D canvas
        }

        protected override CameraClearFlags GetClearFlags() {

            // This reads the currentCamera member, not a parameter, so it relies on the base class
            // having stored the camera before Render calls it.
            return currentCamera.clearFlags;
        }


        protected override Color GetBackgroundColor() {

            return currentCamera.backgroundColor;
        }
    }

}
