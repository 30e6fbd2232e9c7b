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
            // Adds the top inset of the safe area (screen height minus its bottom-origin yMax) to the minimum top padding.
            vlg.padding.top = minTopPadding + (int)(Screen.height - LastSafeArea.yMax);
        }
    }
}
