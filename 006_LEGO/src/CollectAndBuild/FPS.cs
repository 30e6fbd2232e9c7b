/*
 * Measures two frame rates over windows of measurePeriod real-time seconds. Every Update counts as
 * a processed frame, and only frames that OnDemandRendering reports as going to render count as
 * rendered. At the end of each window the counts are divided by the elapsed time, stored in
 * processedFPS and renderedFPS, and reset. Awake hides both text labels, and nothing here writes
 * to them.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Rendering;

namespace LEGO.CollectAndBuild
{
    public class FPS : MonoBehaviour
    {
        public float measurePeriod = 0.5f;
        
        public TextMeshProUGUI processedFpsText;
        public TextMeshProUGUI renderedFpsText;

        public int processedFPS;
        public int renderedFPS;

        private int processedFpsAccumulator;
        private int renderedFpsAccumulator;

        private float previousMeasureTime;
        private float nextMeasureTime;

        void Awake()
        {
            previousMeasureTime = Time.realtimeSinceStartup;
            nextMeasureTime = previousMeasureTime + measurePeriod;
            processedFpsText.gameObject.SetActive(false);
            renderedFpsText.gameObject.SetActive(false);
        }

        void Update()
        {
            processedFpsAccumulator++;

            if (OnDemandRendering.willCurrentFrameRender)
            {
                renderedFpsAccumulator++;
            }

            if (Time.realtimeSinceStartup >= nextMeasureTime)
            {
                // Divides by the measured elapsed time rather than measurePeriod, because the
                // check can trip after the window ends. For example, 30 updates in 0.52 s gives 57
                // after int truncation.
                processedFPS = (int)(processedFpsAccumulator / (Time.realtimeSinceStartup - previousMeasureTime));
                renderedFPS = (int)(renderedFpsAccumulator / (Time.realtimeSinceStartup - previousMeasureTime));

                processedFpsAccumulator = 0;
                renderedFpsAccumulator = 0;
                previousMeasureTime = Time.realtimeSinceStartup;
                nextMeasureTime = previousMeasureTime + measurePeriod;
            }
        }
    }
}
