/*
 * Asset holding one CanvasGroup reference, so scene objects can share it through the asset.
 */
using LEGO.DBIX.UI;
using UnityEngine;

namespace LEGO.DBIX.UI
{
    [CreateAssetMenu(menuName = "Dependency Links/Canvas Group Link")]
    public class CanvasGroupSO : ScriptableObject
    {
        public CanvasGroup canvasGroup;
    }
}
