/*
 * Extension method that sets a TextMeshPro label's text, wrapped in the style tag named by a
 * LocalizeAndStyle style.
 */
using UnityEngine;
using TMPro;

namespace LEGO.CollectAndBuild
{
    public static class TMProUtils
    {
        public static void _SetTextWithStyle(this TextMeshProUGUI ugui, string text, LocalizeAndStyle.TMProStyle style)
        {
            ugui.text = "<style=\"" + style.ToString() + "\">" + text + "</style>";
        }
    }
}
