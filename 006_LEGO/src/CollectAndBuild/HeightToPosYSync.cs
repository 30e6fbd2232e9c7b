/*
 * Each frame, sets this RectTransform's height to its own anchored y position, so raising it by 50
 * units also makes it 50 units taller.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class HeightToPosYSync : MonoBehaviour
    {
        private RectTransform rectTransform;

        private void Awake()
        {
            var rt = GetComponent<RectTransform>();
            rectTransform = rt;
        }

        private void Update()
        {
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rectTransform.anchoredPosition.y);
        }
    }
}
