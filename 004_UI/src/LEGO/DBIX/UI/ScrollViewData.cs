/*
 * Serializable tuning values for a scroll view's slide-in: a curve, a start offset and several
 * delays and durations, created as an asset from the editor's Create menu.
 */
using System;
using UnityEngine;

namespace LEGO.DBIX.UI
{
    [Serializable]
    [CreateAssetMenu(menuName = "DATA/UI/Scroll View Animation Data")]
    public class ScrollViewData : ScriptableObject
    {
        [SerializeField] public AnimationCurve slideInCurve;
        [SerializeField] public float initialOffset = 2000;
        [SerializeField] public float itemsDelay = 0.15f;
        [SerializeField] public float slideInTime = 0.5f;
        [SerializeField] public float delayBeforePerItemSliding = 0.1f;
        [SerializeField] public float delayRealTime = 0.1f;
    }
}
