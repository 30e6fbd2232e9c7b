/*
 * Places this UI element at the next button's position once, in Start; later moves of that button
 * aren't followed.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class PositionMatcher : MonoBehaviour
    {
        [SerializeField] private GameObjectLink nextButtonLink;
        private RectTransform _nextButtonRectTransform;
        private RectTransform _rectTransform;

        private void Start()
        {
            _nextButtonRectTransform = (RectTransform)nextButtonLink.gameObject.transform;
            _rectTransform = (RectTransform)transform;
            _rectTransform.position = _nextButtonRectTransform.position;
        }
    }
}
