/*
 * Shows a multibuild as a grid of copies of one snapshot of the current bricks, and slides a count
 * label in and out. A caller runs CreateBuildImages, which sets the grid's rows and columns,
 * captures and crops a snapshot, and spawns one image plus one empty layout slot per copy.
 * EntryAnimation then shrinks the copies to fit and spreads them from one spot into
 * GridLayoutGroup slots, ExitAnimation reverses that, and CleanUp destroys the objects and the
 * snapshot. Separately, player step hooks and the animated-transition message slide the index
 * label, with _isMultibuilTextdUp holding the last requested direction.
 */
using System.Collections;
using System.Collections.Generic;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using static LEGO.ModelSDK.RenderingCamera;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace LEGO.DBIX
{
    public class MultiBuildAnimationController : MonoBehaviour, IDbixMessageReceiver
    {
        /// <summary>
        /// Instantiated once per copy; it must carry a MultiBuildImage component, since
        /// CreateBuildImages fetches one from each instance with GetComponent.
        /// </summary>
        [SerializeField] private GameObject buildImagePrefab;
        [SerializeField] private GameObject containerObject;
        /// <summary>
        /// Used only to compute targets: empty RectTransforms are parented under this grid, and
        /// after one frame of layout their anchoredPositions become the images' destinations.
        /// </summary>
        [SerializeField] private GridLayoutGroup layoutBlueprint;
        /// <summary>
        /// The slides move this label's parent RectTransform; the label itself only gets its text
        /// and font size changed.
        /// </summary>
        [SerializeField] private TextMeshProUGUI multiplier;
        /// <summary>
        /// Slide duration for the entry and exit sequences; the step-driven show and hide use a
        /// fixed 0.1 seconds instead.
        /// </summary>
        [SerializeField] private float multiplierAnimTime = 0.7f;

        /// <summary>
        /// Font size bounds that Utils.Remap maps screen height onto in MultiplierAnimateDown.
        /// </summary>
        [SerializeField] private float minTextSize = 60f;
        [SerializeField] private float maxTextSize = 110f;

        /// <summary>
        /// Screen-height input range for every Remap in the label slides.
        /// </summary>
        [SerializeField] private float minVerticalResolution = 640f;
        [SerializeField] private float maxVerticalResolution = 2160f;
        /// <summary>
        /// Applied on top of the remapped font size when Utils.IsTablet() returns true, e.g. 110
        /// becomes 77.
        /// </summary>
        [SerializeField] private float fontSizeMultiplierTablet = 0.7f;

        //animation cureves
        [SerializeField] private AnimationCurve easeOutBounce = new AnimationCurve();
        [SerializeField] private AnimationCurve easeInBounce = new AnimationCurve();
        /// <summary>
        /// Evaluated with elapsed/time in AnimateRowsToGrid and fed to LerpUnclamped, so curve
        /// values above 1 carry images past their grid slot.
        /// </summary>
        [SerializeField] private AnimationCurve easeOutElastic = new AnimationCurve();
        [SerializeField] private AnimationCurve easeInElastic = new AnimationCurve();
        /// <summary>
        /// Shared by both scale coroutines, run from start to end on entry and with the ends
        /// swapped on exit.
        /// </summary>
        [SerializeField] private AnimationCurve easeInBack = new AnimationCurve();
        [SerializeField] private AnimationCurve easeOutBack = new AnimationCurve();

        /// <summary>
        /// Index 0 is the reference for cell size, scale and offset, and is the only copy never
        /// faded. CleanUp indexes this list and _layoutPositions with the same i, so both must grow
        /// together, as CreateBuildImages does.
        /// </summary>
        private readonly List<MultiBuildImage> _buildImagesList = new List<MultiBuildImage>();

        private List<RectTransform> _layoutPositions = new List<RectTransform>();

        /// <summary>
        /// Grid shape set by CreateBuildImages and read by both scale coroutines and
        /// AnimateRowsToGrid.
        /// </summary>
        private int _columnCount;
        private int _rowCount;

        /// <summary>
        /// Root whose transform TakeSnapshot renders; found by name in CreateBuildImages.
        /// </summary>
        private GameObject _bricksOnScreen;

        /// <summary>
        /// One sprite shared by every copy; CleanUp destroys both the sprite and its texture.
        /// </summary>
        private Sprite _snapshotSprite;
        /// <summary>
        /// x and y hold the crop's offset from the full snapshot's centre, width and height the
        /// sprite size; MultiBuildImage.SetBuildImage consumes it.
        /// </summary>
        private Rect _snapshotPosInfo;

        /// <summary>
        /// Starts true, so a first request to go up does nothing; only a change of direction starts
        /// a coroutine.
        /// </summary>
        private bool _isMultibuilTextdUp = true;
        /// <summary>
        /// Kept so a new slide can stop the running one instead of both writing the same position
        /// each frame.
        /// </summary>
        private Coroutine _coMultiplierAnimation;

        /// <summary>
        /// The first instance to wake claims this; later instances leave it unchanged.
        /// </summary>
        private static MultiBuildAnimationController _instance;

        public static MultiBuildAnimationController Instance
        {
            get => _instance;
            private set { }
        }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        private void RegisterPlayerEvents()
        {
            DbixApplication.Instance.PlayerSetupFinishedEvent += PlayerSetupFinishedCallback;
            DbixApplication.Instance.ExitPlayerEvent += ExitPlayerCallback;
        }

        private void UnregisterPlayerEvents()
        {
            DbixApplication.Instance.PlayerSetupFinishedEvent -= PlayerSetupFinishedCallback;
            DbixApplication.Instance.ExitPlayerEvent -= ExitPlayerCallback;
        }

        private void RegisterForMessages(bool on)
        {
            if (on)
            {
                DbixMessageManager.Instance.Register(this, DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_STARTED);
            }
            else
            {
                DbixMessageManager.Instance.Unregister(this, DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_STARTED);
            }
        }

        // Start is called before the first frame update
        private void Start()
        {
            // Removing first keeps a repeated Start from adding the handlers twice; removing a
            // handler an event does not hold has no effect.
            UnregisterPlayerEvents();
            RegisterPlayerEvents();
            RegisterForMessages(true);
        }

        private void OnDestroy()
        {
            UnregisterPlayerEvents();
            RegisterForMessages(false);
        }

        /// <summary>
        /// The player exists only once setup is done, so step hooks attach here:
        /// PreprocessStepEvent hides the label before a step, PostStepEvent shows it after.
        /// </summary>
        private void PlayerSetupFinishedCallback(PathInfo pathInfo)
        {
            DbixApplication.Instance.Player.PreprocessStepEvent += HideMultibuildIndex;
            DbixApplication.Instance.Player.PostStepEvent += ShowMultibuildIndex;
        }

        private void ExitPlayerCallback()
        {
            DbixApplication.Instance.Player.PreprocessStepEvent -= HideMultibuildIndex;
            DbixApplication.Instance.Player.PostStepEvent -= ShowMultibuildIndex;
            // Time 0 makes the slide's loop skip, so the label jumps straight to its hidden
            // position.
            StartMultiplierAnimation(true, 0f);
        }

        /// <summary>
        /// Affects only visibility; the slide state in _isMultibuilTextdUp is untouched.
        /// </summary>
        public void ToggleText(bool on)
        {
            multiplier.enabled = on;
        }

        /// <summary>
        /// Only when a step enters a different sub-build that is a multibuild does the label show
        /// "index/total", e.g. MultibuildIndex 0 and Multiplier 3 give "1/3".
        /// </summary>
        private void ShowMultibuildIndex(StepTransition stepTransition)
        {
            float animationTime = 0.1f;

            if (!stepTransition.IsSameSubBuild && stepTransition.to.Parent.IsMultibuild)
            {
                SetMultiplierText(
                    string.Format("{0}/{1}",
                        stepTransition.to.Parent.MultibuildIndex + 1,
                        stepTransition.to.Parent.Multiplier));
                StartMultiplierAnimation(false, animationTime);
            }
        }

        /// <summary>
        /// Called before a step and from OnMessageReceived; slides the label up only when leaving a
        /// multibuild parent for a different sub-build.
        /// </summary>
        private void HideMultibuildIndex(StepTransition stepTransition)
        {
            float animationTime = 0.1f;

            if (!stepTransition.IsSameSubBuild && stepTransition.from.Parent != null &&
                stepTransition.from.Parent.IsMultibuild)
            {
                StartMultiplierAnimation(true, animationTime);
            }
        }

        /// <summary>
        /// up true slides to the hidden y of 220, false slides into view. Requests matching the
        /// current state are ignored, so repeated steps do not restart a slide.
        /// </summary>
        private void StartMultiplierAnimation(bool up, float time)
        {
            if (up != _isMultibuilTextdUp)
            {
                if (_coMultiplierAnimation != null)
                {
                    StopCoroutine(_coMultiplierAnimation);
                }

                _coMultiplierAnimation =
                    up ? StartCoroutine(MultiplierAnimateUp(time)) : StartCoroutine(MultiplierAnimateDown(time));

                // The state flips when the coroutine starts, so a reversal mid-slide stops the old
                // coroutine and the new one begins from its own fixed start point.
                _isMultibuilTextdUp = up;
            }
        }

        public void SetMultiplierText(string text)
        {
            multiplier.SetText(text);
        }

        /// <summary>
        /// Sets font size first, then slides the label's parent from y 220 to a y remapped from
        /// screen height onto -150..-270.
        /// </summary>
        public IEnumerator MultiplierAnimateDown(float time)
        {
            float elapsedTime = 0f;
            Vector2 startingPos = new Vector2(0, 220f);
            Vector2 endPos =
                new Vector2(0,
                    Utils.Remap(Screen.height, minVerticalResolution, maxVerticalResolution, -150f, -270f));

            multiplier.fontSize = Utils.Remap(Screen.height, minVerticalResolution, maxVerticalResolution, minTextSize,
                                      maxTextSize) *
                                  (Utils.IsTablet() ? fontSizeMultiplierTablet : 1f);

            // Progress is linear in elapsed/time; WaitForEndOfFrame yields once per frame, and
            // time 0 skips the loop entirely.
            while (elapsedTime < time)
            {
                multiplier.transform.parent.GetComponent<RectTransform>().anchoredPosition =
                    Vector2.Lerp(startingPos, endPos, elapsedTime / time);
                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // The last loop pass stops short of t = 1, so the end position is written explicitly.
            multiplier.transform.parent.GetComponent<RectTransform>().anchoredPosition = endPos;
        }

        /// <summary>
        /// Its start y is remapped onto -140..-250, not the -150..-270 the down slide ends at; font
        /// size is left as it is.
        /// </summary>
        public IEnumerator MultiplierAnimateUp(float time)
        {
            float elapsedTime = 0f;
            Vector2 startingPos = new Vector2(0, 220f);
            Vector2 endPos =
                new Vector2(0,
                    Utils.Remap(Screen.height, minVerticalResolution, maxVerticalResolution, -140f, -250f));

            while (elapsedTime < time)
            {
                multiplier.transform.parent.GetComponent<RectTransform>().anchoredPosition =
                    Vector2.Lerp(endPos, startingPos, elapsedTime / time);
                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            multiplier.transform.parent.GetComponent<RectTransform>().anchoredPosition = startingPos;
        }

        /// <summary>
        /// Scaling finishes first; then the label shows the count and its slide runs in parallel
        /// with the grid spread, which this coroutine waits for.
        /// </summary>
        public IEnumerator EntryAnimation(int numberCount, float time)
        {
            //start image scaling
            yield return StartCoroutine(AnimateScaleImages(time));
            // Shows e.g. "4x" for 4 copies.
            multiplier.SetText(string.Format("{0}x", numberCount.ToString()));

            // When IsFourPlusSku() is true the label keeps its position while the images still
            // animate.
            if (!DbixApplication.Instance.IsFourPlusSku())
            {
                StartMultiplierAnimation(false, multiplierAnimTime);
            }

            //start overlap exploding
            yield return StartCoroutine(AnimateRowsToGrid(time));
        }

        /// <summary>
        /// Runs entry in reverse order: label up at once, images regroup and fade to one spot, then
        /// scale back to 1.
        /// </summary>
        public IEnumerator ExitAnimation(int numberCount, float time)
        {
            if (!DbixApplication.Instance.IsFourPlusSku())
            {
                StartMultiplierAnimation(true, multiplierAnimTime);
            }

            //start overlap grouping
            yield return StartCoroutine(AnimateRowsToGridInverse(time));

            //end image scaling
            yield return StartCoroutine(AnimateScaleImagesInverse(time));
        }

        /// <summary>
        /// Shrinks every copy so the grid fits the screen, each cell being the sprite size plus one
        /// fifth of it as spacing. Example: 400×300 sprite, 3 columns, 2 rows on 1080×1920: width
        /// needs 3×(400+80)=1440 &gt; 1080, so scaleX = 0.75; height needs 2×360=720, so scaleY
        /// stays 1; the scale used is 0.75.
        /// </summary>
        private IEnumerator AnimateScaleImages(float time)
        {
            Vector3 startScale = new Vector3(1, 1, 1);
            Vector3 endScale = startScale;
            float resolutionScale = 1.0f;
            // In half-resolution mode the sprite rect holds half the on-screen pixels and
            // MultiBuildImage scales the image by 2, so the size is doubled back here.
            if (RenderingManager.UseHalfResolution())
                resolutionScale = 2.0f;

            // Reads _buildImagesList[0], so CreateBuildImages must already have created at least
            // one image.
            Vector2 CellSize = new Vector2(_buildImagesList[0].GetUIImage().sprite.rect.width * resolutionScale, _buildImagesList[0].GetUIImage().sprite.rect.height * resolutionScale);
            Vector2 CellSpacing = new Vector2(CellSize.x, CellSize.y) / 5;
            float scaleX = 1, scaleY = 1;
            if ((CellSize.x * _columnCount + (CellSpacing.x * _columnCount)) > UnityEngine.Screen.width)
            {
                scaleX = UnityEngine.Screen.width / (CellSize.x * _columnCount + (CellSpacing.x * _columnCount));
            }
            if ((CellSize.y * _rowCount + (CellSpacing.y * _rowCount)) > UnityEngine.Screen.height)
            {
                scaleY = UnityEngine.Screen.height / (CellSize.y * _rowCount + (CellSpacing.y * _rowCount));
            }

            // Taking the smaller factor keeps the aspect ratio; both factors start at 1 and only
            // drop, so images never grow.
            endScale = startScale * (scaleX < scaleY ? scaleX : scaleY);
           

            float elapsedTime = 0f;
            // When nothing needs shrinking endScale equals startScale and the loop is skipped.
            while (elapsedTime < time && endScale != startScale)
            {
                foreach (MultiBuildImage i in _buildImagesList)
                {
                  
                    // Vector3.Lerp clamps t to 0..1, so any curve overshoot is flattened.
                    i.GetComponent<RectTransform>().localScale = Vector3.Lerp(startScale,
                        endScale,
                        easeInBack.Evaluate(elapsedTime / time));
                }

                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
         

            foreach (MultiBuildImage i in _buildImagesList)
            {
                i.GetComponent<RectTransform>().localScale = endScale;
            }
        }

        /// <summary>
        /// Recomputes the same fit scale rather than storing it, so it matches the entry scale only
        /// while screen size and grid shape are unchanged.
        /// </summary>
        private IEnumerator AnimateScaleImagesInverse(float time)
        {
            Vector3 startScale = new Vector3(1, 1, 1);
            Vector3 endScale = startScale;
            float resolutionScale = 1.0f;
            if (RenderingManager.UseHalfResolution())
                resolutionScale = 2.0f;
            Vector2 CellSize = new Vector2(_buildImagesList[0].GetUIImage().sprite.rect.width * resolutionScale, _buildImagesList[0].GetUIImage().sprite.rect.height * resolutionScale);
            Vector2 CellSpacing = new Vector2(CellSize.x, CellSize.y) / 5;
            float scaleX = 1, scaleY = 1;
            if ((CellSize.x * _columnCount + (CellSpacing.x * _columnCount)) > UnityEngine.Screen.width)
            {
                scaleX = UnityEngine.Screen.width / (CellSize.x * _columnCount + (CellSpacing.x * _columnCount));
            }
            if ((CellSize.y * _rowCount + (CellSpacing.y * _rowCount)) > UnityEngine.Screen.height)
            {
                scaleY = UnityEngine.Screen.height / (CellSize.y * _rowCount + (CellSpacing.y * _rowCount));
            }

            endScale = startScale * (scaleX < scaleY ? scaleX : scaleY);

            float elapsedTime = 0f;
            while (elapsedTime < time && endScale != startScale)
            {
                foreach (MultiBuildImage i in _buildImagesList)
                {
                    i.GetComponent<RectTransform>().localScale = Vector3.Lerp(endScale,
                        startScale,
                        easeInBack.Evaluate(elapsedTime / time));
                }

                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            foreach (MultiBuildImage i in _buildImagesList)
            {
                // Ends at exactly 1 whatever the loop's last step reached.
                i.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            }
        }

        /// <summary>
        /// Pulls every copy from its grid slot to one shared anchoredPosition while fading all but
        /// image 0 to transparent, so one visible image remains.
        /// </summary>
        private IEnumerator AnimateRowsToGridInverse(float time)
        {
            List<Vector2> startingPositions = new List<Vector2>();
            // Integer division, e.g. a width of 1081 gives 540.
            Vector2 endPos = new Vector2(Screen.width / 2, -Screen.height / 2);

            //center the blueprint on the AR background
            for (int i = 0; i < _buildImagesList.Count; i++)
            {
                startingPositions.Add(_buildImagesList[i].GetComponent<RectTransform>().anchoredPosition);
            }

            float elapsedTime = 0f;
            while (elapsedTime < time)
            {
                for (int i = 0; i < _buildImagesList.Count; i++)
                {
                    _buildImagesList[i].GetComponent<RectTransform>().anchoredPosition =
                        Vector2.Lerp(startingPositions[i], endPos, elapsedTime / time);

                    if (i > 0)
                    {
                        SetAlpha(_buildImagesList[i].GetUIImage(), Mathf.Lerp(1, 0, elapsedTime / time));
                    }
                }

                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            //make sure they come back as overlaps
            for (int i = 0; i < _buildImagesList.Count; i++)
            {
                _buildImagesList[i].GetComponent<RectTransform>().anchoredPosition = endPos;
            }
        }

        /// <summary>
        /// Spreads all copies from image 0's position to their grid slots with elastic easing,
        /// while copies 1..n fade in linearly.
        /// </summary>
        private IEnumerator AnimateRowsToGrid(float time)
        {
            Vector2 startingPos = _buildImagesList[0].GetComponent<RectTransform>().anchoredPosition;
            List<Vector2> endPositions = new List<Vector2>();

            //center the blueprint on the AR background
            Vector2 cellSize = new Vector2(_buildImagesList[0].GetComponent<RectTransform>().sizeDelta.x,
                _buildImagesList[0].GetComponent<RectTransform>().sizeDelta.y);
            layoutBlueprint.constraintCount = _columnCount;
            // Component-wise product with the scale from AnimateScaleImages, so layout cells match
            // the shrunken images.
            layoutBlueprint.cellSize = cellSize * _buildImagesList[0].GetComponent<RectTransform>().localScale;
            // Leftover screen space is split into count + 2 gaps; e.g. width 1080, cells 360, 2
            // columns gives (1080 − 720)/4 = 90. Abs keeps spacing positive when cells overflow.
            layoutBlueprint.spacing =
                new Vector2(Mathf.Abs((Screen.width - layoutBlueprint.cellSize.x * _columnCount) /
                                      (_columnCount + 2)),
                    Mathf.Abs((Screen.height - layoutBlueprint.cellSize.y * _rowCount) / (_rowCount + 2)));

            //allow 1 frame for the layout to do the recalculations
            yield return new WaitForEndOfFrame();

            // Each slot position is shifted by the inner image's offset, the crop offset set by
            // SetBuildImage, so the cropped content lands on the slot. endPositions is read per
            // image index, so it needs at least as many slots as images.
            for (int i = 0; i < _layoutPositions.Count; i++)
            {
                endPositions.Add(_layoutPositions[i].anchoredPosition - (new Vector2(
                                                                             _buildImagesList[0].GetUIImage()
                                                                                 .GetComponent<RectTransform>()
                                                                                 .anchoredPosition.x,
                                                                             _buildImagesList[0].GetUIImage()
                                                                                 .GetComponent<RectTransform>()
                                                                                 .anchoredPosition.y)));
            }

            float elapsedTime = 0f;
            while (elapsedTime < time)
            {
                for (int i = 0; i < _buildImagesList.Count; i++)
                {
                    // LerpUnclamped lets curve values above 1 overshoot the slot and spring back.
                    _buildImagesList[i].GetComponent<RectTransform>().anchoredPosition =
                        Vector2.LerpUnclamped(startingPos, endPositions[i], easeOutElastic.Evaluate(elapsedTime / time));

                    if (i > 0)
                    {
                        SetAlpha(_buildImagesList[i].GetUIImage(), Mathf.Lerp(0, 1, elapsedTime / time));
                    }
                }

                elapsedTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            //make sure they make it to spot
            for (int i = 0; i < _buildImagesList.Count; i++)
            {
                _buildImagesList[i].GetComponent<RectTransform>().anchoredPosition = endPositions[i];
            }
        }

        /// <summary>
        /// Image.color returns a struct copy, so the changed copy has to be written back.
        /// </summary>
        private void SetAlpha(Image image, float alpha)
        {
            Color color = image.color;
            color.a = alpha;
            image.color = color;
        }

        /// <summary>
        /// Arithmetic mean of brick world positions, e.g. x 0 and 4 give 2; an empty list divides
        /// zero by zero, giving NaN components.
        /// </summary>
        private Vector3 GetBricksTransformCenter(List<SceneBrick> subBuildBricks)
        {
            Vector3 vector = new Vector3(0, 0, 0);
            foreach (var brick in subBuildBricks)
            {
                vector += brick.transform.position;
            }

            return vector / subBuildBricks.Count;
        }

        /// <summary>
        /// Grid shape: 2 gives 2×1; 1 and 3..8 give 2 rows and ceil(n/2) columns (5 gives 3); from
        /// 9 on rows = ceil(n/8)+1 and columns = n/rows + n%rows (9 gives 3×3, 10 gives 4 columns
        /// by 3 rows). 0 returns before anything is created.
        /// </summary>
        public IEnumerator CreateBuildImages(int numberCount)
        {
            if (numberCount == 0)
            {
                yield break;
            }

            _columnCount = 1;
            _rowCount = 1;
            if (numberCount == 2)
            {
                _columnCount = 2;
            }
            else if (numberCount <= 8)
            {
                _columnCount = numberCount / 2 + numberCount % 2;
                _rowCount = 2;
            }
            else
            {
                _rowCount = Mathf.CeilToInt((float)numberCount / (8)) + 1;
                _columnCount = numberCount / _rowCount + numberCount % _rowCount;
            }

            // An active object named BI_Path must exist, because TakeSnapshot uses its transform.
            _bricksOnScreen = GameObject.Find("BI_Path");

            // The snapshot must finish before the loop, since every copy receives its sprite.
            yield return StartCoroutine(TakeSnapshot());

            for (int i = 0; i < numberCount; i++)
            {
                MultiBuildImage buildImage =
                    Instantiate(buildImagePrefab, containerObject.transform).GetComponent<MultiBuildImage>();
                buildImage.name = "BuildImage" + i.ToString();
                buildImage.SetBuildImage(_snapshotSprite, _snapshotPosInfo);
                // Sets world position, not anchoredPosition, placing each copy at the screen
                // centre.
                buildImage.GetComponent<RectTransform>().position =
                    new Vector3(Screen.width / 2, Screen.height / 2);
                _buildImagesList.Add(buildImage);

                // The slot is created in the same iteration as its image, so both lists stay
                // index-aligned.
                GameObject layoutElement = new GameObject("LayoutElement" + i.ToString());
                layoutElement.transform.SetParent(layoutBlueprint.transform);
                layoutElement.AddComponent<RectTransform>();
                _layoutPositions.Add(layoutElement.GetComponent<RectTransform>());
                buildImage.GetComponent<RectTransform>().position =
                    new Vector3(Screen.width / 2, Screen.height / 2);
            }
        }

        /// <summary>
        /// Requires a prior CreateBuildImages with a nonzero count, since the snapshot sprite is
        /// destroyed unconditionally; Destroy takes effect at the end of the frame.
        /// </summary>
        public void CleanUp()
        {
            for (int i = 0; i < _buildImagesList.Count; i++)
            {
                Destroy(_buildImagesList[i].gameObject);
                Destroy(_layoutPositions[i].gameObject);
            }

            _buildImagesList.Clear();
            _layoutPositions.Clear();
            Destroy(_snapshotSprite.texture);
            Destroy(_snapshotSprite);
        }

        /// <summary>
        /// Renders the brick root from the step camera over the camera background with a fully
        /// transparent overlay, then copies the RenderTexture into a CPU-readable Texture2D for
        /// cropping.
        /// </summary>
        private IEnumerator TakeSnapshot()
        {
            var currentTexture = RenderTexture.active;

            // CREATE SNAPSHOT
            ScreenshotCamera.Instance.SetBehaviour(new MultiBuildScreenshotBehaviour());
            // The camera's background texture, passed so it is drawn behind the bricks in the
            // snapshot.
            var BGTexture = DbixApplication.Instance.StepCamera
                .GetComponent<LEGO.DBIX.UI.CameraBackground>().BackgroundTexture;
            var renderTargetTexture = ScreenshotCamera.Instance.TakeSnapshot(
                DbixApplication.Instance.StepCamera.transform,
                _bricksOnScreen.transform, 1f, new RenderingCamera.BackgroundData()
                {
                    backgroundTexture = BGTexture,
                    overlayColor = new Color(1f, 1f, 1f, 0f)
                });

            // TO RENDER THE RENDERTEXTURE AS A TEXTURE2D
            RenderTexture.active = renderTargetTexture;
            Texture2D actualScreenTexture2D =
                new Texture2D(renderTargetTexture.width, renderTargetTexture.height);
            var rect = new Rect(0, 0, renderTargetTexture.width, renderTargetTexture.height);

            // ReadPixels copies from RenderTexture.active, so activation must come before it and
            // restoring the previous target only after.
            actualScreenTexture2D.ReadPixels(rect, 0, 0);
            // Apply uploads the read pixels to the texture's GPU copy.
            actualScreenTexture2D.Apply();
            RenderTexture.active = currentTexture;
            renderTargetTexture.Release();
            // Cropping waits one frame.
            yield return new WaitForEndOfFrame();


            CreateSpriteAndBoundsData(actualScreenTexture2D);
        }

        /// <summary>
        /// Crops the snapshot to its non-transparent area plus a small margin and records where
        /// that area sits. Example: left 100, right 300 give x = (100 − 300)/2 = −100.
        /// </summary>
        private void CreateSpriteAndBoundsData(Texture2D texture)
        {
            //get padding around texture
            Vector4 padding = GetTexturePadding(texture);

            //setup positional info
            _snapshotPosInfo = new Rect();
            _snapshotPosInfo.x = (padding.x - padding.z) / 2f;
            _snapshotPosInfo.y = (padding.y - padding.w) / 2f;


            Vector2 mutiBuildSnapshotTextureSize = new Vector2(padding.x, padding.y);
            // Uses screen size, not texture size, so the snapshot is taken to be screen-sized.
            // E.g. 1080×1920 with padding (100, 200, 300, 400) gives a rect at (100, 200) sized
            // 680×1320; half-resolution mode halves both.
            Vector2 size = new Vector2(Screen.width - padding.x - padding.z, Screen.height - padding.y - padding.w);
            if (RenderingManager.UseHalfResolution())
            {
                mutiBuildSnapshotTextureSize /= 2.0f;
                size /= 2.0f;
            }
            Rect spriteRect = new Rect(mutiBuildSnapshotTextureSize, size);
            _snapshotSprite = Sprite.Create(texture, spriteRect, new Vector2(0.5f, 0.5f));
            // Taken from the created sprite so the stored size matches the rect actually used.
            _snapshotPosInfo.width = _snapshotSprite.rect.width;
            _snapshotPosInfo.height = _snapshotSprite.rect.height;
        }

        /// <summary>
        /// Scans every pixel and, for any alpha above 0, tracks the smallest and largest column and
        /// row. It returns the first such column, the first such row, width minus the last column
        /// and height minus the last row, each reduced by alphaCutOff and clamped at 0. Example:
        /// width 1000 with content in columns 200..799 gives x = 197 and z = 198. A fully
        /// transparent texture keeps the initial values, giving width − 3 and height − 3.
        /// </summary>
        private Vector4 GetTexturePadding(Texture2D texture)
        {
            //returns in order, left-top-right-bottom
            Color[] pixels = texture.GetPixels();
            int texHeight = texture.height;
            int texWidth = texture.width;
            int alphaCutOff = 3;

            int minX = texWidth;
            int maxX = 0;
            int maxY = texHeight;
            int minY = 0;

            for (int j = 0; j < texHeight; j++)
            {
                int yOffset = j * texWidth;

                for (int i = 0; i < texWidth; i++)
                {
                    int index = i + yOffset;
                    if (pixels[index].a > 0f)
                    {
                        if (minX > i)
                        {
                            minX = i;
                        }

                        if (maxX < i)
                        {
                            maxX = i;
                        }


                        if (maxY > j)
                        {
                            maxY = j;
                        }

                        if (minY < j)
                        {
                            minY = j;
                        }
                    }
                }
            }

            minX = minX - alphaCutOff < 0 ? 0 : minX - alphaCutOff;
            maxY = maxY - alphaCutOff < 0 ? 0 : maxY - alphaCutOff;
            maxX = (texWidth - maxX) - alphaCutOff < 0 ? 0 : (texWidth - maxX) - alphaCutOff;
            minY = (texHeight - minY) - alphaCutOff < 0 ? 0 : (texHeight - minY) - alphaCutOff;

            return new Vector4(minX, maxY, maxX, minY);
        }

        /// <summary>
        /// Same result layout as GetTexturePadding, but each row is scanned from the centre
        /// outward, testing column i on the left half and its mirror texWidth − i − 1 on the right
        /// in one pass.
        /// </summary>
        private Vector4 GetTexturePadding2(Texture2D texture)
        {
            //returns in order, left-top-right-bottom
            Color[] pixels = texture.GetPixels();
            int texHeight = texture.height;
            int texWidth = texture.width;
            int texWHalf = texWidth / 2;
            int alphaCutOff = 3;

            int minXValue = texWHalf;
            int maxXValue = texWHalf;
            int maxY = texHeight;
            int minY = 0;

            for (int j = 0; j < texHeight; j++)
            {
                int yOffset = j * texWidth;

                for (int i = texWHalf - 1; i >= 0; i--)
                {
                    //check right to left
                    int index = i + yOffset;
                    if ((pixels[index].a > 0f))
                    {                        
                        if (minXValue > i)
                        {
                            minXValue = i;
                        }
                        else if (maxXValue < i)
                        {
                            maxXValue = i;
                        }

                        if (maxY > j)
                        {
                            maxY = j;
                        }

                        if (minY < j)
                        {
                            minY = j;
                        }
                    }

                    int mirroredX = texWidth - i - 1;
                    index = mirroredX + yOffset;
                    if ((pixels[index].a > 0f))
                    {                        
                        if (maxXValue < mirroredX)
                        {
                            maxXValue = mirroredX;
                        }
                        else if (minXValue > mirroredX)
                        {
                            minXValue = mirroredX;
                        }

                        if (maxY > j)
                        {
                            maxY = j;
                        }

                        if (minY < j)
                        {
                            minY = j;
                        }
                    }
                }
            }

            minXValue = minXValue - alphaCutOff < 0 ? 0 : minXValue - alphaCutOff;
            maxY = maxY - alphaCutOff < 0 ? 0 : maxY - alphaCutOff;
            maxXValue = (texWidth - maxXValue) - alphaCutOff < 0 ? 0 : (texWidth - maxXValue) - alphaCutOff;
            minY = (texHeight - minY) - alphaCutOff < 0 ? 0 : (texHeight - minY) - alphaCutOff;

            return new Vector4(minXValue, maxY, maxXValue, minY);
        }

        /// <summary>
        /// Bounce easing from start to end over step 0..1, built from four parabolic segments split
        /// at 1/2.75, 2/2.75 and 2.5/2.75; step 0 returns start.
        /// </summary>
        public float EaseOutBounce(float start, float end, float step)
        {
            float overshoot = 6.5625f;
            step /= 1f;
            end -= start;
            if (step < (1f / 2.75f))
            {
                return ((end) * (overshoot * step * step) + start);
            }
            else if (step < (2f / 2.75f))
            {
                return ((end) * (overshoot * (step -= (1.5f / 2.75f)) * step + 0.75f) + start);
            }
            else if (step < (2.5 / 2.75))
            {
                return ((end) * (overshoot * (step -= (2.25f / 2.75f)) * step + 0.9375f) + start);
            }

            return ((end) * (overshoot * (step -= (2.625f / 2.75f)) * step + 0.984375f) + start);
        }

        /// <summary>
        /// Mirrors EaseOutBounce in time: the change minus the out-bounce at 1 − step, plus start.
        /// </summary>
        public float EaseInBounce(float start, float end, float step)
        {
            end -= start;
            return ((end) - EaseOutBounce(0, end, 1 - step) + start);
        }

        /// <summary>
        /// The first half uses the in-bounce compressed into step 0..0.5 at half the change; the
        /// second half uses the out-bounce shifted up by half the change.
        /// </summary>
        public float EaseInOutBounce(float start, float end, float step)
        {
            end -= start;
            if (step < 0.5f)
            {
                return EaseInBounce(0, end, step * 2f) * 0.5f + start;
            }


            return EaseOutBounce(0, end, step * 2f - 1f) * 0.5f + end * 0.5f + start;
        }

        /// <summary>
        /// Returns start at step 0 and the original end at step 1; between them an exponentially
        /// growing sine with period 0.3 whose amplitude is the full change and whose phase is p/4
        /// while a is 0.
        /// </summary>
        public float EaseInElastic(float start, float end, float step)
        {
            end -= start;

            float d = 1f;
            float p = d * .3f;
            float s;
            float a = 0;

            if (Mathf.Abs(step) < float.Epsilon) return start;

            if (Mathf.Abs((step = step / d) - 1) < float.Epsilon) return start + end;

            if (Mathf.Abs(a) < float.Epsilon || (a < Mathf.Abs(end)))
            {
                a = end;
                s = p / 4;
            }
            else
            {
                s = p / (2 * Mathf.PI) * Mathf.Asin(end / a);
            }

            return -(a * Mathf.Pow(2, 10 * (step -= 1)) *
                     Mathf.Sin((step * d - s) * (2 * Mathf.PI) / p)) + start;
        }

        /// <summary>
        /// A decaying sine around the end value; same endpoints and period as EaseInElastic.
        /// </summary>
        public float EaseOutElastic(float start, float end, float step)
        {
            end -= start;

            float d = 1f;
            float p = d * .3f;
            float s;
            float a = 0;

            if (Mathf.Abs(step) < float.Epsilon) return start;

            if (Mathf.Abs((step = step / d) - 1f) < float.Epsilon) return start + end;

            if (Mathf.Abs(a) < float.Epsilon || (a < Mathf.Abs(end)))
            {
                a = end;
                s = p / 4;
            }
            else
            {
                s = p / (2 * Mathf.PI) * Mathf.Asin(end / a);
            }

            return a * Mathf.Pow(2, -10 * step) *
                   Mathf.Sin((step * d - s) * (2 * Mathf.PI) / p) + end + start;
        }

        /// <summary>
        /// Dips against the direction of change before rising: at step 0.5, t²((s+1)t − s) = 0.25 ×
        /// (1.35079 − 1.70158) ≈ −0.088 of the change; step 0 gives start, step 1 gives end.
        /// </summary>
        public static float EaseInBack(float start, float end, float step)
        {
            end -= start;
            step /= 1f;
            const float s = 1.70158f;
            return end * (step) * step * ((s + 1) * step - s) + start;
        }

        /// <summary>
        /// Shifts step by −1 so it overshoots past end and settles: step 0 gives start, step 1
        /// gives end.
        /// </summary>
        public static float EaseOutBack(float start, float end, float step)
        {
            end -= start;
            step --;
            const float s = 1.70158f;
            return end * ((step) * step * ((s + 1) * step + s) + 1) + start;
        }

        #region IMPLEMENT_INTERFACE_IDBIXMESSAGERECEIVER

        /// <summary>
        /// Expects args[0] to be an AnimatedTransition and args[1] a StepTransition; the casts
        /// throw InvalidCastException for other types.
        /// </summary>
        public void OnMessageReceived(object sender, DbixMessages.MessageType message, params object[] args)
        {
            if (message == DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_STARTED)
            {
                if ((AnimatedTransition)args[0] == AnimatedTransition.Multibuild)
                {
                    HideMultibuildIndex((StepTransition)args[1]);
                }
            }
        }

        /// <summary>
        /// Query messages get no answer from this receiver; both getters return null.
        /// </summary>
        public object[] OnGetMessageReceivedMany(object sender, DbixMessages.GetMessageType message,
            params object[] args)
        {
            return null;
        }

        public object OnGetMessageReceived(object sender, DbixMessages.GetMessageType message, params object[] args)
        {
            return null;
        }

        #endregion
    }
}
