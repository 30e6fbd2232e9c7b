// Stand-in for TouchKit's gesture recognizers (TKAbstractGestureRecognizer and the TK*Recognizer classes).
using System;
using UnityEngine;

public abstract class TKAbstractGestureRecognizer
{
    /// <summary>Where a gesture must start for this recognizer to take it; null for the whole screen.</summary>
    public TKRect? boundaryFrame;

    internal Vector2 location;

    /// <summary>Where the touches are (their middle, for several).</summary>
    public Vector2 touchLocation()
    {
        return location;
    }

    internal bool Covers(Vector2 point)
    {
        return !boundaryFrame.HasValue || boundaryFrame.Value.Contains(point);
    }
}

/// <summary>Fingers moving together: recognized once they have gone the minimum distance, then on every move.</summary>
public class TKPanRecognizer : TKAbstractGestureRecognizer
{
    public Vector2 deltaTranslation;
    public int minimumNumberOfTouches = 1;
    public int maximumNumberOfTouches = 2;
    public event Action<TKPanRecognizer> gestureRecognizedEvent;
    public event Action<TKPanRecognizer> gestureCompleteEvent;

    private readonly float _minimumDistance;

    public TKPanRecognizer(float minPanDistanceCm = 0.5f)
    {
        _minimumDistance = minPanDistanceCm * TouchKit.PixelsPerCentimetre;
    }

    internal void Feed(Vector2 start, Vector2 delta, int touches, int steps)
    {
        if (touches < minimumNumberOfTouches || touches > maximumNumberOfTouches)
        {
            return;
        }

        bool recognized = false;
        Vector2 reported = start;
        for (int i = 1; i <= steps; i++)
        {
            location = start + delta * ((float)i / steps);
            if (!recognized && (location - start).magnitude < _minimumDistance)
            {
                continue;
            }
            recognized = true;
            deltaTranslation = location - reported;
            reported = location;
            gestureRecognizedEvent?.Invoke(this);
        }

        if (recognized)
        {
            gestureCompleteEvent?.Invoke(this);
        }
    }
}

/// <summary>
/// Two fingers spreading or closing: recognized once their distance changed by the minimum, then on every move with
/// deltaScale the change since the last move over the starting distance.
/// </summary>
public class TKPinchRecognizer : TKAbstractGestureRecognizer
{
    private const float StartSpanCm = 2f;

    public float deltaScale;
    public float minimumScaleDistanceToRecognize = 0f;
    public event Action<TKPinchRecognizer> gestureRecognizedEvent;
    public event Action<TKPinchRecognizer> gestureCompleteEvent;

    internal void Feed(Vector2 center, float scaleChange, int steps)
    {
        location = center;
        bool recognized = false;
        float reported = 0f;
        for (int i = 1; i <= steps; i++)
        {
            float change = scaleChange * i / steps;
            if (!recognized && Mathf.Abs(change) * StartSpanCm < minimumScaleDistanceToRecognize)
            {
                continue;
            }
            recognized = true;
            deltaScale = change - reported;
            reported = change;
            gestureRecognizedEvent?.Invoke(this);
        }

        if (recognized)
        {
            gestureCompleteEvent?.Invoke(this);
        }
    }
}

/// <summary>Quick taps in one place; recognized each time the required number of taps is reached.</summary>
public class TKTapRecognizer : TKAbstractGestureRecognizer
{
    public int numberOfTapsRequired = 1;
    public int numberOfTouchesRequired = 1;
    public event Action<TKTapRecognizer> gestureRecognizedEvent;

    /// <summary>The simulated taps take no time and do not move, so they are within any limits given here.</summary>
    public TKTapRecognizer(float maxDurationForTapConsideration = 0.5f, float maxDeltaMovementForTapConsiderationCm = 1f)
    {
    }

    internal void Feed(Vector2 position, int taps)
    {
        if (numberOfTouchesRequired != 1)
        {
            return;
        }

        location = position;
        int counted = 0;
        for (int i = 0; i < taps; i++)
        {
            counted++;
            if (counted == numberOfTapsRequired)
            {
                counted = 0;
                gestureRecognizedEvent?.Invoke(this);
            }
        }
    }
}

/// <summary>One finger held still for the minimum duration; no simulated gesture plays one.</summary>
public class TKLongPressRecognizer : TKAbstractGestureRecognizer
{
    public float minimumPressDuration = 0.5f;
    public int requiredTouchesCount = 1;
    public event Action<TKLongPressRecognizer> gestureRecognizedEvent;
}

/// <summary>Reports a touch coming down in its frame and the touch leaving, with the point where it left.</summary>
public class TKAnyTouchRecognizer : TKAbstractGestureRecognizer
{
    public event Action<TKAnyTouchRecognizer> onEnteredEvent;
    public event Action<TKAnyTouchRecognizer> onExitedEvent;

    public TKAnyTouchRecognizer(TKRect frame)
    {
        boundaryFrame = frame;
    }

    public Vector2 EndPoint { get; private set; }

    internal void Enter(Vector2 point)
    {
        location = point;
        onEnteredEvent?.Invoke(this);
    }

    internal void Exit(Vector2 point)
    {
        location = point;
        EndPoint = point;
        onExitedEvent?.Invoke(this);
    }
}
