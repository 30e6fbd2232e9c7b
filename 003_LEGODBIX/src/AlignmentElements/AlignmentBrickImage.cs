/*
 * Stores the rect and brick size passed to Setup, shows the sprite, and resizes the object's own
 * RectTransform from its current width.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.AlignmentElements
{
    public class AlignmentBrickImage : MonoBehaviour
    {
        [SerializeField]
        private GameObject brickContainer;
        
        [SerializeField]
        private Image brickImage;

        public Image Image => brickImage;
        
        public Rect ImageInfo { get; private set; }
        
        public float LegoSize { get; private set; }
        
        public void Setup(Sprite texture, Rect imageInfo, float orthographicMultiplier, float legoSize)
        {
            ImageInfo = imageInfo;
            float aspectRatio = LEGO.Base.DeviceUtils.GetAspectRatio();
            RectTransform rectTransform = GetComponent<RectTransform>();
            Rect rect = rectTransform.rect;

            LegoSize = legoSize;
            
            brickImage.sprite = texture;
            // Width 400, ratio 2 and multiplier 1.5 give 600 by 300; the width comes from the
            // current rect, so each Setup call scales again.
            rectTransform.sizeDelta = new Vector2(rect.width, rect.width / aspectRatio) * orthographicMultiplier;
        }
    }
}
