using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
    public class SafeAreaTopPadder : SafeAreaAdjuster
    {
        public int minTopPadding = 0;
        public VerticalLayoutGroup vlg;

        protected override void ApplySafeArea(Rect r)
        {
            // Adds the bottom-origin y inset of the safe area to the minimum top padding.
            vlg.padding.top = minTopPadding + (int)LastSafeArea.y;
        }
    }
}
