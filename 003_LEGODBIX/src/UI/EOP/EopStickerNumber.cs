/*
 * Sticker number label placed over a sticker brick in the EOP view. The factory sets its text,
 * frame size and Brick right after instantiation; EopUILayerManager later reads Brick to resize
 * the frame and calls SetScale during its scale animation.
 */
using TMPro;
using UnityEngine;

namespace LEGO.DBIX.UI.EOP
{
    public class EopStickerNumber : MonoBehaviour
    {
        [SerializeField]
        private GameObject numberBackground;

        [SerializeField]
        private GameObject peelCorner;

        [SerializeField]
        private Vector2 referenceResolution = new Vector2(2048, 1536);
        
        private RectTransform _frameTransform;
        private RectTransform _numberBackgroundTransform;
        private RectTransform _peelCornerTransform;

        /// <summary>
        /// Looks the component up on each read, so it also works on the uninstantiated prefab, as
        /// the factory uses it.
        /// </summary>
        public RectTransform NumberBackgroundTransform
        {
            get { return numberBackground.GetComponent<RectTransform>(); }
        }
        
        public EopBrickGroup Brick { get; set; }

        private void Start()
        {
            referenceResolution = new Vector2(Screen.width, Screen.height);
            _frameTransform = GetComponent<RectTransform>();
            _peelCornerTransform = peelCorner.GetComponent<RectTransform>();
            _peelCornerTransform.sizeDelta *= Screen.height / referenceResolution.y;
            _numberBackgroundTransform = numberBackground.GetComponent<RectTransform>();
            _numberBackgroundTransform.sizeDelta *= Screen.height / referenceResolution.y;
        }

        public void SetStickerNumber(string stickerNumber)
        {
            GetComponentInChildren<TextMeshProUGUI>().text = stickerNumber;
        }
        
        public void SetStickerFrameSize(Vector2 size)
        {
            // The factory calls this right after Instantiate, before Start has run, so the cached
            // transform may still be null.
            if (_frameTransform == null)
            {
                _frameTransform = GetComponent<RectTransform>();
            }
            
            _frameTransform.sizeDelta = size;
        }

        public void SetScale(Vector3 scale)
        {
            // Same lazy lookup as above; only the background and the peel corner take the scale,
            // while the frame keeps the size set separately.
            if (_numberBackgroundTransform == null || _peelCornerTransform == null)
            {
                _numberBackgroundTransform = numberBackground.GetComponent<RectTransform>();
                _peelCornerTransform = peelCorner.GetComponent<RectTransform>();
            }

            _numberBackgroundTransform.localScale = scale;
            _peelCornerTransform.localScale = scale;
        }
    }
}
