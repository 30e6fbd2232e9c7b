/*
 * Fits this RectTransform's anchors to the device safe area, so the panel covers only the screen
 * region the platform reports as usable. Refresh compares the current safe area and the
 * orientation-aware screen size with the values last applied, and calls ApplySafeArea only when
 * something differs. ApplySafeArea records those values and converts the pixel rectangle to 0–1
 * anchors. Refresh runs on Awake, on every enable and every frame.
 */
using System;
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class SafeArea : MonoBehaviour
    {
        RectTransform Panel;
        protected Rect LastSafeArea = new Rect(0f, 0f, 0f, 0f);

        protected float LastScreenWidth;
        protected float LastScreenHeight;

        /// <summary>
        /// Static, so all instances share it; each Refresh overwrites it with Screen.safeArea
        /// before comparing.
        /// </summary>
        static Rect currentSafeArea;
        protected virtual void Awake()
        {
            Panel = GetComponent<RectTransform>();
            Refresh();
        }

        void OnEnable()
        {
            // Resetting the remembered area makes the following Refresh reapply, even if nothing
            // changed while the component was disabled.
            LastSafeArea = new Rect(0f, 0f, 0f, 0f);
            Refresh();
        }

        void Update()
        {
            Refresh();
        }

        void Refresh()
        {
            currentSafeArea = Screen.safeArea;

            if (currentSafeArea != LastSafeArea ||
                ScreenWidth != LastScreenWidth ||
                ScreenHeight != LastScreenHeight)
            {

                ApplySafeArea(currentSafeArea);
            }
        }

        Rect GetSafeArea()
        {
            return Screen.safeArea;
        }

        protected virtual void ApplySafeArea(Rect r)
        {
            LastSafeArea = r;
            // Stored before the anchors are computed, so the next frame's Refresh finds no change.
            LastScreenWidth = ScreenWidth;
            LastScreenHeight = ScreenHeight;

            // Convert safe area rectangle from absolute pixels to normalised anchor coordinates
            Vector2 anchorMin = r.position;
            Vector2 anchorMax = r.position + r.size;
            // For example, a safe area at x 0, y 102, sized 1125 by 2202 on a 1125x2436 portrait
            // screen gives anchors (0, 0.042) to (1, 0.946).
            anchorMin.x /= ScreenWidth;
            anchorMin.y /= ScreenHeight;
            anchorMax.x /= ScreenWidth;
            anchorMax.y /= ScreenHeight;
            Panel.anchorMin = anchorMin;
            Panel.anchorMax = anchorMax;
        }

        /// <summary>
        /// Width follows Screen.orientation rather than the raw pixel order, so a 1080x1920 screen
        /// reports 1080 in the portrait orientations and 1920 in any other.
        /// </summary>
        int ScreenWidth
        {
            get
            {
                if (Screen.orientation == ScreenOrientation.Portrait ||
                    Screen.orientation == ScreenOrientation.PortraitUpsideDown)
                {
                    return Mathf.Min(Screen.width, Screen.height);
                }
                else
                {
                    return Mathf.Max(Screen.width, Screen.height);
                }
            }
        }

        /// <summary>
        /// The mirror of ScreenWidth: the longer side in the portrait orientations and the shorter
        /// side otherwise.
        /// </summary>
        int ScreenHeight
        {
            get
            {
                if (Screen.orientation == ScreenOrientation.Portrait ||
                    Screen.orientation == ScreenOrientation.PortraitUpsideDown)
                {
                    return Mathf.Max(Screen.width, Screen.height);
                }
                else
                {
                    return Mathf.Min(Screen.width, Screen.height);
                }
            }
        }
    }
}
