/*
 * Shifts a target's anchored y down by the safe area's bottom inset, starting from the position
 * the target had at Awake.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class SafeAreaVerticalPositionModifier : SafeAreaAdjuster
    {
        public RectTransform target;

        protected Vector2 offset;

        protected override void Awake()
        {
            // This must come before base.Awake, which applies the offset at once.
            offset = target.anchoredPosition;
            base.Awake();
        }
        protected override void ApplySafeArea(Rect r)
        {
            target.anchoredPosition = offset - new Vector2(0, r.y);
        }
    }
}
