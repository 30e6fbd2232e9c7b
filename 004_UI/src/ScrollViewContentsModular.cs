using System.Collections;
using System.Collections.Generic;
using LEGO.DBIX;
using LEGO.DBIX.UI;
using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.UI;

public class ScrollViewContentsModular : MonoBehaviour
{
    [SerializeField]
    private ChoosePathUI choosePathUI;

    [SerializeField]
    private GameObject backgroundImagePrefab;

    private List<Transform> _pathElements = new List<Transform>();
    private List<Transform> _groupElements = new List<Transform>();

    private GameObject _backgroundImage;
    private float      _scrollerBackgroundOffset = 50;

    public GameObject GetBackgroundPanelInstance()
    {
        return _backgroundImage;
    }

    void Start()
    {
        // The scroll view is narrowed by the offset on both sides so the background panel can
        // extend past it, e.g. 50 units each side.
        if (DbixApplication.Instance.IsModularSku())
        {
            var scrollerRect = choosePathUI.GetScrollViewController().GetComponent<RectTransform>();
            scrollerRect.offsetMin =
                new Vector2(_scrollerBackgroundOffset, scrollerRect.offsetMin.y);
            scrollerRect.offsetMax =
                new Vector2(-_scrollerBackgroundOffset, scrollerRect.offsetMax.y);
            _backgroundImage = Instantiate(backgroundImagePrefab, scrollerRect.transform.parent);
            _backgroundImage.name = "BackgroundImageModular";
            // First sibling so the background renders behind the scroll view.
            _backgroundImage.transform.SetAsFirstSibling();
            _backgroundImage.GetComponent<ScrollViewModularBackground>().SetScrollViewContent(
                GetComponent<RectTransform>(),
                scrollerRect);
            _backgroundImage.GetComponent<ScrollViewModularBackground>().SetChoosePathUI(choosePathUI);
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Get the currently active Path UI Manager
    /// </summary>
    public ChoosePathUI GetPathUIManager()
    {
        return choosePathUI;
    }

    /// <summary>
    /// Check if all elements are completed, i.e. only a single group and no loose path elements remain.
    /// </summary>
    public bool CheckAllElementsCompleted()
    {
        // Counts only direct children, so elements already moved into a group are not counted; one
        // group and no loose element means every step was absorbed into the first group.
        int groupCount   = 0;
        int elementCount = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).GetComponent<PathElementGroupModular>() != null)
            {
                groupCount++;
            }

            if (transform.GetChild(i).gameObject.activeInHierarchy &&
                transform.GetChild(i).GetComponent<PathElement>() != null)
            {
                elementCount++;
            }
        }

        if (groupCount == 1 && elementCount == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Expand all structure groups
    /// </summary>
    public void ExpandGroupStructure(bool instant = false, float delay = 0f)
    {
        for (int i = 0; i < _groupElements.Count; i++)
        {
            _groupElements[i].GetComponent<PathElementGroupModular>().ExpandElements(instant, delay);
        }
    }

    /// <summary>
    /// Get the closest weld point in the modular path elements, for a given item index
    /// </summary>
    public float GetPathElementPositionInModularStructure(int itemIndex, float viewportCenter)
    {
        // _pathElements is offset by one from itemIndex, so index 0 of the list is never returned
        // for itemIndex 0; itemIndex must lie in -1..Count-2 or the lookup throws.
        Transform element = _pathElements[itemIndex + 1];
        if (_pathElements[itemIndex+1].parent.GetComponent<PathElementGroupModular>() == null)
        {
            // Ungrouped elements sit directly in the content, so their anchored x is already in
            // content space.
            return viewportCenter - element.GetComponent<RectTransform>().anchoredPosition.x;
        }
        // An element inside a group has its x relative to the group, so the group's left edge (its
        // x minus half its width) is added to convert it to content space.
        float mountingGroupOffset = _pathElements[itemIndex+1].parent.GetComponent<RectTransform>().anchoredPosition.x - (_pathElements[itemIndex+1].parent.GetComponent<RectTransform>().rect.width / 2);
        mountingGroupOffset += _pathElements[itemIndex+1].GetComponent<RectTransform>().anchoredPosition.x;
        return viewportCenter - mountingGroupOffset;
    }

    /// <summary>
    /// Expand a specific group structure based on an item index
    /// </summary>
    public void ExpandItemIndexGroupStructure(
        int   itemIndex,
        bool  autoGroupCollapse = false,
        bool  instant           = false,
        float delay             = 0f)
    {
        // Only itemIndex below -1 is raised to 0; -1 itself is kept and addresses the first path
        // element.
        if (itemIndex + 1 < 0)
        {
            itemIndex = 0;
        }

        // Clamps to the last element, e.g. with 5 path elements an itemIndex of 9 becomes 3,
        // reading element 4.
        if (_pathElements.Count <= itemIndex + 1)
        {
            itemIndex = _pathElements.Count - 2;
        }

        // The element's parent is only a group when it was folded into one by
        // ReassemblePathStructure; loose elements fall through the null checks.
        _pathElements[itemIndex + 1]?.transform.parent?.GetComponent<PathElementGroupModular>()
            ?.ExpandElements(instant, delay);
        if (autoGroupCollapse)
        {
            _pathElements[itemIndex + 1]?.transform.parent?.GetComponent<PathElementGroupModular>()
                ?.StartGroupCollapseTimer();
        }

        // Group buttons are deactivated after expanding, whether or not the collapse timer was
        // started.
        _pathElements[itemIndex + 1]?.transform.parent?.GetComponent<PathElementGroupModular>()
            ?.DeactivateAllGroupButtons();
    }

    /// <summary>
    /// Start the collapse timer on all structure groups
    /// </summary>
    public void StartGroupCollapseStructureTimer()
    {
        for (int i = 0; i < _groupElements.Count; i++)
        {
            _groupElements[i].GetComponent<PathElementGroupModular>().StartGroupCollapseTimer();
        }
    }

    /// <summary>
    /// Collapse all structure groups
    /// </summary>
    public void CollapseGroupStructure(bool instant = false, float delay = 0f)
    {
        for (int i = 0; i < _groupElements.Count; i++)
        {
            _groupElements[i].GetComponent<PathElementGroupModular>().CollapseElements(instant, delay);
        }
    }

    /// <summary>
    /// Check if any of the modular structure groups are doing their entry animation
    /// </summary>
    public bool IsDoingEntryAnimations()
    {
        bool result = false;
        for (int i = 0; i < _groupElements.Count; i++)
        {
            if (_groupElements[i].GetComponent<PathElementGroupModular>().IsDoingEntryAnimation())
            {
                result = true;
            }
        }

        return result;
    }

    /// <summary>
    /// Get the modular element group marked as a mounting group, as there will only be one.
    /// </summary>
    public PathElementGroupModular GetMountingGroup()
    {
        // Only the first mounting group found is returned, or null when none exists, which callers
        // below do not check.
        if (_groupElements.Count > 0)
        {
            for (int i = 0; i < _groupElements.Count; i++)
            {
                if (_groupElements[i].GetComponent<PathElementGroupModular>().IsMountingGroup())
                {
                    return _groupElements[i].GetComponent<PathElementGroupModular>();
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Get the modular element
    /// </summary>
    public ModularElement GetModularElement()
    {
        for (int i = 0; i < _pathElements.Count; i++)
        {
            if (_pathElements[i].GetComponent<ModularElement>() != null)
            {
                return _pathElements[i].GetComponent<ModularElement>();
            }
        }

        return null;
    }

    //------------------------
    // Methods to interfere with the completed elements
    //------------------------

    /// <summary>
    /// Start the loop animation of the mounting instructions on the current step
    /// </summary>
    public void AnimateMountingStepMainImage()
    {
        // Throws if no group is marked as mounting, e.g. before ReassemblePathStructure has run.
        GetMountingGroup().LoopAnimateMainImage();
    }

    /// <summary>
    /// Fade out the chosen modular main background
    /// </summary>
    public void FadeoutModularMainBackground(float time = 0.5f)
    {
        FadeOutBackground(time);
    }

    /// <summary>
    /// Fade in the chosen modular main background
    /// </summary>
    public void FadeinModularMainBackground(float time = 0.5f)
    {
        FadeInBackground(time);
    }

    /// <summary>
    /// Fade out the currently active background image
    /// </summary>
    public void FadeOutBackground(float time)
    {
        StartCoroutine(FadeOutBackgroundRoutine(time));
    }

    // Coroutine to handle the fading
    private IEnumerator FadeOutBackgroundRoutine(float time)
    {
        Image bgImage  = GetBackgroundPanelInstance().GetComponent<Image>();
        Image bgShadow = GetBackgroundPanelInstance().GetComponent<ScrollViewModularBackground>().NotCompletedImageAroundShadow.GetComponent<Image> ();
        float elapsedTime = 0f;

        // A time of zero or less skips the loop and sets the final alpha at once, avoiding a
        // division by zero.
        while (elapsedTime < time)
        {
            // Both the panel and its shadow fade together so the shadow never outlives the
            // background.
            SetAlpha(bgImage, Mathf.Lerp(1f, 0f, elapsedTime / time));
            SetAlpha(bgShadow, Mathf.Lerp(1f, 0f, elapsedTime / time));
            elapsedTime += Time.deltaTime;
            // Each coroutine restarts independently; overlapping fade in and fade out calls fight
            // over alpha until the later one finishes.
            yield return new WaitForEndOfFrame();
        }

        SetAlpha(bgImage, 0f);
        SetAlpha(bgShadow, 0f);
    }

    /// <summary>
    /// Fade in the currently active background image
    /// </summary>
    public void FadeInBackground(float time)
    {
        StartCoroutine(FadeInBackgroundRoutine(time));
    }

    // Coroutine to handle the fading
    private IEnumerator FadeInBackgroundRoutine(float time)
    {
        Image bgImage  = GetBackgroundPanelInstance().GetComponent<Image>();
        Image bgShadow = GetBackgroundPanelInstance().GetComponent<ScrollViewModularBackground>().NotCompletedImageAroundShadow.GetComponent<Image> ();
        float elapsedTime = 0f;

        while (elapsedTime < time)
        {
            SetAlpha(bgImage, Mathf.Lerp(0f, 1f, elapsedTime / time));
            SetAlpha(bgShadow, Mathf.Lerp(0f, 1f, elapsedTime / time));
            elapsedTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        SetAlpha(bgImage, 1f);
        SetAlpha(bgShadow, 1f);
    }

    // Method to set the alpha of an Image
    private void SetAlpha(Image image, float alpha)
    {
        Color color = image.color;
        color.a    = alpha;
        image.color = color;
    }

    //------------------------
    // Methods to restore and create the modular structure from the choose path template one
    //------------------------

    /// <summary>
    /// Reset and destroy all created groups, restoring the structure back to normal
    /// </summary>
    public void RestorePathStructure()
    {
        for (int i = 0; i < _groupElements.Count; i++)
        {
            _groupElements[i].GetComponent<PathElementGroupModular>().ResetStructure();
            // Detached before Destroy because Destroy is deferred to the end of the frame, and the
            // group would otherwise still be counted as a child by the loops that follow.
            _groupElements[i].transform.SetParent(null);
            Destroy(_groupElements[i].gameObject);
        }

        _groupElements.Clear();
    }

    /// <summary>
    /// Modify the layout and create new groups for a modular layout
    /// The templates path element does not produce the needed layout normally
    /// Will get all children path elements, and put them into groups
    /// </summary>
    public void ReassemblePathStructure()
    {
        //Restore back to original format before reassembling the structure
        RestorePathStructure();

        // Inactive children are skipped, so indices here skip hidden steps and differ from sibling
        // indices.
        _pathElements.Clear();
        for (int j = 0; j < transform.childCount; j++)
        {
            if (transform.GetChild(j).gameObject.activeInHierarchy &&
                transform.GetChild(j).gameObject.GetComponent<PathElement>() != null)
            {
                _pathElements.Add(transform.GetChild(j));
            }
        }

        if (_pathElements.Count == 0)
        {
            LEGOLogger.LogWarning("No path elements found as children to " + gameObject.name);
            return;
        }

        bool         sameColorArray = true;
        // The first element always starts the mounting group, whether completed or not.
        GameObject   currentGorup   = CreatePathElementGroup(true);
        currentGorup.transform.SetAsFirstSibling();
        _pathElements[0].transform.SetParent(currentGorup.transform);
        _groupElements.Add(currentGorup.transform);
        for (int i = 1; i < _pathElements.Count; i++)
        {
            // A completed element joins a group only when its predecessor is completed or is the
            // first element; a gap of incomplete steps sets sameColorArray false so the next
            // completed run opens a new group.
            if (_pathElements[i - 1].GetComponent<PathElement>().Completed || i - 1 == 0)
            {
                if (_pathElements[i].GetComponent<PathElement>().Completed)
                {
                    if (!sameColorArray)
                    {
                        sameColorArray = true;
                        currentGorup   = CreatePathElementGroup();
                        // The new group takes the sibling slot just before this element, where the
                        // previous element sits before being reparented into it.
                        currentGorup.transform.SetSiblingIndex(_pathElements[i].GetSiblingIndex() - 1);
                        _groupElements.Add(currentGorup.transform);
                        // The preceding, not completed, element is pulled into the new group too,
                        // so each later group starts with one incomplete step.
                        _pathElements[i - 1].transform.SetParent(currentGorup.transform);
                    }

                    _pathElements[i].transform.SetParent(currentGorup.transform);
                    _pathElements[i].GetComponent<PathElement>().EnableModularCompletedShadows();
                    continue;
                }
            }

            sameColorArray = false;
        }

        // Positioning runs only after all reparenting so each group sees its final set of
        // children.
        for (int j = 0; j < _groupElements.Count; j++)
        {
            _groupElements[j].GetComponent<PathElementGroupModular>().AutoPositionPathElements();
        }
    }

    //------------------------
    // General utilities for the modular scroll view
    //------------------------
    /// <summary>
    /// Auto checks the background panel status, to determine if it should be active or visible
    /// </summary>
    public void OnProgressResetCheckStructure()
    {
        bool allElementsCompleted = CheckAllElementsCompleted();
        if (allElementsCompleted && !IsDoingEntryAnimations())
        {
            // The loop animation is withheld while entry animations run so the two do not overlap.
            GetMountingGroup().LoopAnimateMainImage();
        }

        if (allElementsCompleted)
        {
            GetModularElement().FadeInBackground(false);
        }
        else
        {
            GetModularElement().FadeInBackground(true);
            GetModularElement().ResetPathProgressQuiet();
        }
    }

    /// <summary>
    /// Recalculate the elements groups, and scroll the last groups elements out
    /// Updates the background image based on the actions of the elements in the scroll view
    /// </summary>
    public void StartElementsGroup(int itemIndex)
    {
        ReassemblePathStructure();
        // Same upper clamp as ExpandItemIndexGroupStructure; with fewer than two path elements the
        // index can become negative and the lookup throws.
        if (_pathElements.Count <= itemIndex + 1)
        {
            itemIndex = _pathElements.Count - 2;
        }

        _pathElements[itemIndex + 1]
            ?.transform.parent
            ?.GetComponent<PathElementGroupModular>()
            ?.PositionLastElementsOut(itemIndex + 1);
        // Updated after regrouping so the background matches the new content width in the same
        // frame.
        _backgroundImage?.GetComponent<ScrollViewModularBackground>()?.UpdateBackground();
    }

    /// <summary>
    /// Create a path element group at runtime
    /// </summary>
    private GameObject CreatePathElementGroup(bool isMountingGroup = false)
    {
        //Create the initial group for the modular structure with a typical corner
        GameObject currentGorup = new GameObject("PathElementGroup");
        currentGorup.AddComponent<CanvasRenderer>();
        RectTransform groupRect = currentGorup.AddComponent<RectTransform>();
        // Top-left anchors match the corner layout the group positions its elements from.
        groupRect.anchorMin = new Vector2(0, 1);
        groupRect.anchorMax = new Vector2(0, 1);
        Image image = currentGorup.AddComponent<Image>();
        // A transparent Image with raycastTarget lets the group receive pointer events without
        // drawing anything.
        image.color         = new Color(0, 0, 0, 0);
        image.raycastTarget = true;
        currentGorup.AddComponent<PathElementGroupModular>();
        if (isMountingGroup)
        {
            currentGorup.GetComponent<PathElementGroupModular>().SetIsMountingGroup();
        }

        // Parented before Init so Init runs with the group already inside the content.
        currentGorup.transform.SetParent(transform);
        currentGorup.transform.localScale = new Vector3(1, 1, 1);
        currentGorup.GetComponent<PathElementGroupModular>().Init();
        // RectMask2D is added last, clipping elements that PositionLastElementsOut moves outside
        // the group.
        currentGorup.AddComponent<RectMask2D>();
        return currentGorup;
    }
}
