/*
 * When the content rect is wider than its parent viewport, GotoLast moves it left by the overflow
 * plus one average child width to bring its last children into view.
 */
using UnityEngine;

public class AutoContentScroller : MonoBehaviour
{
    private RectTransform _contentTransform;
    private RectTransform _viewportTransform;

    private void Awake()
    {
        _contentTransform = (RectTransform)transform;
        _viewportTransform = (RectTransform)_contentTransform.parent;
    }

    public void GotoLast()
    {
        if (_contentTransform.rect.size.x > _viewportTransform.rect.size.x)
        {
            // Refreshes canvas layout before the widths are used to compute the new position.
            Canvas.ForceUpdateCanvases();
            // This is the average child width. For example, content 1000 wide with 5 children
            // gives 200, and with a viewport 600 wide the new x is 600 - 1000 - 200 = -600.
            float cellDimension = _contentTransform.rect.size.x / _contentTransform.childCount;
            _contentTransform.anchoredPosition = new Vector2(_viewportTransform.rect.size.x - _contentTransform.rect.size.x - cellDimension, _contentTransform.anchoredPosition.y);
        }
    }   
}
