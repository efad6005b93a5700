// Stand-in for the engine's Screen: a 1280x720 desktop window.
namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        const int DefaultWidth = 1280, DefaultHeight = 720;
        static int s_Width = DefaultWidth, s_Height = DefaultHeight;

        public static int width => s_Width;
        public static int height => s_Height;
        public static float dpi => 96f;
        public static bool fullScreen { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        /// <summary>
        /// The window size at a fixed 60 Hz here, while Unity reports the monitor's own mode in
        /// windowed play, and the preferred refresh rate passed to SetResolution is ignored.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = s_Width, height = s_Height, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { currentResolution };
        public static Rect safeArea => new Rect(0f, 0f, s_Width, s_Height);

        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen, 0);
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            if (width <= 0 || height <= 0) return;
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
        }

        internal static void Reset()
        {
            s_Width = DefaultWidth;
            s_Height = DefaultHeight;
            fullScreen = false;
            sleepTimeout = SleepTimeout.SystemSetting;
            orientation = ScreenOrientation.LandscapeLeft;
        }
    }
}
