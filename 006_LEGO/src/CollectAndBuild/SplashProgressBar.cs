/*
 * Shows loading progress on a splash screen by stretching a bar to the completed share of a
 * full-length reference bar and writing a localized loading label followed by the count. It
 * activates its own object if it is inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using LEGO.Core.Localization;
using TMPro;

namespace LEGO.CollectAndBuild
{
    public class SplashProgressBar : MonoBehaviour
    {
        public RectTransform fullBar;
        public RectTransform progressBar;
        public TextMeshProUGUI loadingText;

        public void SetProgress(int currVal, int fullVal)
        {
            if (!gameObject.active)
            {
                gameObject.SetActive(true);
            }

            // A total of zero skips the bar and the count, avoiding a division by zero, and shows
            // only the label.
            if (fullVal != 0)
            {
                float fullbar_x = fullBar.sizeDelta.x;
                float fullbar_y = fullBar.sizeDelta.y;

                // For example, 3 of 12 on a full bar 600 wide gives a bar 150 wide at the full
                // bar's height.
                progressBar.sizeDelta = new Vector2(currVal * fullbar_x / fullVal, fullbar_y);
                string loadingmessage = LocalizationManager.Instance.GetText("Generic/Loading") + currVal.ToString() + "/" + fullVal.ToString();
                TMProUtils._SetTextWithStyle(loadingText, loadingmessage, LocalizeAndStyle.TMProStyle.H1);
            }
            else
            {
                string loadingmessage = LocalizationManager.Instance.GetText("Generic/Loading");
                TMProUtils._SetTextWithStyle(loadingText, loadingmessage, LocalizeAndStyle.TMProStyle.H1);
            }
        }
    }
}
