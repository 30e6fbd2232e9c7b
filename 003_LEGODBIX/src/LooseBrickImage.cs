/*
 * Shows one loose-brick thumbnail with its count label, sized in pixels by the caller, and
 * releases its render texture when destroyed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX
{
    public class LooseBrickImage : MonoBehaviour
    {
        [SerializeField] private RawImage brickImage;
        [SerializeField] private TextMeshProUGUI brickCountText;

        private void OnDestroy()
        {
            if (brickImage.texture != null)
            {
                (brickImage.texture as RenderTexture).Release();
            }
        }

        public void SetBrickImage(Texture texture, int count, int imageWidth, int imageHeight)
        {
            brickImage.texture = texture;
            // The count shows as e.g. "3x", but stays empty when IsFourPlusSku is true.
            brickCountText.text = DbixApplication.Instance.IsFourPlusSku() ? string.Empty : count.ToString() + "x";
            GetComponent<RectTransform>().sizeDelta = new Vector2(imageWidth, imageHeight);
        }
    }
}
