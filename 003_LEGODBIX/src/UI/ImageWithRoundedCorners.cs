/*
 * Rounds the corners of the graphic on this object with a shader-based material. In Start, if no
 * material is set yet, one is created from the rounded-corners shader and assigned to the graphic.
 * Refresh then writes the rect's width and height and a fixed corner radius into the shader. It
 * runs again whenever the RectTransform's size changes.
 */
using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class ImageWithRoundedCorners : ImageWithRoundedCornersBase
    {
        #region VARIABLES

        /// <summary>
        /// Fixed at 80 and not serialized, so every instance uses the same radius.
        /// </summary>
        private float _radius = 80;

        #endregion

        #region FUNCTIONS

        #region Unity Functions

        private void OnRectTransformDimensionsChange() => Refresh();

        private void Start()
        {
            // A material that was already assigned is not put on the graphic and not refreshed
            // here, so it is only updated once the dimensions change.
            if (material == null)
            {
                material = new Material(Shader.Find(Constants.SN_ROUNDED_CORNERS)) { name = "RoundedCornersMaterial" };

                Image targetImage = GetComponent<Image>();
                if (targetImage != null)
                {
                    targetImage.material = material;
                }

                RawImage targetRawImage = GetComponent<RawImage>();
                if (targetRawImage != null)
                {
                    targetRawImage.material = material;
                }

                // Image and RawImage both derive from MaskableGraphic, so this assigns the same
                // material again to whichever component was found above.
                MaskableGraphic targetMaskableImage = GetComponent<MaskableGraphic>();
                if (targetMaskableImage != null)
                {
                    targetMaskableImage.material = material;
                }

                Refresh();
            }
        }

        #endregion

        private void Refresh()
        {
            // The dimensions callback can fire before Start has created the material, so this
            // skips it.
            if (material == null)
            {
                return;
            }

            var rect = ((RectTransform)transform).rect;
            // A 300 by 200 rect sends (300, 200, 80, 0).
            material.SetVector(Constants.SHADER_ROUND_CORNERS_RADIUS, new Vector4(rect.width, rect.height, _radius, 0f));
        }

        #endregion FUNCTIONS
    }
}
