/*
 * Lays out a group's path-element panels as an overlapping stack with a fixed horizontal step, and
 * animates the group between that collapsed stack and an expanded row spaced by the parent's
 * HorizontalLayoutGroup. AutoPositionPathElements gathers the active PathElement children,
 * positions them, reverses their draw order, adds click buttons, and records the start and end
 * positions and widths. The expand and collapse coroutines then interpolate between those recorded
 * lists, so they must be filled before any expansion. A button click expands the group, scrolls to
 * the clicked element once the animation has had time to finish, hides the buttons, and starts a
 * timer that restores them and collapses the group. A separate entry animation slides elements out
 * and back, and when all elements are completed it starts an endless pulse of the first element's
 * main image.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using LEGO.DBIX.UI;
using UnityEngine.UI;

/// <summary>
/// Expects its parent to carry ScrollViewContentsModular and a HorizontalLayoutGroup, and Init must
/// run before layout so _modularManager is set.
/// </summary>
public class PathElementGroupModular : MonoBehaviour {
    
    /// <summary>
    /// Kept in child order at gather time; index 0 is treated as the group's main element, whose
    /// image is pulsed and whose position anchors the rest.
    /// </summary>
    private List<RectTransform> _pathElementChildren = new List<RectTransform>();
    /// <summary>
    /// Entry i belongs to _pathElementChildren[i] and holds its collapsed, stacked position.
    /// </summary>
    private List<Vector2> _startPositionsAllElements = new List<Vector2>();
    /// <summary>
    /// Entry i holds the expanded position of _pathElementChildren[i], chained left to right with
    /// layout spacing.
    /// </summary>
    private List<Vector2> _endPositionsAllElements = new List<Vector2>();
    /// <summary>
    /// Only children without ModularElement get a button, so indices here need not match
    /// _pathElementChildren.
    /// </summary>
    private List<Button> _groupButtons = new List<Button>();

    public const float EXPAND_COLLAPSE_ANIM_DURATION = 0.5f;

    /// <summary>
    /// Seconds after a button click before the group collapses again.
    /// </summary>
    private float _timeToCollapseBack = 5f;
    private float _timeToWaitLastElement = 3f;
    /// <summary>
    /// Pixels that each stacked element's right edge sits beyond the previous element's right edge;
    /// also the width of each non-first button.
    /// </summary>
    private int _offsetElementsToRight = 150;

    /// <summary>
    /// Group RectTransform width when collapsed; _endWidthAllElements is the width when expanded.
    /// </summary>
    private float _startWidthAllElements = 0;
    private float _endWidthAllElements = 0;

    /// <summary>
    /// Set to Screen.height; the group is made this much taller and its elements are pushed down by
    /// half of it.
    /// </summary>
    private float _heightOffset;
    /// <summary>
    /// Never cleared here; while set, layout deactivates the first element until an animation
    /// re-activates it.
    /// </summary>
    private bool _isMountingGroup;

    /// <summary>
    /// Endless pulse coroutine; it is stopped before each restart so at most one pulse runs through
    /// this handle.
    /// </summary>
    private Coroutine _groupMainImageAnimationLoop;
    private Coroutine _timerCollapseGroup;

    /// <summary>
    /// True while an entry animation runs; group button clicks are ignored meanwhile.
    /// </summary>
    private bool _isDoingLastElementAnimation;

    private ScrollViewContentsModular _modularManager;

    private bool _groupIsExpanded;

    void Start () { }

    public void Init()
    {
        _modularManager = transform.parent.GetComponent<ScrollViewContentsModular>();
        _groupIsExpanded = false;
    }

    void Update () { }

    public bool GroupIsExpanded()
    {
        return _groupIsExpanded;
    }

    public void SetIsMountingGroup()
    {
        _isMountingGroup = true;
    }
    public bool IsMountingGroup()
    {
        return _isMountingGroup;
    }

    /// <summary>
    /// Each child is inserted at the group's current sibling index, which pushes the group one slot
    /// right, so the children end up just before the group in list order.
    /// </summary>
    public void ResetStructure()
    {
        //Disable current running group main image loop anim, button auto collapse timer, and module-end-anim status 
        _groupIsExpanded = false;
        _isDoingLastElementAnimation = false;
        if (_groupMainImageAnimationLoop != null) StopCoroutine(_groupMainImageAnimationLoop);

        // Uses the opposite argument to the calls made when the pulse loop starts.
        OnDemandRenderingController.Instance.StartOnDemandRendering(true);

        //Remove components from the current group and move them back into ModularManager
        for (int i = 0; i < _pathElementChildren.Count; i++)
        {
            _pathElementChildren[i].transform.parent = _modularManager.transform;
            _pathElementChildren[i].GetComponent<PathElement>().DisableModularCompletedShadows();
            //Set back to the right position
            if(transform.GetSiblingIndex() == 0)
                _pathElementChildren[i].transform.SetAsFirstSibling();
            else
                _pathElementChildren[i].transform.SetSiblingIndex(transform.GetSiblingIndex() );
        }
        _pathElementChildren.Clear();
    }

    /// <summary>
    /// Needs at least one active PathElement child, since index 0 is read unguarded.
    /// </summary>
    public void AutoPositionPathElements()
    {
        _heightOffset = Screen.height;

        _pathElementChildren.Clear();
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).gameObject.activeInHierarchy && transform.GetChild(i).GetComponent<PathElement>() != null)
                _pathElementChildren.Add(transform.GetChild(i).GetComponent<RectTransform>());
        }

        if (_isMountingGroup)
            _pathElementChildren[0].GetComponent<PathElement>().ToggleActive(false);

        // Centres the first element half its width in, so its left edge sits at x = 0, and lowers
        // it by half its height plus half the screen height.
        _pathElementChildren[0].anchoredPosition = new Vector2(_pathElementChildren[0].sizeDelta.x / 2,
            -_pathElementChildren[0].sizeDelta.y / 2 - _heightOffset / 2);

        for (int i = 1; i < _pathElementChildren.Count; i++) {
            // Reduces to prev.x + prev.w/2 - cur.w/2 + offset, so each right edge sits offset
            // pixels past the previous one. Example: prev x=100, w=200; cur w=160; offset 150
            // gives 270, right edge 350 = 200 + 150.
            _pathElementChildren[i].anchoredPosition = new Vector2(
                (_pathElementChildren[i - 1].anchoredPosition.x * 2 + _pathElementChildren[i - 1].sizeDelta.x - _pathElementChildren[i].sizeDelta.x) / 2 + _offsetElementsToRight,
                _pathElementChildren[0].anchoredPosition.y);
        }

        // Because right edges step by the offset whatever the widths, this width equals the last
        // element's right edge; for example, a first width of 200 with three elements gives 200 +
        // 150*2 = 500.
        transform.GetComponent<RectTransform>().sizeDelta = new Vector2(
            _pathElementChildren[0].sizeDelta.x + _offsetElementsToRight* (_pathElementChildren.Count - 1),
            _pathElementChildren[0].sizeDelta.y + _heightOffset);

        //Make the element at the top of the stack display on the left
        for (int i = 0; i < _pathElementChildren.Count; i++)
        {
            // Reverses draw order (3 elements: 0→2, 1→1, 2→0), so element 0 is drawn last and
            // covers the others while remaining leftmost.
            _pathElementChildren[i].transform.SetSiblingIndex(_pathElementChildren.Count - (i + 1));
        }

        //Create individual buttons upon each panel, to Expand the group so we can scroll to a specific module
        for (int i = 0; i < _pathElementChildren.Count; i++)
        {
            Button btn = CreateGroupButton(i);
            if (btn != null)
            {
                // A copy per iteration, so each listener captures its own index rather than the
                // shared loop variable.
                int index = i; 
                btn.onClick.AddListener(() => GroupButtonOnClickDelegate(index));
                _groupButtons.Add(btn);
            }
        }

        //Calculate start-end positions for Grouping Animation
        CalculateStartEndPositions();
    }

    /// <summary>
    /// Expands the group, scrolls after the expansion time, hides the buttons so they cannot
    /// retrigger, then arms the auto-collapse.
    /// </summary>
    private void GroupButtonOnClickDelegate(int index)
    {
        if (_isDoingLastElementAnimation) return;

        ExpandElements(instant: false, delay: 0f);
        
        // Passes the element's indexInList, the scroll view's item index, rather than its position
        // in this group.
        ScrollToElementAfterExpansion(_pathElementChildren[index].GetComponent<PathElement>().indexInList);

        //Deactivate all Group Buttons
        DeactivateAllGroupButtons();

        //Collapse group after some time
        StartGroupCollapseTimer();
    }


    public void ActivateAllGroupButtons()
    {
        for (int i = 0; i < _groupButtons.Count; i++)
            _groupButtons[i].gameObject.SetActive(true);
    }

    public void DeactivateAllGroupButtons()
    {
        for (int i = 0; i < _groupButtons.Count; i++)
            _groupButtons[i].gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns null for ModularElement children; otherwise builds an invisible button over the part
    /// of the element that shows from under the one in front.
    /// </summary>
    private Button CreateGroupButton(int itemIndex)
    {
        if(_pathElementChildren[itemIndex].GetComponent<ModularElement>() != null)
        {
            return null;
        }

        //New GameObject instantiated with correct setup
        GameObject go = new GameObject("GroupButton");
        go.AddComponent<CanvasRenderer>();
        RectTransform rectToRet = go.AddComponent<RectTransform>();
        rectToRet.anchorMin = new Vector2(0, 1);
        rectToRet.anchorMax = new Vector2(0, 1);
        Image imageToRet = go.AddComponent<Image>();
        // Fully transparent, but kept as a raycast target so the Button still receives clicks.
        imageToRet.color = new Color(0, 0, 0, 0);
        imageToRet.raycastTarget = true;


        //Assign correct parent and scale
        go.transform.SetParent(transform);
        // Last sibling, so it draws and hit-tests above every element panel.
        go.transform.SetAsLastSibling();
        go.transform.localScale = new Vector3(1, 1, 1);

        //Position it above every module it includes
        rectToRet.sizeDelta = new Vector2(_offsetElementsToRight, _pathElementChildren[itemIndex].sizeDelta.y);
        // Covers the rightmost offset-wide strip. Example: x=270, w=160, offset 150 centres it at
        // 275, spanning 200 to 350.
        rectToRet.anchoredPosition = new Vector2(_pathElementChildren[itemIndex].anchoredPosition.x + _pathElementChildren[itemIndex].sizeDelta.x/2 - _offsetElementsToRight/2, _pathElementChildren[itemIndex].anchoredPosition.y);
        // The front element is fully visible, so its button covers the whole panel.
        if (itemIndex == 0)
        {
            rectToRet.sizeDelta = new Vector2(_pathElementChildren[itemIndex].sizeDelta.x, _pathElementChildren[itemIndex].sizeDelta.y);
            rectToRet.anchoredPosition = new Vector2(_pathElementChildren[itemIndex].anchoredPosition.x, _pathElementChildren[itemIndex].anchoredPosition.y);
        }

        //Return the new component as Button
        return go.AddComponent<Button>();
    }

    private void ScrollToElementAfterExpansion(int item)
    {
        StartCoroutine(ScrollToElementAfterExpansionRoutine(item));
    }

    private IEnumerator ScrollToElementAfterExpansionRoutine(int item)
    {
        // Waits the expand duration so the scroll uses the expanded layout.
        yield return new WaitForSeconds(EXPAND_COLLAPSE_ANIM_DURATION);
        _modularManager.GetPathUIManager().GetScrollViewController().ScrollToItem(item, false);
    }


    public void StartGroupCollapseTimer()
    {
        // Stops any running timer first, so repeated calls restart the countdown instead of
        // stacking collapses.
        StopGroupCollapseTimer();
        _timerCollapseGroup = StartCoroutine(TimerCollapseGroup());
    }

    public void StopGroupCollapseTimer()
    {
        if(_timerCollapseGroup != null)
        {
            StopCoroutine(_timerCollapseGroup);
            _timerCollapseGroup = null;
        }
    }


    /// <summary>
    /// Takes an indexInList; with a single element no animation runs.
    /// </summary>
    public void PositionLastElementsOut(int itemIndex)
    {
        //For the moment only animate when there is more than 1 element in the group
        if (_pathElementChildren.Count > 1)
            StartCoroutine(MoveLastElementToPlaceAnimation(itemIndex, EXPAND_COLLAPSE_ANIM_DURATION));
    }

    public bool IsDoingEntryAnimation()
    {
        return _isDoingLastElementAnimation;
    }

    /// <summary>
    /// Only starts the pulse when the manager reports every element completed, replacing any pulse
    /// already running.
    /// </summary>
    public void LoopAnimateMainImage()
    {
        //We only want to loop the main image aniimation when this group contains all completed elements
        if (_modularManager.CheckAllElementsCompleted())
        {
            if (_groupMainImageAnimationLoop != null)                
                StopCoroutine(_groupMainImageAnimationLoop);

            //Ensure On-Demand-Rendering is always off in scrollview 
            OnDemandRenderingController.Instance.StartOnDemandRendering(false);

            _groupMainImageAnimationLoop = StartCoroutine(GroupMainImageAnimationLoop(1.5f));
        }
    }

    /// <summary>
    /// Elements from the target onward jump to their expanded places at once, hold for
    /// _timeToWaitLastElement seconds, then slide back into the stack over the given time.
    /// </summary>
    private IEnumerator MoveLastElementToPlaceAnimation(int itemIndex, float time)
    {
        _isDoingLastElementAnimation = true;
        
        //Find out where is this chapters item index on the path elements list, since now our structure has 2 levels
        for (int i = 0; i < _pathElementChildren.Count; i++)
        {
            // Maps indexInList to the list position; if nothing matches, the incoming value is
            // used as given.
            if (_pathElementChildren[i].GetComponent<PathElement>().indexInList == itemIndex)
            {
                itemIndex = i;
                break;
            }
        }

        if(itemIndex == 0)
        {
            // Time 0 skips the lerp loop, so this expands instantly; the collapse then waits
            // _timeToWaitLastElement before animating back.
            yield return StartCoroutine(ExpandElementsRoutine(0, 0));
            yield return StartCoroutine(CollapseElementsRoutine(EXPAND_COLLAPSE_ANIM_DURATION, _timeToWaitLastElement));
            _isDoingLastElementAnimation = false;

            //If this one all completed, then run the entry animation 
            if (_modularManager.CheckAllElementsCompleted())
            {
                if (_groupMainImageAnimationLoop != null)
                    StopCoroutine(_groupMainImageAnimationLoop);

                yield return StartCoroutine(AnimateFakeStep(0.7f));

                //Ensure On-Demand-Rendering is always off in scrollview 
                OnDemandRenderingController.Instance.StartOnDemandRendering(false);

                _groupMainImageAnimationLoop = StartCoroutine(GroupMainImageAnimationLoop(1.5f));
            }

            yield break;
        }

        List<Vector2> _startPositionsInternal = new List<Vector2>();
        List<Vector2> _endPositionsInternal = new List<Vector2>();
        float _startWidthInternal = 0;
        float _endWidthInternal = 0;

        //Calculate start-end positions as the Mounting path itslef is already expanded from the begining
        float spacing = _modularManager.transform.GetComponent<HorizontalLayoutGroup>().spacing;
        
        RectTransform rt = GetComponent<RectTransform>();
        // The current stacked width is the width to return to.
        _startWidthInternal = rt.sizeDelta.x;

        //Get all the final positions based on expanded element width - for those on the right of selected element
        for (int i = itemIndex; i < _pathElementChildren.Count; i++)
        {
            RectTransform item = _pathElementChildren[i];

            _startPositionsInternal.Add(_pathElementChildren[i].anchoredPosition);
            // Chains from element i-1, which the previous iteration has already moved. Example:
            // prev x=270, w=160, cur w=160, spacing 20 gives 270 + 80 + 80 + 20 = 450.
            item.anchoredPosition = new Vector2(_pathElementChildren[i - 1].anchoredPosition.x + _pathElementChildren[i - 1].sizeDelta.x/2 + _pathElementChildren[i].sizeDelta.x/2 + spacing, item.anchoredPosition.y);
            _endPositionsInternal.Add(item.anchoredPosition);

            // Each moved element adds its full width plus spacing in place of the offset step it
            // had in the stack.
            rt.sizeDelta = new Vector2(rt.sizeDelta.x + item.sizeDelta.x + spacing - _offsetElementsToRight, rt.sizeDelta.y);
            _endWidthInternal = rt.sizeDelta.x;
        }
        
        yield return new WaitForSeconds(_timeToWaitLastElement);

        float elapsedTime = 0;
        while (elapsedTime < time)
        {
            for (int i = itemIndex; i < _pathElementChildren.Count; i++)
            {
                // Interpolates from the out position back to the stacked one; the internal lists
                // start at itemIndex, hence the subtraction.
                _pathElementChildren[i].anchoredPosition = Vector2.Lerp(
                    _endPositionsInternal[i - itemIndex], _startPositionsInternal[i - itemIndex], (elapsedTime / time));
            }

            rt.sizeDelta = Vector2.Lerp(
                    new Vector2(_endWidthInternal, rt.sizeDelta.y), new Vector2(_startWidthInternal, rt.sizeDelta.y), (elapsedTime / time));

            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // Snaps to exact values, since the last frame of the loop stops short of t = 1.
        for (int i = itemIndex; i < _pathElementChildren.Count; i++)
        {
            _pathElementChildren[i].anchoredPosition = _startPositionsInternal[i - itemIndex];
        }
        rt.sizeDelta = new Vector2(_startWidthInternal, rt.sizeDelta.y);

        //If this one all completed, then run the entry animation 
        if(_modularManager.CheckAllElementsCompleted())
        {
            if (_groupMainImageAnimationLoop != null)
                StopCoroutine(_groupMainImageAnimationLoop);

            // Plays the one-shot bounce, which also activates the first element, before the
            // endless pulse starts.
            yield return StartCoroutine(AnimateFakeStep(0.7f));

            //Ensure On-Demand-Rendering is always off in scrollview 
            OnDemandRenderingController.Instance.StartOnDemandRendering(false);

            _groupMainImageAnimationLoop = StartCoroutine(GroupMainImageAnimationLoop(1.5f));
        }


        _isDoingLastElementAnimation = false;
    }

    /// <summary>
    /// Never ends on its own: the first element's image cycles scale 1 → 0.8 → 1 every `time`
    /// seconds until the coroutine is stopped.
    /// </summary>
    private IEnumerator GroupMainImageAnimationLoop(float time)
    {
        RectTransform imageRect = _pathElementChildren[0].GetComponent<PathElement>().GetMainImage().GetComponent<RectTransform>();
        Vector3 startScale = imageRect.GetComponent<RectTransform>().localScale;
        AnimationCurve curveScale = new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.5f, 0.8f), new Keyframe(1, 1));

        _pathElementChildren[0].GetComponent<PathElement>().ToggleActive(true);

        while (true)
        {
            float elapsedTime = 0;
            while (elapsedTime < time)
            {
                imageRect.localScale = new Vector3(curveScale.Evaluate(elapsedTime / time), curveScale.Evaluate(elapsedTime / time), curveScale.Evaluate(elapsedTime / time));
                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            // Resets to the starting scale at the end of each cycle so rounding does not drift.
            imageRect.localScale = startScale;
        }
    }

    /// <summary>
    /// One-shot bounce: shrinks to 0.2 at 40%, overshoots to 1.2 at 75%, dips to 0.92 and settles
    /// at 1; the element is activated once past 40%, while the image is smallest.
    /// </summary>
    private IEnumerator AnimateFakeStep(float time)
    {
        RectTransform imageRect = _pathElementChildren[0].GetComponent<PathElement>().GetMainImage().GetComponent<RectTransform>();
        Vector3 startScale = imageRect.GetComponent<RectTransform>().localScale;
        AnimationCurve curveScale = new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.4f, 0.2f), new Keyframe(0.75f, 1.2f), new Keyframe(0.88f, 0.92f), new Keyframe(1, 1));

        float elapsedTime = 0;
        while (elapsedTime < time)
        {
            imageRect.localScale = new Vector3(curveScale.Evaluate(elapsedTime / time), curveScale.Evaluate(elapsedTime / time), curveScale.Evaluate(elapsedTime / time));
            if(elapsedTime/time > 0.4f)
                _pathElementChildren[0].GetComponent<PathElement>().ToggleActive(true);
            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        imageRect.localScale = startScale;

        yield return new WaitForEndOfFrame();
    }
    
    /// <summary>
    /// Start positions copy the current stacked layout; end positions chain each element after the
    /// previous with layout spacing. Example: widths 200 and 160, x0 = 100, spacing 20 gives end1 =
    /// 100 + 100 + 80 + 20 = 300.
    /// </summary>
    private void CalculateStartEndPositions()
    {
        float spacing = _modularManager.transform.GetComponent<HorizontalLayoutGroup>().spacing;

        //Calculate Positions in the scrollview when its not expanded
        for (int i = 0; i < _pathElementChildren.Count; i++)
        {
            _startPositionsAllElements.Add(new Vector2(_pathElementChildren[i].anchoredPosition.x, _pathElementChildren[i].anchoredPosition.y));
        }

        for (int i = 0; i < _pathElementChildren.Count; i++)
        {
            if (i == 0)
            {
                _endPositionsAllElements.Add(new Vector2(_pathElementChildren[i].anchoredPosition.x, _pathElementChildren[i].anchoredPosition.y));
            }
            else
            {
                _endPositionsAllElements.Add(new Vector2(_endPositionsAllElements[_endPositionsAllElements.Count - 1].x +
                    _pathElementChildren[i - 1].sizeDelta.x/2 + _pathElementChildren[i].sizeDelta.x/2 + spacing,
                    _pathElementChildren[i - 1].anchoredPosition.y));
            }
        }
        _startWidthAllElements = GetComponent<RectTransform>().sizeDelta.x;
        // Right edge of the last expanded element; in the example above, 300 + 80 = 380.
        _endWidthAllElements = _pathElementChildren[_pathElementChildren.Count - 1].sizeDelta.x / 2 + _endPositionsAllElements[_endPositionsAllElements.Count - 1].x;
    }

    public void ExpandElements(bool instant, float delay)
    {
        float time = EXPAND_COLLAPSE_ANIM_DURATION;
        // Zero time skips the lerp loop, and the routine snaps straight to the final layout after
        // any delay.
        if (instant) time = 0;

        StartCoroutine(ExpandElementsRoutine(time, delay));
    }

    public void CollapseElements(bool instant, float delay)
    {
        float time = EXPAND_COLLAPSE_ANIM_DURATION;
        if (instant) time = 0;

        StartCoroutine(CollapseElementsRoutine(time, delay));
    }

    /// <summary>
    /// Timer after when the group will collapse with the animation in case it was expanded
    /// </summary>
    /// <returns></returns>
    private IEnumerator TimerCollapseGroup()
    {
        // The buttons come back as soon as the collapse starts, not when it finishes.
        yield return new WaitForSeconds(_timeToCollapseBack);

        //Activate all Group Buttons
        ActivateAllGroupButtons();

        //Collapse group
        CollapseElements(false, 0f);
    }

    /// <summary>
    /// A delay of 0 skips the wait entirely; the flag is set before the animation rather than after
    /// it.
    /// </summary>
    private IEnumerator ExpandElementsRoutine(float time, float delay)
    {
        if (delay != 0)
            yield return new WaitForSeconds(delay);

        _groupIsExpanded = true;
        
        float elapsedTime = 0;
        while (elapsedTime < time)
        {
            for (int i = 0; i < _pathElementChildren.Count; i++)
            {
                _pathElementChildren[i].GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(
                    _startPositionsAllElements[i], _endPositionsAllElements[i], (elapsedTime / time));
            }
            // Only the width is animated; the height is carried over unchanged.
            GetComponent<RectTransform>().sizeDelta = Vector2.Lerp( 
                    new Vector2(_startWidthAllElements, GetComponent<RectTransform>().sizeDelta.y), new Vector2(_endWidthAllElements, GetComponent<RectTransform>().sizeDelta.y), (elapsedTime / time));
            
            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        for (int i = 0; i < _pathElementChildren.Count; i++)
        {
            _pathElementChildren[i].GetComponent<RectTransform>().anchoredPosition = _endPositionsAllElements[i];
        }
        GetComponent<RectTransform>().sizeDelta = new Vector2(_endWidthAllElements, GetComponent<RectTransform>().sizeDelta.y);
    }

    /// <summary>
    /// Mirror of the expand routine, interpolating from end values back to start values.
    /// </summary>
    private IEnumerator CollapseElementsRoutine(float time, float delay)
    {
        if (delay != 0)
            yield return new WaitForSeconds(delay);

        // Cleared as the collapse begins, so GroupIsExpanded reports false while it is still
        // animating.
        _groupIsExpanded = false;
        
        float elapsedTime = 0;
        while (elapsedTime < time)
        {
            for (int i = 0; i < _pathElementChildren.Count; i++)
            {
                _pathElementChildren[i].GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(
                    _endPositionsAllElements[i], _startPositionsAllElements[i], (elapsedTime / time));
            }
            GetComponent<RectTransform>().sizeDelta = Vector2.Lerp(
                    new Vector2(_endWidthAllElements, GetComponent<RectTransform>().sizeDelta.y), new Vector2(_startWidthAllElements, GetComponent<RectTransform>().sizeDelta.y), (elapsedTime / time));

            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        for (int i = 0; i < _pathElementChildren.Count; i++)
        {
            _pathElementChildren[i].GetComponent<RectTransform>().anchoredPosition = _startPositionsAllElements[i];
        }
        GetComponent<RectTransform>().sizeDelta = new Vector2(_startWidthAllElements, GetComponent<RectTransform>().sizeDelta.y);
    }
}
