/*
 * Base for components that react to the device safe area. Refresh runs on Awake and every frame,
 * and calls the subclass's ApplySafeArea whenever Screen.safeArea differs from the last value
 * seen.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public abstract class SafeAreaAdjuster : MonoBehaviour
    {
        protected Rect LastSafeArea = new Rect(0f, 0f, 0f, 0f);

        protected abstract void ApplySafeArea(Rect r);

        protected virtual void Awake()
        {
            Refresh();
        }

        void Update()
        {
            Refresh();
        }

        void Refresh()
        {
            Rect safeArea = GetSafeArea();

            if (safeArea != LastSafeArea)
            {
                // Updated before ApplySafeArea runs, so a subclass reading LastSafeArea sees the
                // new rectangle.
                LastSafeArea = safeArea;
                ApplySafeArea(safeArea);
            }
        }

        protected Rect GetSafeArea()
        {
            return Screen.safeArea;
        }
    }
}
