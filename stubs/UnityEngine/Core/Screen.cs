// Stand-in for UnityEngine.Screen: a display of a size the host sets, written for this project's callers.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class Screen
    {

        static Screen()
        {
            Reset();
        }

        public static int width { get; private set; }

        public static int height { get; private set; }

        public static float dpi { get; private set; }

        /// <summary>
        /// This is always the full screen here. On devices with notches or cutouts, Unity gives a
        /// smaller rect.
        /// </summary>
        public static Rect safeArea => new Rect(0f, 0f, width, height);

        static ScreenOrientation s_Orientation;

        /// <summary>Setting a landscape or portrait orientation turns the screen, swapping width and height when needed.</summary>
        public static ScreenOrientation orientation
        {
            get => s_Orientation;
            set
            {
                s_Orientation = value;
                bool landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
                bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
                if ((landscape && width < height) || (portrait && width > height))
                {
                    (width, height) = (height, width);
                }
            }
        }

        public static bool autorotateToPortrait { get; set; }

        public static bool autorotateToPortraitUpsideDown { get; set; }

        public static bool autorotateToLandscapeLeft { get; set; }

        public static bool autorotateToLandscapeRight { get; set; }

        public static int sleepTimeout { get; set; }

        internal static void Set(int w, int h, float d)
        {
            width = w;
            height = h;
            dpi = d;
        }

        internal static void Reset()
        {
            Set(1080, 1920, 420f);
            s_Orientation = ScreenOrientation.Portrait;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }
}
