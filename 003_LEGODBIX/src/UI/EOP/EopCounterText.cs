/*
 * Sets the text's font size once in Awake by remapping the screen height from the vertical
 * resolution range onto the text size range. With the defaults a height of 640 gives size 30 and
 * 2160 gives 90, and on a tablet the 0.7 multiplier turns 90 into 63.
 */
using TMPro;
using UnityEngine;
using LEGO.ModelSDK;

namespace LEGO.DBIX.UI.EOP {
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class EopCounterText : MonoBehaviour {
        [SerializeField]
        private float minTextSize = 30;

        [SerializeField]
        private float maxTextSize = 90;

        [SerializeField]
        private float minVerticalResolution = 640;

        [SerializeField]
        private float maxVerticalResolution = 2160;

        [SerializeField]
        private float fontSizeMultiplierTablet = 0.7f;

        private void Awake() {
            float tabletSizeMultiplier = Utils.IsTablet() ? fontSizeMultiplierTablet : 1;
            GetComponent<TextMeshProUGUI>().fontSize = Utils.Remap(Screen.height, minVerticalResolution, maxVerticalResolution, minTextSize, maxTextSize) * tabletSizeMultiplier;
        }
    }
}
