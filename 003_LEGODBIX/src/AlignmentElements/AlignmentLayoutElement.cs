/*
 * Builds and animates a measuring overlay around a brick image: a ruler in centimetres, inches or
 * LEGO units, a length label and surrounding panels that fade and scale in. Awake caches the
 * CanvasGroups and RectTransforms that the other methods read. SetupRuler creates ruler clones for
 * the unit held by AlignmentElementsController.Instance, and SetBrickBubbleTextSize switches the
 * unit-specific objects and texts. ShowAlignmentElements, run as a coroutine, then reveals the
 * pieces one after another, while InstantShowAllAnimatedElements jumps to the same end state
 * without animating. The clones are tracked in two lists so DeleteRuler can remove them before
 * each rebuild, and the width getters and setters expose panel sizes for placing the ruler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.AlignmentElements
{
    public class AlignmentLayoutElement : MonoBehaviour
    {
        [SerializeField] private RectTransform brickImage;
        [SerializeField] private TextMeshProUGUI lengthIndicatorText;
        [SerializeField] private GameObject sizePanel;
        [SerializeField] private RectTransform scalePanel;
        [SerializeField] private RectTransform checkmarkPanel;
        [SerializeField] private RectTransform brickLengthBubble;
        [SerializeField] private RectTransform rulerGreenSizeMetric;
        [SerializeField] private RectMask2D rulerMaskFader;

        /// <summary>
        /// Shared easing curve: it maps normalised time (0 to 1) to alpha in every fade below,
        /// while scale, size and position use plain linear interpolation.
        /// </summary>
        [SerializeField] private AnimationCurve elementsTransition;

        [SerializeField] private RectTransform rulerVerticalLine;
        [SerializeField] private RectTransform rulerHorizontalLine;
        [SerializeField] private RectTransform rulerText;
        [SerializeField] private TextMeshProUGUI brickLengthBubbleText;
        /// <summary>
        /// Only read back through GetMaxEntirePanelSize; nothing in this class limits a width by
        /// it.
        /// </summary>
        [SerializeField] private float maxEntirePanelSize;

        [SerializeField] private TextMeshProUGUI unitsText;
        [SerializeField] private Image unitsIconImage;
        /// <summary>
        /// Index 0 is the icon for centimetres and inches and index 1 is the LEGO icon, so the list
        /// needs at least two entries.
        /// </summary>
        [SerializeField] private List<Sprite> unitsIconImages = new List<Sprite>();
        /// <summary>
        /// Template that is cloned once per LEGO unit in SetupRuler; each clone needs a CanvasGroup
        /// and a TextMeshProUGUI on its first child.
        /// </summary>
        [SerializeField] private GameObject rulerBrickBlueprint;
        [SerializeField] private RectTransform unitSelector;
        [SerializeField] private RectTransform rulerBrickGreenSizeMetric;

        /// <summary>
        /// Owns every clone made by SetupRuler: LEGO ruler pieces in LEGO mode, or tick lines in
        /// centimetre and inch mode; DeleteRuler destroys and empties it.
        /// </summary>
        List<GameObject> _rulerLines = new List<GameObject>();
        /// <summary>
        /// Holds only the number labels made for centimetre and inch ticks; LEGO pieces carry their
        /// numbers as children instead.
        /// </summary>
        List<GameObject> _rulerNumbers = new List<GameObject>();

        CanvasGroup _sizePanelCanvasGroup;
        CanvasGroup _brickLengthBubbleCanvasGroup;
        CanvasGroup _checkmarkPanelCanvasGroup;
        CanvasGroup _scalePanelCanvasGroup;
        CanvasGroup _metricGreenRulerCanvasGroup;
        CanvasGroup _unitSelectorCanvasGroup;
        CanvasGroup _metricBrickGreenRulerCanvasGroup;
        AlignmentBrickImage _alignmentBrickImage;
        RectTransform _layoutElementRectTransform;
        public GameObject LengthPanel => sizePanel;

        /// <summary>
        /// The declaration order is also the order AlignmentUnitSelector cycles through, with Lego
        /// wrapping back to Centimeters.
        /// </summary>
        public enum MetricUnits
        {
            Centimeters,
            Inches,
            Lego
        }
        /// <summary>
        /// Every serialized RectTransform used here needs a CanvasGroup; GetComponent returns null
        /// for a missing one and the later alpha writes would throw.
        /// </summary>
        private void Awake()
        {
            _sizePanelCanvasGroup = sizePanel.GetComponent<CanvasGroup>();
            _brickLengthBubbleCanvasGroup = brickLengthBubble.GetComponent<CanvasGroup>();
            _checkmarkPanelCanvasGroup = checkmarkPanel.GetComponent<CanvasGroup>();
            _scalePanelCanvasGroup = scalePanel.GetComponent<CanvasGroup>();
            _metricGreenRulerCanvasGroup = rulerGreenSizeMetric.GetComponent<CanvasGroup>();
            _metricBrickGreenRulerCanvasGroup = rulerBrickGreenSizeMetric.GetComponent<CanvasGroup>();
            _layoutElementRectTransform = GetComponent<RectTransform>();
            _alignmentBrickImage = brickImage.GetComponent<AlignmentBrickImage>();
            _unitSelectorCanvasGroup = unitSelector.GetComponent<CanvasGroup>();// canvas group
        }
        /// <summary>
        /// Each yield return on a nested coroutine waits until it finishes, so the steps play
        /// strictly one after another: 0.25 s each for the size panel and unit selector, 0.1 s per
        /// LEGO piece, 0.5 s for the green metric, then 0.25 s each for bubble, checkmark and scale
        /// panel.
        /// </summary>
        public IEnumerator ShowAlignmentElements()
        {
            float animTime = 0.25f;

            yield return FadeInCanvasGroupAndScale(_sizePanelCanvasGroup, elementsTransition, animTime);

            yield return FadeInCanvasGroupAndScale(_unitSelectorCanvasGroup, elementsTransition, animTime);

            // In LEGO mode the pieces were created with alpha 0 by SetupRuler, so they stay
            // invisible unless this step fades them in.
            if (AlignmentElementsController.Instance.CurrentMetricUnits == MetricUnits.Lego)
            {
                yield return LegoBrickRulerAnimation();
            }

            // The fade lasts 0.375 s and the resize 0.5 s; the method runs for the longer of the
            // two.
            yield return FadeInCanvasGreenMetricResize(elementsTransition, animTime * 1.5f, 0.5f);

            yield return FadeInCanvasBrickLengthAndMoveUp(elementsTransition, animTime);

            yield return FadeInCanvasGroupAndScale(_checkmarkPanelCanvasGroup, elementsTransition, animTime);

            yield return FadeInCanvasGroupAndScale(_scalePanelCanvasGroup, elementsTransition, animTime);
        }
        public AlignmentBrickImage GetBrickImage()
        {
            return _alignmentBrickImage;
        }
        /// <summary>
        /// Sets the same end values as the coroutines (alpha 1, scale 1, full brick width, bubble
        /// at y 0); the unit selector and LEGO ruler pieces keep whatever alpha SetupRuler gave
        /// them.
        /// </summary>
        public void InstantShowAllAnimatedElements()
        {
            _sizePanelCanvasGroup.alpha = 1;
            _sizePanelCanvasGroup.transform.localScale = Vector3.one;

            _metricGreenRulerCanvasGroup.alpha = 1;
            _metricBrickGreenRulerCanvasGroup.alpha = 1;
            // The green metric width equals the brick's displayed width, its sizeDelta.x times its
            // local x scale, e.g. 400 × 0.5 = 200.
            rulerGreenSizeMetric.sizeDelta = new Vector2(brickImage.sizeDelta.x * brickImage.localScale.x, rulerGreenSizeMetric.sizeDelta.y);
            rulerBrickGreenSizeMetric.sizeDelta = new Vector2(brickImage.sizeDelta.x * brickImage.localScale.x, rulerBrickGreenSizeMetric.sizeDelta.y);

            Vector2 beforePosBrick = new Vector2(brickLengthBubble.anchoredPosition.x, 0);
            _brickLengthBubbleCanvasGroup.alpha = 1;
            brickLengthBubble.anchoredPosition = beforePosBrick;

            _checkmarkPanelCanvasGroup.alpha = 1;
            _checkmarkPanelCanvasGroup.transform.localScale = Vector3.one;

            _scalePanelCanvasGroup.alpha = 1;
            _scalePanelCanvasGroup.transform.localScale = Vector3.one;
        }
        /// <summary>
        /// Alpha follows the curve on elapsed time from Time.deltaTime, one step per frame; if
        /// animationTime is 0 the loop is skipped and alpha is set to 1 at once.
        /// </summary>
        IEnumerator FadeInCanvasGroup(CanvasGroup canvas, AnimationCurve animationCurve, float animationTime)
        {
            float startValueFade = 0;
            float endValueFade = 1;

            float elapsedTime = 0f;
            // The last pass can end with t just under 1, so the assignment after the loop makes
            // sure the final alpha is exactly 1.
            while (elapsedTime < animationTime)
            {
                float t = elapsedTime / animationTime;

                canvas.alpha = Mathf.LerpUnclamped(startValueFade, endValueFade, animationCurve.Evaluate(t));
                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            canvas.alpha = endValueFade;
        }
        /// <summary>
        /// Scale grows from 0.1 to 1 on linear time while alpha follows the curve; both are set to
        /// their end values after the loop so the result does not depend on frame timing.
        /// </summary>
        IEnumerator FadeInCanvasGroupAndScale(CanvasGroup canvas, AnimationCurve animationCurve, float animationTime)
        {
            float startValueFade = 0;
            float endValueFade = 1;

            Vector3 startScale = Vector3.one * 0.1f;
            Vector3 endScale = Vector3.one;

            float elapsedTime = 0f;
            while (elapsedTime < animationTime)
            {
                float t = elapsedTime / animationTime;
                canvas.transform.localScale = Vector3.Lerp(startScale, endScale, t);
                canvas.alpha = Mathf.LerpUnclamped(startValueFade, endValueFade, animationCurve.Evaluate(t));
                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            canvas.alpha = endValueFade;
            canvas.transform.localScale = endScale;
        }
        /// <summary>
        /// Animates only the ruler for the current unit (the LEGO one in LEGO mode, the plain one
        /// otherwise), but after the loop it sets both rulers to full alpha and brick width.
        /// </summary>
        IEnumerator FadeInCanvasGreenMetricResize(AnimationCurve animationCurve, float animationTimeFadeIn, float animationTimeResize)
        {
            RectTransform rulerToAnimate = rulerBrickGreenSizeMetric;

            if (AlignmentElementsController.Instance.CurrentMetricUnits != MetricUnits.Lego)
            {
                rulerToAnimate = rulerGreenSizeMetric;
            }

            CanvasGroup rulerGreenToAnimateCanvas = rulerToAnimate.GetComponent<CanvasGroup>();

            float startValueFade = 0;
            float endValueFade = 1;

            Vector2 startSize = rulerToAnimate.sizeDelta;
            Vector2 endSize = new Vector2(brickImage.sizeDelta.x * brickImage.localScale.x, rulerToAnimate.sizeDelta.y);

            float elapsedTime = 0f;
            // Loops until the longer duration; Vector3.Lerp clamps tResize at 1, so once the
            // resize time is over the width stays at the brick width while the fade runs on.
            while (elapsedTime < (animationTimeResize > animationTimeFadeIn ? animationTimeResize : animationTimeFadeIn))
            {
                float tResize = elapsedTime / animationTimeResize;
                float tFadeIn = elapsedTime / animationTimeFadeIn;

                // The Vector2 sizes are widened to Vector3 for Lerp and narrowed back on
                // assignment, so z plays no part.
                rulerToAnimate.sizeDelta = Vector3.Lerp(startSize, endSize, tResize);
                rulerGreenToAnimateCanvas.alpha = Mathf.LerpUnclamped(startValueFade, endValueFade, animationCurve.Evaluate(tFadeIn));
                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            _metricGreenRulerCanvasGroup.alpha = endValueFade;
            _metricBrickGreenRulerCanvasGroup.alpha = endValueFade;
            rulerGreenSizeMetric.sizeDelta = new Vector2(brickImage.sizeDelta.x * brickImage.localScale.x, rulerGreenSizeMetric.sizeDelta.y);
            rulerBrickGreenSizeMetric.sizeDelta = new Vector2(brickImage.sizeDelta.x * brickImage.localScale.x, rulerBrickGreenSizeMetric.sizeDelta.y);
        }
        /// <summary>
        /// The bubble rises 35 units from y -35 to y 0 while fading in; x stays wherever
        /// PositionBrickBubble put it.
        /// </summary>
        IEnumerator FadeInCanvasBrickLengthAndMoveUp(AnimationCurve animationCurve, float animationTime)
        {
            float startValueFade = 0;
            float endValueFade = 1;

            Vector2 startPos = new Vector2(brickLengthBubble.anchoredPosition.x, -35);
            Vector2 endPos = new Vector2(brickLengthBubble.anchoredPosition.x, 0);

            float elapsedTime = 0f;
            while (elapsedTime < animationTime)
            {
                float t = elapsedTime / animationTime;
                brickLengthBubble.anchoredPosition = Vector3.Lerp(startPos, endPos, t);
                _brickLengthBubbleCanvasGroup.alpha = Mathf.LerpUnclamped(startValueFade, endValueFade, animationCurve.Evaluate(t));
                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            _brickLengthBubbleCanvasGroup.alpha = endValueFade;
            brickLengthBubble.anchoredPosition = endPos;
        }
        /// <summary>
        /// Destroy takes effect at the end of the frame, but the lists are cleared at once so a
        /// rebuild in the same frame starts from empty lists.
        /// </summary>
        public void DeleteRuler()
        {
            for (int i = 0; i < _rulerLines.Count; i++)
            {
                Destroy(_rulerLines[i]);
            }
            _rulerLines.Clear();
            for (int i = 0; i < _rulerNumbers.Count; i++)
            {
                Destroy(_rulerNumbers[i]);
            }
            _rulerNumbers.Clear();
        }
        /// <summary>
        /// Fades the LEGO pieces in order, 0.1 s each, so 9 pieces take about 0.9 s; each element
        /// of _rulerLines must have a CanvasGroup.
        /// </summary>
        IEnumerator LegoBrickRulerAnimation()
        {
            for (int i = 0; i < _rulerLines.Count; i++)
            {
                yield return FadeInCanvasGroup(_rulerLines[i].GetComponent<CanvasGroup>(), elementsTransition, 0.1f);
            }
        }

        public void SetupRuler(float legoSize, bool initialSetup = true)
        {
            // Delete old ruler pieces
            DeleteRuler();

            // On the first setup the selector starts hidden so ShowAlignmentElements can fade it
            // in; on later rebuilds it stays visible.
            _unitSelectorCanvasGroup.alpha = initialSetup ? 0 : 1;

            // Create the LEGO ruler
            if (AlignmentElementsController.Instance.CurrentMetricUnits == MetricUnits.Lego)
            {
                // Convert decimals to whole numbers
                int reapeatX = Mathf.FloorToInt(legoSize);
                if (legoSize % 10 != 0)
                {
                    reapeatX += 1;
                }
                // Clamp the min and max values
                int reapeatXClamp = Mathf.Clamp(reapeatX, 6, 32);

                // Get the width of the brick to know how to distribute the ruler modules
                float brickWidth = brickImage.sizeDelta.x * brickImage.transform.localScale.x / legoSize;

                // Cache the last vertical ruler lines
                RectTransform rulerPiece = null;

                // Change the parent to get the data from the right location 
                RectTransform blueprintRect = rulerBrickBlueprint.GetComponent<RectTransform>();
                // Under the brick's parent the blueprint can take the brick's anchored x directly;
                // SetParent keeps the world position by default, so moving it back converts that x
                // into the original parent's space.
                Transform originalParent = blueprintRect.transform.parent;
                blueprintRect.transform.SetParent(brickImage.transform.parent);
                blueprintRect.anchoredPosition = new Vector2(brickImage.anchoredPosition.x, blueprintRect.anchoredPosition.y);
                blueprintRect.transform.SetParent(originalParent);
                // y is reset to 0 only after the blueprint is back under its own parent, so it
                // refers to that parent.
                blueprintRect.anchoredPosition = new Vector2(blueprintRect.anchoredPosition.x, 0);

                // Create each of the ruler pieces
                for (int i = 0; i < reapeatXClamp; i++)
                {
                    // Instantiate the ruler piece
                    GameObject rulerPieceGO = Instantiate(rulerBrickBlueprint, rulerMaskFader.transform);

                    // The clamp allows no fewer than six passes, so after the loop rulerPiece
                    // holds the last piece created.
                    rulerPiece = rulerPieceGO.GetComponent<RectTransform>();

                    rulerPieceGO.SetActive(true);

                    rulerPieceGO.GetComponent<CanvasGroup>().alpha = initialSetup ? 0 : 1;

                    // Reposition that ruler piece
                    int padding = 2;
                    // Each piece is one unit wide less a 2-unit gap: with a brick 400 wide at
                    // scale 1 and legoSize 8, brickWidth is 50, pieces are 48 wide and start at
                    // blueprint x + 50·i.
                    rulerPiece.sizeDelta = new Vector2(brickWidth - padding, rulerPiece.sizeDelta.y);
                    rulerPiece.anchoredPosition = new Vector2(blueprintRect.anchoredPosition.x + (rulerPiece.sizeDelta.x + padding) * i, blueprintRect.anchoredPosition.y);

                    RectTransform rulerNumberRect = rulerPieceGO.transform.GetChild(0).GetComponent<RectTransform>();
                    rulerNumberRect.GetComponent<TextMeshProUGUI>().text = (i + 1).ToString();
                    // The number is moved down by the piece width, so it sits below the piece
                    // however wide the piece is.
                    rulerNumberRect.anchoredPosition = new Vector2(rulerNumberRect.anchoredPosition.x, -rulerPiece.sizeDelta.x);

                    _rulerLines.Add(rulerPieceGO);
                }

                // Reposition the main panel to always be on screen
                float panelXSizeTotal = rulerPiece.sizeDelta.y + GetComponent<RectTransform>().sizeDelta.y;
                // If the piece height plus this element's height is more than half the screen
                // height plus 120, the parent is moved up by half the excess: with Screen.height
                // 1000 and a total of 700, 700 > 620, so y becomes (700 − 500 + 120) / 2 = 160.
                if (rulerPiece != null && panelXSizeTotal > Screen.height / 2 + 120)
                {
                    transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, (panelXSizeTotal - Screen.height / 2f + 120f) / 2f);
                }
                else
                {
                    transform.parent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                }

                // reposition the metric text for Lego mode
                rulerBrickGreenSizeMetric.transform.SetParent(rulerMaskFader.transform);
                // The same reparenting step as for the blueprint: set x in the mask's space, then
                // move the metric under the unit selector, keeping its world position.
                rulerBrickGreenSizeMetric.anchoredPosition = new Vector2(blueprintRect.anchoredPosition.x, 14);
                rulerBrickGreenSizeMetric.transform.SetParent(unitSelector);

                // Sets the same value as the earlier assignment.
                _unitSelectorCanvasGroup.alpha = initialSetup ? 0 : 1;
            }
            // The other modes (cm, inches )
            else
            {
                // Force canvas update to that the anchored positions reflect the current position
                Canvas.ForceUpdateCanvases();

                // ForceUpdateCanvases above makes the layout current first, so the anchored
                // positions read from here on are up to date.
                AlignmentBrickImage alignImage = brickImage.GetComponent<AlignmentBrickImage>();

                // Reposition the ruler vertical line
                rulerVerticalLine.anchoredPosition = new Vector2(brickImage.anchoredPosition.x + rulerVerticalLine.sizeDelta.x, rulerVerticalLine.anchoredPosition.y);

                // Reposition the ruler text
                rulerText.anchoredPosition = new Vector2(brickImage.anchoredPosition.x + rulerVerticalLine.sizeDelta.x, rulerText.anchoredPosition.y);

                // Resize the horizontal line to always be full length
                rulerHorizontalLine.sizeDelta = new Vector2(_layoutElementRectTransform.sizeDelta.x * transform.localScale.x, rulerHorizontalLine.sizeDelta.y);

                // Reposition the horizontal line to be at the left hand side of the brick image
                rulerHorizontalLine.anchoredPosition = new Vector2(rulerVerticalLine.anchoredPosition.x - rulerVerticalLine.sizeDelta.x / 2, rulerHorizontalLine.anchoredPosition.y);

                // Brick/centimeter unit size
                float oneCmInLego = (alignImage.LegoSize * 8f) / 10f;
                // Brick/inches unit size
                float oneInchInLego = (alignImage.LegoSize * 3.14961f) / 10f;


                // Ruler width for lego base
                float legoDist = brickImage.sizeDelta.x * brickImage.transform.localScale.x / oneCmInLego;
                // Ruler width for inches
                float inchesDist = brickImage.sizeDelta.x * brickImage.transform.localScale.x / oneInchInLego;

                // A lower limit of 5 keeps the half-unit step positive, so the tick loops below
                // always end.
                if (inchesDist <= 5)
                {
                    inchesDist = 5;
                }
                if (legoDist <= 5)
                {
                    legoDist = 5;
                }

                float rulerContainerWidth = _layoutElementRectTransform.sizeDelta.x * transform.localScale.x;

                // Ticks go every half unit, starting half a unit from the brick's left edge and
                // stopping before the container width: 62.5 per cm in a 500-wide container gives
                // ticks at 31.25, 62.5 … 468.75, 15 in all.
                if (AlignmentElementsController.Instance.CurrentMetricUnits == MetricUnits.Inches)
                {
                    int index = 0;
                    for (float i = inchesDist / 2; i < rulerContainerWidth; i += inchesDist / 2)
                    {
                        _rulerLines.Add(InstantiateRulerLineTextPiece(index, i));
                        index++;
                    }
                }
                if (AlignmentElementsController.Instance.CurrentMetricUnits == MetricUnits.Centimeters)
                {
                    int index = 0;
                    for (float i = legoDist / 2; i < rulerContainerWidth; i += legoDist / 2)
                    {
                        _rulerLines.Add(InstantiateRulerLineTextPiece(index, i));
                        index++;
                    }
                }

                // Resize the ruler masker to only show the ruler and not beyond it
                RectTransform maskerRect = rulerMaskFader.GetComponent<RectTransform>();
                // The mask is widened to the layout width plus the scale panel width, and its
                // softness equals that width.
                maskerRect.sizeDelta = new Vector2(_layoutElementRectTransform.sizeDelta.x + scalePanel.sizeDelta.x, maskerRect.sizeDelta.y);
                // RectMask2D padding is left, bottom, right, top; the negative values enlarge the
                // visible area 3000 to the left and 100 to the right.
                rulerMaskFader.padding = new Vector4(-3000, 0, -100, 0);
                rulerMaskFader.softness = new Vector2Int(Mathf.RoundToInt(maskerRect.sizeDelta.x), 0);
            }
        }
        /// <summary>
        /// i is the tick offset from the brick's left edge; index decides the tick type, with even
        /// indices for half units and odd ones for whole units.
        /// </summary>
        public GameObject InstantiateRulerLineTextPiece(int index, float i)
        {
            RectTransform rulerVerticalLineRectTransform = rulerVerticalLine;

            GameObject rulerVerticalLineGO = Instantiate(rulerVerticalLine.gameObject, rulerMaskFader.transform);
            rulerVerticalLineGO.SetActive(true);
            RectTransform rulerLine = rulerVerticalLineGO.GetComponent<RectTransform>();
            if (index % 2 == 0)
            {
                // Half-unit ticks are half as tall as the template line and get no label.
                rulerLine.sizeDelta = new Vector2(rulerLine.sizeDelta.x, rulerVerticalLineRectTransform.sizeDelta.y / 2);
            }
            else
            {
                GameObject rulerText = Instantiate(this.rulerText.gameObject, rulerMaskFader.transform);
                rulerText.SetActive(true);
                rulerText.GetComponent<RectTransform>().anchoredPosition = new Vector2(brickImage.anchoredPosition.x + i + rulerVerticalLineRectTransform.sizeDelta.x, this.rulerText.anchoredPosition.y);
                _rulerNumbers.Add(rulerText);
                // The index is odd here, so (index + 1) / 2 is an exact integer: index 1 labels 1,
                // index 3 labels 2, each at a whole unit.
                rulerText.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = Mathf.RoundToInt((index + 1) / 2).ToString();
            }
            // Tick and label use the same x as the template line, brick x plus the line width,
            // shifted by i.
            rulerLine.anchoredPosition = new Vector2(brickImage.anchoredPosition.x + i + rulerVerticalLineRectTransform.sizeDelta.x, rulerVerticalLineRectTransform.anchoredPosition.y);
            return rulerVerticalLineGO;
        }
        public Vector2 GetRulerContainerSizeTransformed()
        {
            // Half of the mask's size times its local scale: sizeDelta (800, 100) at scale 0.5
            // gives (200, 25).
            return rulerMaskFader.GetComponent<RectTransform>().sizeDelta * (Vector2)rulerMaskFader.transform.localScale / 2f;
        }
        public void PositionBrickBubble()
        {
            float brickImageWidth = brickImage.sizeDelta.x * brickImage.localScale.x;
            // Places the bubble right after the brick: size panel width plus the brick's scaled
            // width, with y reset to 0.
            brickLengthBubble.anchoredPosition = new Vector2(sizePanel.GetComponent<RectTransform>().sizeDelta.x + brickImageWidth, 0);
        }
        public void SetBrickBubbleTextSize(float legoSizeUnits)
        {
            // First switches on every centimetre and inch element and hides the LEGO metric; the
            // LEGO branch below reverses this.
            rulerBrickGreenSizeMetric.gameObject.SetActive(false);

            brickLengthBubble.gameObject.SetActive(true);
            rulerGreenSizeMetric.gameObject.SetActive(true);

            rulerVerticalLine.gameObject.SetActive(true);
            rulerHorizontalLine.gameObject.SetActive(true);
            rulerText.gameObject.SetActive(true);
            if (AlignmentElementsController.Instance.CurrentMetricUnits == MetricUnits.Inches)
            {
                // Converts units to inches: 10 units × 3.14961 / 10 = 3.15, shown as "3.1 inches";
                // in centimetres 10 × 8 / 10 gives "8.0 cm".
                legoSizeUnits = legoSizeUnits * 3.14961f / 10f;
                brickLengthBubbleText.text = legoSizeUnits.ToString("0.0") + " inches";
                unitsText.text = "inches";
                unitsIconImage.sprite = unitsIconImages[0];
            }
            if (AlignmentElementsController.Instance.CurrentMetricUnits == MetricUnits.Centimeters)
            {
                legoSizeUnits = legoSizeUnits * 8f / 10f;
                brickLengthBubbleText.text = legoSizeUnits.ToString("0.0") + " cm";
                unitsText.text = "cm";
                unitsIconImage.sprite = unitsIconImages[0];
            }
            // LEGO mode leaves the bubble text as it was, because the bubble itself is hidden.
            if (AlignmentElementsController.Instance.CurrentMetricUnits == MetricUnits.Lego)
            {
                unitsIconImage.sprite = unitsIconImages[1];
                unitsText.text = "LEGO";

                brickLengthBubble.gameObject.SetActive(false);
                rulerGreenSizeMetric.gameObject.SetActive(false);

                rulerVerticalLine.gameObject.SetActive(false);
                rulerHorizontalLine.gameObject.SetActive(false);
                rulerText.gameObject.SetActive(false);

                rulerBrickGreenSizeMetric.gameObject.SetActive(true);
            }
        }
        public float GetMaxEntirePanelSize()
        {
            return maxEntirePanelSize;
        }
        public float GetEntirePanelWidth()
        {
            return _layoutElementRectTransform.sizeDelta.x;
        }
        public void AddToEntirePanelWidth(float val)
        {
            // Mathf.Abs makes any input grow the width: adding −20 adds 20, and
            // SetEntirePanelWidth(−300) sets 300.
            _layoutElementRectTransform.sizeDelta = new Vector2(_layoutElementRectTransform.sizeDelta.x + Mathf.Abs(val), _layoutElementRectTransform.sizeDelta.y);
        }
        public void SetEntirePanelWidth(float val)
        {
            _layoutElementRectTransform.sizeDelta = new Vector2(Mathf.Abs(val), _layoutElementRectTransform.sizeDelta.y);
        }

        // Functions for position the ruler
        // Call the one you need
        public float GetLeftPanelToBrickWidth()
        {
            // Forces a layout pass so the anchored x matches the current frame, then adds the size
            // panel width.
            Canvas.ForceUpdateCanvases();
            return _layoutElementRectTransform.anchoredPosition.x + sizePanel.GetComponent<RectTransform>().sizeDelta.x;
        }
        public float GetScalePanelWidth()
        {
            return scalePanel.sizeDelta.x + scalePanel.anchoredPosition.x;
        }
        public float GetLeftPanelToScreenWidth()
        {
            Canvas.ForceUpdateCanvases();
            return _layoutElementRectTransform.anchoredPosition.x;
        }
        public float GetRightPanelToBrickWidth()
        {
            // The checkmark panel's offset counts by its size whatever its sign, plus its width
            // and this element's x.
            return Mathf.Abs(checkmarkPanel.anchoredPosition.x) + checkmarkPanel.sizeDelta.x + _layoutElementRectTransform.anchoredPosition.x;
        }

        public void SetLegoLength(string length)
        {
            lengthIndicatorText.text = length;
        }

        public void HideScalePanel()
        {
            scalePanel.gameObject.SetActive(false);
        }
    }
}
