/*
 * Holds global switches in static properties, all false by default. Any code can set or read them,
 * and they keep their values only while the app runs, since nothing here stores them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using LEGO.ModelSDK;

public static class DebugConfiguration
{
    public static bool ArrowMode { get; set; }
    public static bool ArrowAnimations { get; set; }
    public static bool SkipConfetti { get; set; }
    public static bool SkipTransitions { get; set; }
    public static bool DisableVibrator { get; set; }
    public static bool SkipMultibuildTransitions { get; set; }
    public static bool SkipShowShadows { get; set; }
    public static bool DisableStickerAnimation { get; set; }
    public static bool AlwaysOptionalAutoEop { get; set; }
}
