/*
 * Singleton that estimates the physical screen diagonal in inches from the pixel size and DPI, and
 * treats devices of 6.9 inches or more as tablets.
 */
using UnityEngine.UI;
using UnityEngine;
using LEGO.Core.Localization;

namespace LEGO.CollectAndBuild
{
    public class DeviceTypeModifier : Singleton<DeviceTypeModifier>
    {
        public CanvasScaler canvasScaler;

        public void Awake()
        {
        }

        public float GetDeviceSize()
        {
            float widthInInch = Screen.width / Screen.dpi;
            float heightInInch = Screen.height / Screen.dpi;

            // Pythagoras on the inch sizes: a 1080x1920 screen at 440 dpi measures about 2.45 by
            // 4.36 inches, a diagonal near 5.0, so it is not a tablet.
            float sizeInInch = Mathf.Sqrt(Mathf.Pow(widthInInch, 2) + Mathf.Pow(heightInInch, 2));

            return sizeInInch;
        }
        
        public bool IsTablet()
        {
            return GetDeviceSize() >= 6.9f;
        }
    }
}
