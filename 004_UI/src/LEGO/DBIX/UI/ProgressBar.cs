/*
 * Draws a stepped progress bar. SetProgress hides the fill, its background and the highlight when
 * progress is zero or below, and otherwise sizes a mask to the last stump position the progress
 * has reached, so the fill grows in fixed steps.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class ProgressBar : MonoBehaviour
    {
        [SerializeField] RectTransform maskRectTransform;
        [SerializeField] Image progressImage;
        [SerializeField] Image progressImageBackground;
        [SerializeField] Image highlight;
        /// <summary>
        /// Mask widths read in order; the loop stops at the first one beyond the progress, and the
        /// first entry is required and serves as the minimum width.
        /// </summary>
        [SerializeField] float[] stumpsPositions;

        private float _width;

        public void SetProgress(float progress)
        {
            progressImageBackground.enabled = progress > Mathf.Epsilon;
            progressImage.enabled = progress > Mathf.Epsilon;
            highlight.enabled = progress > Mathf.Epsilon;

            _width = progressImage.GetComponent<RectTransform>().rect.width;
            
            progress = Mathf.Clamp01(progress);
            float maskWidth = stumpsPositions[0];

            for (int i = 0; i < stumpsPositions.Length; i++)
            {
                // With width 200, stumps 10, 60, 120, 200 and progress 0.5, the value 100 passes
                // 10 and 60 and stops at 120, so the mask is 60 wide.
                if (progress * _width >= stumpsPositions[i] - Mathf.Epsilon)
                {
                    maskWidth = stumpsPositions[i];
                }
                else
                {
                    break;
                }
            }

            maskRectTransform.sizeDelta = new Vector2(maskWidth, maskRectTransform.sizeDelta.y);
        }
    }
}
