using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.UI;

public class ShadowButton : MonoBehaviour
{
    public Text text;
    private float[] _frameTimes;
    private int _frameCounter;
    private readonly int _maxFrames = 64;

    /// <summary>
    /// Averages up to the last 64 frame times. 64 frames of 0.02 s give 50 FPS.
    /// </summary>
    private float GetFPS()
    {
        int count = Mathf.Min(_frameCounter, _maxFrames);
        float time = 0;

        for (int i = 0; i < count; ++i)
        {
            time += _frameTimes[i];
        }
        
        return count / time;
    }

    void Start()
    {
        _frameCounter = 0;
        _frameTimes = new float[_maxFrames];
    }

    void Update()
    {
        _frameTimes[(_frameCounter++) % _maxFrames] = Time.deltaTime;
        // Keeps one decimal: 59.94 FPS becomes 599 and prints "59.9".
        int fpsFixed = Mathf.RoundToInt(GetFPS() * 10);
        
        text.text = $"FPS: {fpsFixed / 10}.{fpsFixed % 10}\nDirty: {RenderingManager.GetShadowFrameCounter()}";
    }

    public void OnTap()
    {
        RenderingManager.ToggleShadows();
        RenderingManager.SetShadowDirty(false);
        // Restarts the average so it covers only frames after the toggle.
        _frameCounter = 0;
    }
}
