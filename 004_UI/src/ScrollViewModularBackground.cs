/*
 * Keeps a background panel sized and placed behind the modular scroll view content. Update follows
 * the content each frame while its HorizontalLayoutGroup is enabled; otherwise, once paths are
 * loaded, it stretches the panel to a fixed wide size. UpdateBackground does the same follow on
 * demand, and nothing runs until SetScrollViewContent has supplied the rects.
 */
using UnityEngine;
using UnityEngine.UI;
using LEGO.DBIX.UI;

public class ScrollViewModularBackground : MonoBehaviour
{  
    /// <summary>
    /// Its Image alpha is faded together with the panel's own Image by the scroll view contents'
    /// fade routines.
    /// </summary>
    public GameObject NotCompletedImageAroundShadow;

    private RectTransform _scrollViewContentRect;
    private RectTransform _scrollViewControllerRect;
    private RectTransform _thisRect;
    private ChoosePathUI  _choosePathUI;

    public void SetChoosePathUI(ChoosePathUI pathUI)
    {
        _choosePathUI = pathUI;
    }

    public void SetScrollViewContent(RectTransform content, RectTransform scroller)
    {
        _scrollViewContentRect   = content;
        _scrollViewControllerRect = scroller;
        _thisRect                = GetComponent<RectTransform>();
    }

    void Start()
    {
    }

    void Update()
    {
        if (_scrollViewContentRect != null)
        {
            var horizontalLayoutGroup = _scrollViewContentRect.GetComponent<HorizontalLayoutGroup>();
            if (horizontalLayoutGroup.enabled)
            {
                // The panel is centred on the content and widened by the scroller's inset on each
                // side; content width 1000, x -200, inset 50 gives x 350 and width 1100.
                _thisRect.anchoredPosition = new Vector2(
                    _scrollViewContentRect.sizeDelta.x / 2 + _scrollViewContentRect.anchoredPosition.x +
                    _scrollViewControllerRect.offsetMin.x,
                    _thisRect.anchoredPosition.y);
                _thisRect.sizeDelta = new Vector2(
                    _scrollViewContentRect.sizeDelta.x + _scrollViewControllerRect.offsetMin.x * 2,
                    _thisRect.sizeDelta.y);
            }
            else
            {
                if (!_choosePathUI.IsLoadingPaths)
                {
                    // With x at half the width, the panel's left edge sits on its anchor.
                    _thisRect.sizeDelta = new Vector2(10000, _thisRect.sizeDelta.y);
                    _thisRect.anchoredPosition = new Vector2(
                        _thisRect.sizeDelta.x/2,
                        _thisRect.anchoredPosition.y);
                }
            }
        }
    }

    public void UpdateBackground()
    {
        if (_scrollViewContentRect != null)
        {
            // Rebuilds layout first, so sizes read below reflect elements just regrouped.
            Canvas.ForceUpdateCanvases();
            _thisRect.anchoredPosition = new Vector2(
                _scrollViewContentRect.sizeDelta.x / 2 + _scrollViewContentRect.anchoredPosition.x +
                _scrollViewControllerRect.offsetMin.x,
                _thisRect.anchoredPosition.y);
            _thisRect.sizeDelta = new Vector2(
                _scrollViewContentRect.sizeDelta.x + _scrollViewControllerRect.offsetMin.x * 2,
                _thisRect.sizeDelta.y);
        }
    }
}
