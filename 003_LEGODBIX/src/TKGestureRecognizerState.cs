/// <summary>
/// States a gesture recognizer passes through, from Possible and Began to ending or recognition.
/// </summary>
public enum TKGestureRecognizerState
{
    Possible,
    Began,
    FailedOrEnded,
    RecognizedAndStillRecognizing,
    Recognized
}
