/*
 * Static helpers that read device data through Unity's SystemInfo and Screen, convert between
 * pixels, inches and centimetres for a given dpi, and classify a device as low tier. The
 * conversions share INCH_TO_CM and GetAspectRatio, and on Android GetDpi can supply their dpi.
 */
using UnityEngine;

namespace LEGO.Base
{
    public static class DeviceUtils
    {
        public static int MemorySize
        {
            // Reported memory in megabytes, clamped to 512..2048 and rounded to the nearest power
            // of two: 3000 gives 2048, 1500 gives 1024, 700 gives 512.
            get { return Mathf.ClosestPowerOfTwo(Mathf.Clamp(SystemInfo.systemMemorySize, 512, 2048)); }
        }

        private static readonly string Iphone12MiniString = "iPhone13,1";
        private static readonly string Iphone12String = "iPhone13,2";
        private static readonly string Iphone12ProString = "iPhone13,3";
        private static readonly string Iphone12ProMaxString = "iPhone13,4";
        
        private static readonly string IphoneSE2ndGen = "iPhone12,8";
        
        private static readonly string Iphone11 = "iPhone12,1";
        private static readonly string Iphone11Pro = "iPhone12,2";
        private static readonly string Iphone11ProMax = "iPhone12,3";

        public static string DeviceModel
        {
            get { return SystemInfo.deviceModel; }
        }
        
        public static string DeviceName
        {
            get { return SystemInfo.deviceName; }
        }
        
        public static float GetEditorDpi(float screenWidthInCm, float resolutionWidth = 1920)
        {
            // Pixels per centimetre times 2.54 gives pixels per inch: 1920 px across 50 cm is 38.4
            // px/cm, about 97.5 dpi.
            return resolutionWidth / screenWidthInCm * (INCH_TO_CM);
        }

        public static float GetEditorDpi(float screenDiagonalInInches, Vector2 screenResolution)
        {
            // Diagonal length in pixels over the diagonal in inches: 1920x1080 has a diagonal of
            // about 2203 px, so a 24 inch screen gives about 91.8 dpi.
            return Mathf.Sqrt(Mathf.Pow(screenResolution.x, 2) + Mathf.Pow(screenResolution.y, 2)) /
                   screenDiagonalInInches;
        }

        public static Vector2 GetScreenSizeInCm(float dpi)
        {
            // Pixels over dpi gives inches, and times 2.54 gives centimetres; the width is the
            // height times the aspect ratio.
            float height = Screen.height / dpi * INCH_TO_CM;
            return new Vector2(height * GetAspectRatio(), height);
        }

        public static float GetPixelsPerMillimeters(float dpi)
        {
            // An inch has 25.4 mm, so 254 dpi gives 10 pixels per millimetre.
            return dpi / (INCH_TO_CM * 10f);
        }

        public static Vector2 GetScreenSizeInInches(float dpi)
        {
            float height = Screen.height / dpi;
            return new Vector2(height * GetAspectRatio(), height);
        }

        public static float GetAspectRatio()
        {
            // The cast comes first so the division is not integer: 1920x1080 gives about 1.78
            // rather than 1.
            return (float)Screen.width / Screen.height;
        }

        /// <summary>
        /// Gets a best effort to estimate the dots-per-inch in the device.
        /// </summary>
        /// <returns>The dpi as a floating point number.</returns>
        public static float GetDpi()
        {
            // Uses Android Java interop to ask the current activity's default display for its
            // metrics, so it only works in an Android player.
            AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity =
                activityClass.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject metrics =
                new AndroidJavaObject("android.util.DisplayMetrics");
            AndroidJavaObject windowManager = 
                activity.Call<AndroidJavaObject>("getWindowManager");

            AndroidJavaObject display = 
                windowManager.Call<AndroidJavaObject>("getDefaultDisplay");

            display.Call("getMetrics", metrics);

            float xdpi = metrics.Get<float>("xdpi");
            float ydpi = metrics.Get<float>("ydpi");

            // Horizontal and vertical densities can differ, so their mean is returned.
            return (xdpi + ydpi) * 0.5f;
        }

        public static bool ForceLowTier { get; set; } = false;
        
        public static bool IsLowTierDevice()
        {
            // ForceLowTier wins outright; after that, the first check that fails marks the device
            // low tier.
            if (ForceLowTier) return true;

            if (!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RFloat))
                return true;

            bool shaderSupport = SystemInfo.graphicsShaderLevel >= 30;
            string gpuName = SystemInfo.graphicsDeviceName;

            // A device counts as capable only when MemorySize rounds to 2048, the shader level is
            // at least 30 and the GPU name lacks the listed Adreno model.
            if (MemorySize > 1024 && shaderSupport && !gpuName.Contains("Adreno (TM) 506"))
                return false;

            return true;
        }

        /// <summary>
        /// Static initializers run before any method of the class, so the conversions can rely on
        /// this value despite its position.
        /// </summary>
        private static readonly float INCH_TO_CM = 2.54f;
    }
}
