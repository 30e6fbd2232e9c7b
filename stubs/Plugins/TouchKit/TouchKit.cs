// Stand-in for TouchKit (global namespace): the registry of gesture recognizers, fed with simulated gestures.
//
// The start and the tests stand for the user's fingers through these calls; each plays a whole gesture at once:
//   TouchKit.SimulateTap(Vector2 position, int taps = 1)          one finger tapping taps times in quick succession
//   TouchKit.SimulatePan(Vector2 start, Vector2 delta, int touches = 1, int steps = 5)
//                                                                 touches fingers moving together by delta, in steps
//   TouchKit.SimulatePinch(Vector2 center, float scaleChange, int steps = 5)
//                                                                 two fingers 2 cm apart spreading by scaleChange
//                                                                 (0.5 = half as far apart again, -0.5 = half as far)
// Positions are screen pixels. A recognizer takes part when its boundary frame (none: the whole screen) holds the
// point where the gesture starts. Any-touch recognizers report the touch entering first and leaving last, the
// others fire in the order they were added. Distances given to recognizers in centimetres are taken at 160 dpi.
// The recognizers expose no state: TKGestureRecognizerState and TKSwipeDirection are declared by the app itself.
using System.Collections.Generic;
using UnityEngine;

public class TouchKit : MonoBehaviour
{
    internal const float PixelsPerCentimetre = 160f / 2.54f;

    private static TouchKit _instance;
    private readonly List<TKAbstractGestureRecognizer> _recognizers = new List<TKAbstractGestureRecognizer>();

    public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer)
    {
        if (_instance == null)
        {
            var owner = new GameObject("TouchKit");
            DontDestroyOnLoad(owner);
            _instance = owner.AddComponent<TouchKit>();
        }
        _instance._recognizers.Add(recognizer);
    }

    public static void removeAllGestureRecognizers()
    {
        if (_instance != null)
        {
            _instance._recognizers.Clear();
        }
    }

    public static void SimulateTap(Vector2 position, int taps = 1)
    {
        Play(position, position, recognizer => (recognizer as TKTapRecognizer)?.Feed(position, taps));
    }

    public static void SimulatePan(Vector2 start, Vector2 delta, int touches = 1, int steps = 5)
    {
        Play(start, start + delta, recognizer => (recognizer as TKPanRecognizer)?.Feed(start, delta, touches, Mathf.Max(steps, 1)));
    }

    public static void SimulatePinch(Vector2 center, float scaleChange, int steps = 5)
    {
        Play(center, center, recognizer => (recognizer as TKPinchRecognizer)?.Feed(center, scaleChange, Mathf.Max(steps, 1)));
    }

    private static void Play(Vector2 start, Vector2 end, System.Action<TKAbstractGestureRecognizer> feed)
    {
        if (_instance == null)
        {
            return;
        }

        var taking = _instance._recognizers.FindAll(recognizer => recognizer.Covers(start));
        foreach (var recognizer in taking)
        {
            (recognizer as TKAnyTouchRecognizer)?.Enter(start);
        }
        foreach (var recognizer in taking)
        {
            feed(recognizer);
        }
        foreach (var recognizer in taking)
        {
            (recognizer as TKAnyTouchRecognizer)?.Exit(end);
        }
    }
}
