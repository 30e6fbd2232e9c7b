/*
 * Lowers the render rate through OnDemandRendering while the screen is idle and raises it on
 * input. While enabled, each frame with mouse button 0 held or any touch sets the HIGH profile for
 * one second. A countdown on Time.deltaTime then forces LOW. Profiles map to renderFrameInterval:
 * HIGH renders every frame and MEDIUM every second frame. Other code reaches the component through
 * the static Instance, which the most recent Awake assigns.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace LEGO.CollectAndBuild
{
    public enum RenderingPerformance
    {
        LOW,
        MEDIUM,
        HIGH,
    }

    public class OptimizedRendering : MonoBehaviour
    {
        public static OptimizedRendering Instance;
        private bool _enabled;
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                // Any assignment, enabling or disabling, forces HIGH for one second. Once
                // disabled, Update stops counting down, so HIGH stays applied.
                ForcePerformanceProfile(RenderingPerformance.HIGH, DEFAULT_PROFILE_DURATION_SEC);
            }
        }
        public RenderingPerformance currentProfile = RenderingPerformance.HIGH;
        private float currentProfileDurationTimer;
        const float DEFAULT_PROFILE_DURATION_SEC = 1f;

        public void Awake()
        {
            Instance = this;
        }

        public void Update()
        {
            if (!_enabled)
                return;

            CheckTouchEvents();
            UpdateCurrentProfileTimer();
        }

        private void CheckTouchEvents()
        {
            if (Input.GetMouseButton(0) || Input.touchCount > 0)
            {
                SetPerformanceProfile(RenderingPerformance.HIGH, DEFAULT_PROFILE_DURATION_SEC); // 1 second of high performance
            }
        }

        private void UpdateCurrentProfileTimer()
        {
            if (currentProfileDurationTimer > 0)
            {
                currentProfileDurationTimer -= Time.deltaTime;
                if (currentProfileDurationTimer <= 0)
                {
                    ForcePerformanceProfile(RenderingPerformance.LOW, 0f); // After time has elapsed back to low performance
                }
            }
        }

        public void SetPerformanceProfile(RenderingPerformance profile, float durationSeconds=DEFAULT_PROFILE_DURATION_SEC)
        {
            if (!_enabled)
                return;

            // Enum order is LOW < MEDIUM < HIGH. A request wins if it is at least as high as the
            // current profile or lasts longer than the time left. For example, HIGH with 0.3 s
            // left accepts MEDIUM for 2 s but ignores MEDIUM for 0.2 s.
            if (profile >= currentProfile || durationSeconds > currentProfileDurationTimer)
            {
                ForcePerformanceProfile(profile, durationSeconds);
            }
        }

        private void ForcePerformanceProfile(RenderingPerformance profile, float durationSeconds)
        {
            currentProfile = profile;
            // A zero duration, as LOW uses, leaves the countdown idle until the next profile is
            // set.
            currentProfileDurationTimer = durationSeconds;
            ApplyProfile();
        }

        private void ApplyProfile()
        {
            switch (currentProfile)
            {
                case RenderingPerformance.LOW:
                    OnDemandRendering.renderFrameInterval = OnDemandRendering.effectiveRenderFrameRate;
                    break;
                case RenderingPerformance.MEDIUM:
                    OnDemandRendering.renderFrameInterval = 2;
                    break;
                case RenderingPerformance.HIGH:
                    OnDemandRendering.renderFrameInterval = 1;
                    break;
            }
        }
    }
}
