/*
 * Sizes this UI element to a fixed physical size in inches, using the screen's DPI.
 */
namespace LEGO.DBIX.UI {
    using LEGO.ModelSDK;
    using UnityEngine;

    public class PhysicalSizeRect : MonoBehaviour {
        private Vector2 physicalSizeInch = new Vector2(0.393f, 0.393f);

        private void Start() {
            var rectTransform = GetComponent<RectTransform>();
            if (rectTransform != null) {
                // Dividing by lossyScale cancels parent scaling, so the on-screen size stays
                // fixed.
                rectTransform.sizeDelta = physicalSizeInch * Utils.GetScreenDpi() / transform.lossyScale;
            }
        }
    }
}
