/*
 * After player setup finishes, this controller finds every brick in the building path that has
 * conflicting elements and maps it to the bricks of similar color in the same bag that match those
 * conflicts. Drafts for mapped bricks outside the path are then loaded in the background. When a
 * registered indicator button is clicked, it locks input and snapshots the clicked brick and its
 * not-yet-mounted conflicting bricks into a centered row of images that is scaled to fit. It then
 * animates the first image out of the brick's on-screen position before revealing the others. A
 * click on the widget background reverses that animation, restores the brick, unlocks input and
 * raises the ended event. _indicatorClicked links the click to the geometry helpers, and the
 * _overrideAnimator fields pass positions from the coroutines to LateUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using LEGO.DBILib;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using LEGO.ModelSDK.Providers;
using LEGO.ModelSDK.Storage;
using LEGO.DBIX.Providers;
using LEGO.DBIX.UI;
using LEGO.DBIX.UI.EOP;
using Brick = LEGO.DBILib.Brick;
using BrickDraft = LEGO.ModelSDK.Model.BrickDraft;
using DBIXBrick = LEGO.DBIX.UI.EOP.EopBrick;
using Object = UnityEngine.Object;
using Resources = UnityEngine.Resources;
using RectTransform = UnityEngine.RectTransform;
using Vector3 = UnityEngine.Vector3;

namespace LEGO.DBIX.ConflictingElements
{
    /// <summary>
    /// Instance is set in Awake and cleared in OnDestroy, so only the most recently awakened
    /// controller can be reached through it.
    /// </summary>
    public class ConflictingElementsController : MonoBehaviour
    {
        /// <summary>
        /// Takes no arguments and is raised as the last step of CloseCoroutine, after the panel is
        /// hidden and input is unlocked.
        /// </summary>
        public delegate void ConflictingElementsEndedHandler();

        /// <summary>
        /// The hashes are computed once per instance, so each PulseTrigger call passes an int
        /// rather than hashing the trigger name again.
        /// </summary>
        private readonly int ANIM_SHOW_CONFLICTING_BRICK = Animator.StringToHash("ShowConflictingBrick");
        private readonly int ANIM_FADEOUT_CONFLICTING_BRICK = Animator.StringToHash("FadeOutConflictingBrick");

        public static ConflictingElementsController Instance { get; private set; }
        /// <summary>
        /// Stays true from Open until the end of CloseCoroutine, so it covers the whole open and
        /// close animation and not just the time the panel is active.
        /// </summary>
        public bool Visible { get; private set; }

        [SerializeField] private GameObject    rootPanel = null;
        [SerializeField] private GameObject    mainPanel = null;
        [SerializeField] private Image         widgetBackground = null;
        [SerializeField] private GameObject    bricksPanel = null;
        [SerializeField] private GameObject    brickImagePrefab = null;
        /// <summary>
        /// Added after every image width and subtracted once at the end, so it only ever falls
        /// between images.
        /// </summary>
        [SerializeField] private float         spacing = 40.0f;
        /// <summary>
        /// Helper RectTransform that ComputeTargetPosition moves to the brick center to convert
        /// that point into rootPanel space; it is left inactive afterwards.
        /// </summary>
        [SerializeField] private GameObject    target = null;
        [SerializeField] private GameObject    targetPanel = null;

        [Header("Show widget")]
        [SerializeField] private float          showWidgetTime = 0.3f;
        [SerializeField] private AnimationCurve showWidget = null;

        [Header("Show first brick animation")]
        [SerializeField] private float showTime      = 0.3f;

        [Header("Slide first brick animation")]
        [SerializeField] private float          slideTime = 0.3f;
        [SerializeField] private AnimationCurve slideToPosition = null;

        [Header("Show conflicting bricks animation")]
        [SerializeField] private float animTime = 0.2f;
        /// <summary>
        /// Wait between revealing successive conflicting images; after the last one, animTime minus
        /// delay is waited again.
        /// </summary>
        [SerializeField] private float delay   = 0.2f;

        public event ConflictingElementsEndedHandler ConflictingElementsEndedEvent;

        private CanvasGroup        _mainCanvasGroup;
        /// <summary>
        /// Set by the indicator click and cleared at the end of CloseCoroutine;
        /// ComputeTargetPosition, GetScaleFactor and ShowBrickInEop all read it and expect it to be
        /// set.
        /// </summary>
        private GameObject         _indicatorClicked;
        /// <summary>
        /// Not readonly because OnDestroy sets it to null after removing every button's listeners.
        /// </summary>
        private List<ConflictingElementsButton> _conflictingIndicators = new List<ConflictingElementsButton>();
        private readonly List<GameObject> _brickImages = new List<GameObject>();
        private readonly List<SceneBrick> _sceneBricks = new List<SceneBrick>();
        /// <summary>
        /// Filled by PlayerSetupFinishedCallback. Each value holds the brick's step, its draft and
        /// its conflicting bricks, each mapped to its step in the path or to Int32.MaxValue when it
        /// is outside the path.
        /// </summary>
        private readonly Dictionary<Brick, ConflictingElementBrick> _conflictingBrickMapping = new Dictionary<Brick, ConflictingElementBrick>();
        /// <summary>
        /// Drafts for mapped bricks that are outside the path; rebuilt on every player setup and
        /// read when the load finishes.
        /// </summary>
        private Dictionary<Brick, BrickDraft> _brickDraftMap = null;
        
        /// <summary>
        /// While this is non-null, LateUpdate writes the two fields below into its anchoredPosition
        /// and localScale every frame, replacing values set earlier in the frame, for example by an
        /// Animator.
        /// </summary>
        private GameObject _overrideAnimatorObject = null;
        private Vector2    _overrideAnimatorPosition = Vector2.zero;
        private Vector2    _overrideAnimatorScale = Vector2.one;

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            // Deactivate panel
            rootPanel.SetActive(false);

            // mainPanel must carry a CanvasGroup; alpha starts at zero so the widget is invisible
            // until OpenCoroutine fades it in.
            _mainCanvasGroup = mainPanel.GetComponent<CanvasGroup>();
            _mainCanvasGroup.alpha = 0.0f;

            // Paired with the unsubscribe in OnDestroy; the conflict map is rebuilt each time this
            // event fires.
            DbixApplication.Instance.PlayerSetupFinishedEvent += PlayerSetupFinishedCallback;
        }
       
        private void OnDestroy()
        {
            Instance = null;

            // Drops each button's listeners so no button keeps a closure that calls back into this
            // destroyed controller.
            foreach (var conflictingIndicator in this._conflictingIndicators)
            {
                conflictingIndicator.RemoveAllListeners();
            }

            this._conflictingIndicators.Clear();
            this._conflictingIndicators = null;

            // Unity's bool conversion is false for destroyed objects, so the unsubscribe is
            // skipped when the UI or EOP manager is already gone.
            if (DbixApplication.Instance.DbixUI && DbixApplication.Instance.DbixUI.EopManager)
            {
                DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent -= EopSmallCallback;
            }

            DbixApplication.Instance.PlayerSetupFinishedEvent -= PlayerSetupFinishedCallback;
        }

        /// <summary>
        /// Returns one draft per brick. When BrickStore already holds a draft for the brick's
        /// resource tag, that draft is reused; otherwise, unless the brick is a sticker brick, a
        /// new one is created and stored under the tag. As a result, bricks with the same tag share
        /// one draft object, which is why the caller applies Distinct before loading. A sticker
        /// brick with no stored draft gets whatever GetBrickDraft wrote to the out value.
        /// ClearStore is called once every brick is mapped.
        /// </summary>
        private static Dictionary<Brick, BrickDraft> CreateBricksDraftMap(DbixAssetProvider provider, List<Brick> bricks)
        {
            var result = new Dictionary<Brick, BrickDraft>();

            foreach(var brick in bricks)
            {
                // Example: two bricks with the same resource tag; the first creates and stores a
                // draft, the second finds it, and both map to that single draft.
                string brickResourceTag = brick.ResourceTag();
                if(!BrickStore.GetBrickDraft(brickResourceTag, out BrickDraft draft) && !brick.IsStickerBrick())
                {
                    draft = new BrickDraft(provider, brick);
                    BrickStore.AddBrickDraft(brickResourceTag, draft);
                }
                result[brick] = draft;
            }

            BrickStore.ClearStore();
            return result;
        }
        
        /// <summary>
        /// Rebuilds the map on every finished setup and does nothing more when the feature is
        /// disabled in the config. Path bricks with conflicts get an entry using their path draft.
        /// Conflicting bricks outside the path get their own entry with a null Draft, but only if
        /// they have conflicts themselves. Those null drafts are created, loaded asynchronously and
        /// filled in by the success callback, so until loading completes those entries have no
        /// draft.
        /// </summary>
        private void PlayerSetupFinishedCallback(PathInfo pathInfo)
        {
            // Clear conflicting bricks map info
            this._conflictingBrickMapping.Clear();

            if (DbixApplication.Instance.DbixAppConfig.EnableConflictingElements)
            {
                var dbixApplication = DbixApplication.Instance;
                // Maps each path brick with conflicts to the last step it was seen in.
                var bricksWithConflictsInPath = GetBricksWithConflictsInPath(pathInfo);

                foreach (var currentPair in bricksWithConflictsInPath)
                {
                    var brickWithConflicts = currentPair.Key;
                    // A brick without a bag gets no entry at all.
                    var bag = dbixApplication.BuildingInstruction.GetBagForBrick(brickWithConflicts);

                    if (bag != null)
                    {
                        // Only the bag's bricks are searched, so a match in another bag is never
                        // paired with this brick.
                        var conflictingBrickStepPairs = this.GetConflictingBrickStepPair(brickWithConflicts, bag, bricksWithConflictsInPath);

                        if (conflictingBrickStepPairs.Count > 0)
                        {
                            // Create a ConflictingElementBrick for the bricksWithConflictsInPath
                            ConflictingElementBrick conflictingElementBrickInstance = new ConflictingElementBrick
                                                                                          {
                                                                                              StepIndex = bricksWithConflictsInPath[brickWithConflicts],
                                                                                              Draft = pathInfo.PathBricksMap[brickWithConflicts],
                                                                                              ConflictingBricks = conflictingBrickStepPairs
                                                                                          }
                                                                                          ;

                            // Cannot collide with an entry added for an outside brick, since those
                            // are by construction not keys of bricksWithConflictsInPath.
                            this._conflictingBrickMapping.Add(brickWithConflicts, conflictingElementBrickInstance);

                            // The conflicting bricks not in the path currently also must be present in the map
                            foreach (KeyValuePair<Brick, int> conflictingBrickStepPair in conflictingBrickStepPairs)
                            {
                                var conflictingBrick = conflictingBrickStepPair.Key;

                                // Only bricks outside the path need their own entry here;
                                // conflicting bricks in the path get entries when the outer loop
                                // reaches them.
                                if (conflictingBrickStepPair.Value == Int32.MaxValue) // Bricks not in the path get max value for the step
                                {
                                    // An outside brick can conflict with several path bricks; this
                                    // check keeps it from being added twice, which would make Add
                                    // throw.
                                    if (!this._conflictingBrickMapping.ContainsKey(conflictingBrick))
                                    {
                                        // Searches the path brick's bag rather than looking up a
                                        // bag for the outside brick.
                                        Dictionary<Brick, int> conflictingSubBricksStepPair = GetConflictingBrickStepPair(conflictingBrick, bag, bricksWithConflictsInPath);

                                        if (conflictingSubBricksStepPair.Count > 0)
                                        {
                                            // A null Draft marks the entry for loading below. With
                                            // StepIndex at Int32.MaxValue, every conflict step
                                            // from 0 to MaxValue counts as mounted, so for this
                                            // brick GetAllUnmountedConflictedBricks returns an
                                            // empty list.
                                            conflictingElementBrickInstance = new ConflictingElementBrick
                                                                                  {
                                                                                      StepIndex = Int32.MaxValue,
                                                                                      Draft = null,
                                                                                      ConflictingBricks = conflictingSubBricksStepPair
                                                                                  }
                                                                                  ;
                                            this._conflictingBrickMapping.Add(conflictingBrick, conflictingElementBrickInstance);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                
                // Entries still lacking a draft are exactly the outside-path bricks added above.
                List<Brick> bricksOutsidePath = new List<Brick>();
                
                foreach (KeyValuePair<Brick, ConflictingElementBrick> pair in this._conflictingBrickMapping)
                {
                    if (pair.Value.Draft == null)
                    {
                        bricksOutsidePath.Add(pair.Key);
                    }
                }
                
                this._brickDraftMap = CreateBricksDraftMap(DbixApplication.Instance.Provider, bricksOutsidePath);
                
                // Distinct loads each shared draft once; the callback then copies each brick's
                // draft into its entry.
                this.LoadConflictingBricksOutsidePath(this._brickDraftMap.Values.Distinct().ToList(), () =>
                {
                    foreach (KeyValuePair<Brick, ConflictingElementBrick> pair in this._conflictingBrickMapping)
                    {
                        ConflictingElementBrick conflictingElementBrickInstance = pair.Value;
                        
                        if (conflictingElementBrickInstance.Draft == null)
                        {
                            conflictingElementBrickInstance.Draft = this._brickDraftMap[pair.Key];
                        }
                    }
                });


            }
        }
        
        /// <summary>
        /// Schedules every draft for loading. On LOADED it unloads unused assets and then runs
        /// onSuccess, which may be null. On CANCELLED it only unloads unused assets. Any other
        /// status is ignored, so onSuccess runs only after a LOADED status.
        /// </summary>
        private void LoadConflictingBricksOutsidePath(List<BrickDraft> brickDrafts, Action onSuccess)
        {
            RequestOperator.Instance.ScheduleMany(brickDrafts, null, 1, currentStatus =>
            {
                if (currentStatus == EntityStatus.LOADED)
                {
                    Resources.UnloadUnusedAssets();
                    onSuccess?.Invoke();
                }
                else if (currentStatus == EntityStatus.CANCELLED)
                {
                    Resources.UnloadUnusedAssets();
                }
            }, false);
        }

        /// <summary>
        /// Walks every step and its InBrick and MultiBuild scene bricks, asking for the conflicts
        /// of each brick's design id within the current SKU. A non-null result, even an empty one,
        /// records the brick. When a brick appears in several steps, the later visit overwrites the
        /// earlier one. For example, a brick seen at step 3 and again at step 7 maps to 7.
        /// </summary>
        private static Dictionary<Brick, int> GetBricksWithConflictsInPath(PathInfo pathInfo)
        {
            var dbixApplication = DbixApplication.Instance;
            var bricksWithConflictsInPath = new Dictionary<Brick, int>();

            foreach (var step in pathInfo.Steps)
            {
                var bricks = step.GetSceneBricks(BrickTypeRequest.InBrick | BrickTypeRequest.MultiBuild);

                foreach (var brick in bricks)
                {
                    var brickLocal = brick.Brick;
                    var conflictingBricks = dbixApplication.ConflictingElements.GetConflictingBricks(dbixApplication.SkuDraft.SkuId, brickLocal.Design.Id.ToString());

                    if (conflictingBricks != null)
                    {
                        // Dictionary safeguard against multiple "Add" the same brick, maybe on a multi build
                        if (bricksWithConflictsInPath.ContainsKey(brickLocal))
                        {
                            // Indexer assignment instead of Add, so a repeated brick keeps the
                            // step index of its last visit.
                            bricksWithConflictsInPath[brickLocal] = step.Index;
                        }
                        else
                        {
                            bricksWithConflictsInPath.Add(brickLocal, step.Index);
                        }
                    }
                }
            }

            return bricksWithConflictsInPath;
        }

        /// <summary>
        /// Compares each conflict entry of brickWithConflicts against every brick in the bag. A bag
        /// brick is kept when IsBrick matches it and its color is similar to brickWithConflicts.
        /// Each kept brick maps to its step in the path, or to Int32.MaxValue when the path does
        /// not contain it. An empty result tells the caller to add no entry.
        /// </summary>
        private Dictionary<Brick, int> GetConflictingBrickStepPair(Brick brickWithConflicts, Bag bag, Dictionary<Brick, int> bricksWithConflictsInPath)
        {
            var dbixApplication = DbixApplication.Instance;
            var allBricksFromBag = dbixApplication.BuildingInstruction.GetBricksForBag(bag.Number); // This gets all bricks for this bag
            var conflictingBricks = dbixApplication.ConflictingElements
                                         .GetConflictingBricks(dbixApplication.SkuDraft.SkuId, brickWithConflicts.Design.Id.ToString());

            var conflictingBrickStepPairs = new Dictionary<Brick, int>();

            // foreach conflicting brick (from brick that we are processing, within its bag), we need Setup infos
            foreach (var conflictingBrick in conflictingBricks)
            {
                foreach (var currentBrick in allBricksFromBag)
                {
                    if (conflictingBrick.IsBrick(currentBrick) && brickWithConflicts.HasSimilarColorWith(currentBrick))
                    {
                        // Get the step index for this conflicting brick if it is present in the current path
                        if (bricksWithConflictsInPath.ContainsKey(currentBrick))
                        {
                            conflictingBrickStepPairs.Add(currentBrick, bricksWithConflictsInPath[currentBrick]);
                        }
                        else // If the bricksWithConflictsInPath do not contains this brick, we add it with a Int32.MAX value
                        {
                            conflictingBrickStepPairs.Add(currentBrick, Int32.MaxValue);
                        }
                    }
                }
            }

            return conflictingBrickStepPairs;
        }

        /// <summary>
        /// Pauses on-demand rendering and locks every input zone for the whole widget lifetime;
        /// CloseCoroutine undoes both. Clear runs before the coroutine because the coroutine
        /// refills _brickImages and _sceneBricks from empty.
        /// </summary>
        private void Open(DBIXBrick brick)
        {
            // Pauses the render mechanism
            if (OnDemandRenderingController.Instance)
            {
                OnDemandRenderingController.Instance.StartOnDemandRendering(false);
            }

            // Lock zones
            InputManager.Instance.LockZones(InputManager.Zone.ALL);

            this.Clear();

            // Show panel
            this.Visible = true;

            // Start Reset rotation animation
            this.StartCoroutine(this.OpenCoroutine(brick));
        }

        /// <summary>
        /// Resets the EOP rotation, builds one snapshot image per scene brick, and lays the images
        /// out in a centered row scaled to fit the panel. The first image is flown in from the
        /// clicked brick's screen position, then the rest are revealed, and finally the background
        /// click that closes the widget is armed.
        /// </summary>
        private IEnumerator OpenCoroutine(DBIXBrick eopBrick)
        {
            var screenAspect =  (float)Screen.width / (float)Screen.height;
            var animationTime = 0.2f;

            var renderingCamera = DbixApplication.Instance.DbixUI.EopManager.GetComponent<RenderingCamera>();

            // Marking the EOP camera dirty keeps it re-rendering during the rotation reset;
            // CloseCoroutine clears the flag after closing.
            if (!renderingCamera.IsDirty())
            {
                renderingCamera.SetDirty(true); 
            }

            DbixApplication.Instance.DbixUI.EopManager.ResetBricksRotation(animationTime);

            // Waits exactly as long as the rotation reset takes before showing anything.
            yield return new WaitForSeconds(animationTime);

            // The panel becomes active while fully transparent, and a frame ends before the images
            // are created and measured.
            this.rootPanel.SetActive(true);
            this._mainCanvasGroup.alpha = 0.0f;
            
            yield return new WaitForEndOfFrame();

            // Hides the clicked 3D brick and its indicator button while the widget is open.
            ShowBrickInEop(false);

            // The clicked brick is inserted first, so _brickImages[0] is expected to be its image;
            // the code below treats index 0 as the main brick.
            var conflictingSceneBricks = this.GetConflictingSceneBricks(eopBrick);
            var width = 0.0f;
            var i     = 0;

            this._brickImages.Clear();

            ScreenshotCamera.Instance.SetBehaviour(new ConflictingElementsScreenshotBehaviour());
            
            foreach (var brickAndCountPair in conflictingSceneBricks)
            {
                // i tracks the same position in _brickImages as in the pair enumeration.
                this._brickImages.Add(Instantiate(this.brickImagePrefab, this.bricksPanel.transform));

                var rectTransform = this._brickImages[i].GetComponent<RectTransform>();
                var brickImage    = this._brickImages[i].GetComponent<BrickImage>();

                // Each scene brick is active only for its own snapshot and is switched off again
                // below, so only one brick is visible per capture.
                brickAndCountPair.Key.gameObject.SetActive(true);
                
                Vector2 minCoordsInViewport = Vector2.zero;
                var eopCameraTransform = DbixApplication.Instance.DbixUI.EopManager.EopCamera.transform;
                var orthographicSize = 1.0f;

                Texture2D backgroundTexture = DbixApplication.Instance.StepCamera.GetComponent<CameraBackground>().BackgroundTexture;

                // The callback reads the snapshot camera to record the lower bound of the brick in
                // viewport coordinates and the orthographic size. The locals start at zero and 1
                // and are handed to Setup after TakeSnapshot returns.
                RenderTexture snapshot = ScreenshotCamera.Instance.TakeSnapshot(eopCameraTransform, brickAndCountPair.Key.transform, screenAspect, new RenderingCamera.BackgroundData(){ backgroundTexture = backgroundTexture , overlayColor = new Color(1, 1, 1, 0)}, () =>
                {
                    Camera snapshotCamera = ScreenshotCamera.Instance.GetCamera();
                    SceneBrick mainBrick = brickAndCountPair.Key;
                    
                    mainBrick.CalculateVerticesBounds();
                    minCoordsInViewport = snapshotCamera.WorldToViewportPoint(mainBrick.GetBrickBounds().min);
                    orthographicSize = snapshotCamera.orthographicSize;
                });
                
                brickImage.Setup(snapshot, orthographicSize, brickAndCountPair.Value, minCoordsInViewport);
                
                // Example: three images 200 wide, spacing 40, first background 100 wide: 240 + 50,
                // then +240, then +240 gives 770; minus one spacing gives 730.
                width += rectTransform.sizeDelta.x + spacing;

                // Adjust with background image
                if(i == 0)
                {
                    width += brickImage.GetBackgroundSizeDelta().x / 2.0f;
                }

                // Reset State of the BrickImage GameObject
                this._brickImages[i].SetActive(false);
                brickAndCountPair.Key.gameObject.SetActive(false);
                i++;
            }

            // Spacing has to be applied only between brickimages and not at the end
            width -= spacing;

            // Scaling
            var factor = 1.0f;

            // Example: a 600-wide panel and 730 of content give 600 / 730 * 0.8, about 0.66.
            // Spacing is not scaled, so the recomputed width is not exactly 80% of the panel.
            if (width > this.bricksPanel.GetComponent<RectTransform>().rect.width)
            {
                factor = this.bricksPanel.GetComponent<RectTransform>().rect.width / width * 0.8f;
            }

            // Widths are recomputed only if a scale was applied, using the same rule as the first
            // pass.
            if (!Mathf.Approximately(factor, 1.0f))
            {
                width = 0.0f;

                foreach (var image in this._brickImages)
                {
                    var rectTransform = image.GetComponent<RectTransform>();
                    rectTransform.sizeDelta *= factor;

                    width += rectTransform.sizeDelta.x + spacing;

                    // Adjust with background image
                    if(image == this._brickImages[0])
                    {
                        width += image.GetComponent<BrickImage>().GetBackgroundSizeDelta().x / 2.0f;
                    }
                }

                // Spacing has to be applied only between brickimages and not at the end
                width -= spacing;
            }

            // Center
            var endPositions = new List<Vector2>();
            // Starts at the left edge of the centered row. With the numbers above (width 730, rect
            // 200, background 100), the first center is -365 + 100 + 50 = -215 and posX becomes
            // -25. The second center is then 75 and the third 315.
            float posX       = -width / 2.0f;

            for (var x = 0; x < this._brickImages.Count; x++)
            {
                var rect =  this._brickImages[x].GetComponent<RectTransform>().rect;
                var brickImage = this._brickImages[x].GetComponent<BrickImage>();

                if (x == 0)
                {
                    var size = brickImage.GetBackgroundSizeDelta();
                    endPositions.Add(new Vector2(posX + rect.width / 2.0f + size.x / 2.0f, 0.0f));
                    posX += rect.width + size.x + spacing;
                }
                else
                {
                    endPositions.Add(new Vector2(posX + rect.width / 2.0f, 0.0f));
                    posX += rect.width + spacing;
                }
            }

            // Compute animation targets
            DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent -= EopSmallCallback;
            DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent += EopSmallCallback;

            // Clicked EOP brick may not have changed rotation
            var targetPosition = this.ComputeTargetPosition();

            this._brickImages[0].SetActive(true);

            //We need to reparent the first brick image, because the greyBackground uses a parentConstrainer to follow the rotation of the Eop part
            Transform imageParent = _brickImages[0].transform.parent;
            // Restored to imageParent once the first slide finishes.
            _brickImages[0].transform.SetParent(rootPanel.transform);

            // First brick animation manualy harcoded in C# code
            var startPosition = targetPosition;
            var endPosition   = Vector2.zero;
            // Starts the image at the size that matches the brick's on-screen height, so it
            // appears to grow out of the brick.
            var startScale    = Vector2.one * this.GetScaleFactor(this._brickImages[0].GetComponent<BrickImage>().Image.gameObject);
            var endScale      = Vector2.one;

            // Set before the next yield so LateUpdate holds the image at the brick position from
            // this frame on.
            this._overrideAnimatorObject   = this._brickImages[0];
            this._overrideAnimatorPosition = startPosition;
            this._overrideAnimatorScale    = startScale;

            // Play "Handling - Open" Tween
            this.StartCoroutine(Utils.WaitAndActionCo(this.showWidgetTime, () => // Audio should play at half-animation
            {
                DbixApplication.Instance.DbixUI.StepPanelUI.animator.PulseTrigger(UIAnimationController.ANIM_CONFLICTING_ELEMENTS);
            }));

            // Show panel
            yield return this.AnimateAlpha(this._mainCanvasGroup, 0.0f, 1.0f, this.showWidget, this.showWidgetTime);
            // Runs after the fade has finished, moving the image from the brick position to the
            // panel center while scaling it to 1.
            yield return AnimateFirstBrick(this._brickImages[0], startPosition, endPosition, startScale, endScale, this.slideToPosition, this.slideTime);
            
            this._brickImages[0].transform.SetParent(imageParent);

            yield return new WaitForSeconds(showTime);

            // Second slide, from the center to the first row slot; start and end scale are both
            // the current localScale, so size does not change.
            startPosition = Vector2.zero;
            endPosition = endPositions[0];
            startScale = this._brickImages[0].GetComponent<RectTransform>().localScale;
            endScale = this._brickImages[0].GetComponent<RectTransform>().localScale;
            yield return AnimateFirstBrick(this._brickImages[0], startPosition, endPosition, startScale, endScale, this.slideToPosition, this.slideTime);
            
            //We need to set the local pos manualy because local pos is modified by the uiConstrainer
            for (var x = 1; x < this._brickImages.Count; x++)
            {
                // Written after the slides, so the final slot positions replace any earlier
                // layout.
                this._brickImages[x].GetComponent<RectTransform>().anchoredPosition = endPositions[x];
            }
            
            // Show the other brick images
            for (var x = 1; x < this._brickImages.Count; x++)
            {
                this._brickImages[x].SetActive(true);
                // Example: three extra images with delay 0.2 take 0.6 seconds to appear.
                this._brickImages[x].GetComponent<Animator>().PulseTrigger(this.ANIM_SHOW_CONFLICTING_BRICK);                
                yield return new WaitForSeconds(this.delay);
            }

            // With the default values, 0.2 minus 0.2, this waits zero seconds.
            yield return new WaitForSeconds(this.animTime - this.delay);

            // Start focus on brick Image and fadeout the oher brick images
            this._brickImages[0].GetComponent<BrickImage>().StartFocusAnimation();

            for (var x = 1; x < this._brickImages.Count; x++)
            {
                this._brickImages[x].GetComponent<Animator>().PulseTrigger(this.ANIM_FADEOUT_CONFLICTING_BRICK);
            }

            yield return new WaitForEndOfFrame();
            // The close listener is added only after the whole opening sequence, so background
            // clicks during it do nothing.
            this.widgetBackground.GetComponent<Button>().onClick.AddListener(this.Close);
        }

        /// <summary>
        /// Exists only to unsubscribe itself the first time the EOP manager raises the event.
        /// </summary>
        private void EopSmallCallback()
        {
            DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent -= EopSmallCallback;
        }

        /// <summary>
        /// Sizes targetPanel to the EOP camera's normalized viewport rect times the mainPanel size.
        /// For example, a camera rect x of 0.7 on a 1920-wide panel gives anchoredPosition.x 1344,
        /// and a width of 0.3 gives sizeDelta.x 576. The button's BrickCenter is divided per axis
        /// by the panel's lossyScale and placed on target. Target is briefly parented to rootPanel
        /// to read its anchored position there, then put back and hidden.
        /// </summary>
        private Vector2 ComputeTargetPosition()
        {
            // Get rect info
            var eopCameraRect  = DbixApplication.Instance.DbixUI.EopManager.EopCamera.GetComponent<Camera>().rect;
            var targetPanelRect = this.targetPanel.GetComponent<RectTransform>();
            var mainPanelRect = this.mainPanel.GetComponent<RectTransform>().rect;

            // Setup
            targetPanelRect.anchoredPosition = new Vector2(eopCameraRect.x * mainPanelRect.width, eopCameraRect.y * mainPanelRect.height);
            targetPanelRect.sizeDelta = new Vector2(eopCameraRect.width * mainPanelRect.width, eopCameraRect.height * mainPanelRect.height);
            
            // Compute
            var targetPanelRectScale = targetPanelRect.lossyScale;
            var brickCenter = this._indicatorClicked.GetComponent<ConflictingElementsButton>().BrickCenter;
            brickCenter = new Vector3(brickCenter.x / targetPanelRectScale.x, brickCenter.y / targetPanelRectScale.y, brickCenter.z / targetPanelRectScale.z);
            this.target.GetComponent<RectTransform>().anchoredPosition3D = brickCenter;
            
            // SetParent keeps the world position by default, so the anchoredPosition read next is
            // expressed relative to rootPanel.
            this.target.transform.SetParent(this.rootPanel.transform);
            var targetPosition   = this.target.GetComponent<RectTransform>().anchoredPosition;
            this.target.transform.SetParent(this.targetPanel.transform);
            this.target.SetActive(false);
            return targetPosition;
        }

        /// <summary>
        /// True when at least one conflicting brick is not yet mounted at this brick's step.
        /// </summary>
        public bool HasConflictingBricks(Brick brick)
        {
            var conflictingBricks = this.GetAllUnmountedConflictedBricks(brick);
            return conflictingBricks != null && conflictingBricks.Count > 0;
        }

        /// <summary>
        /// Starts from every conflicting brick and removes those whose step lies between 0 and the
        /// brick's own step, meaning already mounted. Example: a brick at step 5 with conflicts at
        /// steps 3, 8 and Int32.MaxValue keeps the bricks at 8 and MaxValue. A brick with no entry
        /// gives an empty list.
        /// </summary>
        private List<Brick> GetAllUnmountedConflictedBricks(Brick brick)
        {
            List<Brick> conflictingBricks = new List<Brick>();

            if (this._conflictingBrickMapping.ContainsKey(brick))
            {
                var currentStep = this._conflictingBrickMapping[brick].StepIndex;
                conflictingBricks.AddRange(this._conflictingBrickMapping[brick].ConflictingBricks.Keys);

                foreach (var conflictingBrickPair in this._conflictingBrickMapping[brick].ConflictingBricks)
                {
                    var conflictingBrick     = conflictingBrickPair.Key;
                    var conflictingBrickStep = conflictingBrickPair.Value;

                    if (conflictingBrickStep >= 0 && conflictingBrickStep <= currentStep)
                    {
                        conflictingBricks.Remove(conflictingBrick);
                    }
                }
            }

            return conflictingBricks;
        }

        /// <summary>
        /// Same filtering as GetAllUnmountedConflictedBricks, with a final GetUniques call on the
        /// list.
        /// </summary>
        private List<Brick> GetUniqueUnmountedConflictedBricks(Brick brick)
        {
            List<Brick> conflictingBricks = new List<Brick>();

            if (this._conflictingBrickMapping.ContainsKey(brick))
            {
                var currentStep = this._conflictingBrickMapping[brick].StepIndex;
                conflictingBricks.AddRange(this._conflictingBrickMapping[brick].ConflictingBricks.Keys);

                foreach (var conflictingBrickPair in this._conflictingBrickMapping[brick].ConflictingBricks)
                {
                    var conflictingBrick     = conflictingBrickPair.Key;
                    var conflictingBrickStep = conflictingBrickPair.Value;

                    if (conflictingBrickStep >= 0 && conflictingBrickStep <= currentStep)
                    {
                        conflictingBricks.Remove(conflictingBrick);
                    }
                }

                conflictingBricks = conflictingBricks.GetUniques();
            }

            return conflictingBricks;
        }
        
        /// <summary>
        /// Builds one hidden SceneBrick per brick: the clicked brick first, then its unique
        /// unmounted conflicts. Each brick's draft comes from the mapping, and every created brick
        /// is also kept in _sceneBricks so Clear can destroy it. The clicked brick carries its
        /// count and the others carry 0.
        /// </summary>
        private Dictionary<SceneBrick, int> GetConflictingSceneBricks(DBIXBrick eopBrick)
        {
            // get the conflicting bricks
            var conflictingBricks = this.GetUniqueUnmountedConflictedBricks(eopBrick.SceneBrick.Brick);
            
            var result = new Dictionary<SceneBrick, int>();
            var index  = 0;
            conflictingBricks.Insert(0, eopBrick.SceneBrick.Brick);
            
            foreach (var conflictingBrick in conflictingBricks)
            {
                // The name combines the design id and the running index, so duplicates of one
                // design stay distinct.
                GameObject sceneBrickGO = new GameObject($"{conflictingBrick.Design.Id}-{index}");
                SceneBrick sceneBrick = sceneBrickGO.AddComponent<SceneBrick>();
                CompoundEntityTracker.Instance.Register(sceneBrick.gameObject, this._conflictingBrickMapping[conflictingBrick].Draft);

                try
                {
                    // A failed bag lookup is only logged; the brick is still set up without a bag.
                    sceneBrick.Bag = DbixApplication.Instance.BuildingInstruction.GetBagForBrick(conflictingBrick);
                }
                catch
                {
                    LEGOLogger.LogInfo("Bag number parse error for brick Design -> " + conflictingBrick.Design.Id);
                }

                // Pass the brick first part transformation depending on the config.
                if (!sceneBrick.Setup(this._conflictingBrickMapping[conflictingBrick].Draft, conflictingBrick, DbixApplication.Instance.DbixAppConfig.UseBrickFirstPartTransformation, true))
                {
                    sceneBrickGO.LEGODestroy();
                    continue;
                }

                sceneBrick.transform.SetParent(this.transform, true);
                // Every copy sits at the origin with the clicked brick's rotation, so all
                // snapshots share one orientation.
                sceneBrick.transform.SetPositionAndRotation(Vector3.zero, eopBrick.SceneBrick.transform.rotation);
                sceneBrick.gameObject.SetActive(false);

                result.Add(sceneBrick, index == 0 ? eopBrick.Count : 0);
                this._sceneBricks.Add(sceneBrick);
                index = index + 1;
            }

            // change the layers to SNAPSHOT
            foreach (var sceneBrick in result)
            {
                foreach (var r in sceneBrick.Key.GetComponentsInChildren<Renderer>())
                {
                    // RenderQueue.Transparent is 3000; a renderer at or above it goes to the
                    // transparent snapshot layer, and lower queues such as Geometry (2000) go to
                    // the plain snapshot layer.
                    if (r.sharedMaterial.renderQueue >= (int)RenderQueue.Transparent)
                    {
                        r.gameObject.layer = (int)RenderingManager.SNAPSHOT_TRANSPARENT_LAYER;
                    }
                    else
                    {
                        r.gameObject.layer = (int)RenderingManager.SNAPSHOT_LAYER;
                    }
                }
            }

            return result;
        }

        private void Close()
        {
            // Added as the background button's click listener at the end of OpenCoroutine.
            this.StartCoroutine(this.CloseCoroutine());
        }

        /// <summary>
        /// Listeners are removed first so further background clicks cannot start another closing
        /// coroutine.
        /// </summary>
        private IEnumerator CloseCoroutine()
        {
            // Remove listeners
            this.widgetBackground.GetComponent<Button>().onClick.RemoveAllListeners();
            yield return new WaitForEndOfFrame();

            // Play close widget SFX
            DbixApplication.Instance.DbixUI.StepPanelUI.animator.PulseTrigger(UIAnimationController.ANIM_CONFLICTING_ELEMENTS);

            // Reset rotation
            DbixApplication.Instance.DbixUI.EopManager.eopCollapseButton.RotateImage(false, true);
            DbixApplication.Instance.DbixUI.EopManager.eopZoomButton.RotateImage(false, true);

            //We need to reparent the brick image, because the greyBackground uses a parentConstrainer to follow the rotation of the Eop part
            _brickImages[0].GetComponent<BrickImage>().Image.transform.SetParent(rootPanel.transform);

            var image = this._brickImages[0].GetComponent<BrickImage>().Image;

            // Clicked EOP brick has not changed rotation
            var startingScale = Vector2.one;
            // The reverse of the opening slide: from scale 1 and the current position back to the
            // brick's on-screen size and center.
            var endingScale = Vector2.one * GetScaleFactor(image.gameObject);

            var startingPosition = image.GetComponent<RectTransform>().anchoredPosition;
            var endingPosition = ComputeTargetPosition();

            // Overrides brick image position
            StartCoroutine(AnimateFirstBrick(image.gameObject, startingPosition, endingPosition, startingScale, endingScale, this.slideToPosition, this.slideTime));

            // Restore canvas alpha
            yield return AnimateAlpha(this._mainCanvasGroup, 1.0f, 0.0f, this.slideToPosition, this.slideTime);

            // Show brick in EOP
            this.ShowBrickInEop(true);

            // Destroy image
            image.gameObject.SetActive(false);
            RenderingCamera renderingCamera = DbixApplication.Instance.DbixUI.EopManager.GetComponent<RenderingCamera>();

            // The EOP camera is kept dirty for half a second so the restored brick is rendered,
            // and then the flag is cleared.
            if (!renderingCamera.IsDirty())
            {
                renderingCamera.SetDirty(true);
            }

            yield return new WaitForSeconds(0.5f);
            renderingCamera.SetDirty(false);

            Object.Destroy(image.gameObject);
            // Clearing this here means nothing that reads the clicked indicator may run until the
            // next click.
            this._indicatorClicked = null;
            this.rootPanel.SetActive(false);

            // Resumes the render mechanism
            if (OnDemandRenderingController.Instance != null)
            {
                OnDemandRenderingController.Instance.StartOnDemandRendering(true);
            }

            // Unlock zones
            InputManager.Instance.UnlockZones(InputManager.Zone.ALL);

            // Hide panel
            this.Visible = false;
            // Raised last, once the panel, rendering, input and Visible are all back to their
            // closed state.
            this.ConflictingElementsEndedEvent?.Invoke();
        }

        /// <summary>
        /// Toggles the 3D brick and switches the button between a checkmark and hidden.
        /// </summary>
        private void ShowBrickInEop(bool show)
        {
            var conflictingElementButton = this._indicatorClicked.GetComponent<ConflictingElementsButton>();
            conflictingElementButton.Brick.gameObject.SetActive(show);
            
            if (show)
            {
                conflictingElementButton.ShowCheckmark();
            }
            else
            {
                conflictingElementButton.HideButton();
            }
        }

        /// <summary>
        /// Existing listeners are removed before adding, so registering a button again still leaves
        /// it with one listener.
        /// </summary>
        public void Register(ConflictingElementsButton button)
        {
            this._conflictingIndicators.Add(button);
            button.RemoveAllListeners();
            button.AddListener(() =>
            {
                this.IndicatorButtonCallback(button);
            });
        }

        public void Unregister(ConflictingElementsButton button)
        {
            this._conflictingIndicators.Remove(button);
            button.RemoveAllListeners();            
        }

        /// <summary>
        /// The button is stored before Open so the geometry helpers can read its BrickCenter and
        /// BrickHeight.
        /// </summary>
        private void IndicatorButtonCallback(ConflictingElementsButton button)
        {           
            this._indicatorClicked = button.gameObject;
            this.Open(button.Brick);
        }

        /// <summary>
        /// Does not move the image itself; it writes target values that LateUpdate applies. It
        /// waits one frame first, then maps elapsed/animationTime through the curve, for example
        /// 0.15 of 0.3 seconds evaluates the curve at 0.5. LerpUnclamped lets curve values outside
        /// 0 to 1 overshoot the endpoints. The end values are snapped and held for one more frame
        /// before the override is released. An animationTime of 0 skips straight to the snap.
        /// </summary>
        private IEnumerator AnimateFirstBrick(GameObject image,
            Vector2 startPosition, Vector2 endPosition,
            Vector2 startScale, Vector2 endScale,
            AnimationCurve animationCurve, float animationTime)
        {
            this._overrideAnimatorObject = image;

            var elapsedTime = 0.0f;
          
            this._overrideAnimatorPosition = startPosition;
            this._overrideAnimatorScale    = startScale;

            yield return new WaitForEndOfFrame();

            while (elapsedTime < animationTime)
            {
                this._overrideAnimatorPosition = Vector2.LerpUnclamped(startPosition, endPosition, animationCurve.Evaluate(elapsedTime / animationTime));
                this._overrideAnimatorScale    = Vector2.LerpUnclamped(startScale, endScale, animationCurve.Evaluate(elapsedTime / animationTime));
                elapsedTime                    += Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }

            this._overrideAnimatorPosition = endPosition;
            this._overrideAnimatorScale    = endScale;
            yield return new WaitForEndOfFrame();

            this._overrideAnimatorObject = null;
        }

        /// <summary>
        /// Same timing scheme as AnimateFirstBrick but writes alpha directly, with no initial wait
        /// and no hold frame after the final value.
        /// </summary>
        private IEnumerator AnimateAlpha(CanvasGroup canvasGroup, float startValue, float endValue, AnimationCurve animationCurve, float animationTime)
        {
            var elapsedTime = 0.0f;

            while (elapsedTime < animationTime)
            {
                canvasGroup.alpha = Mathf.LerpUnclamped(startValue, endValue, animationCurve.Evaluate(elapsedTime / animationTime));
                elapsedTime += Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }

            canvasGroup.alpha = endValue;
        }

        /// <summary>
        /// Running in LateUpdate lets the override replace positions and scales set earlier in the
        /// same frame.
        /// </summary>
        private void LateUpdate()
        {
            if (this._overrideAnimatorObject != null)
            {
                var rectTransform = this._overrideAnimatorObject.GetComponent<RectTransform>();

                rectTransform.anchoredPosition = this._overrideAnimatorPosition;
                rectTransform.localScale       = this._overrideAnimatorScale;
            }
        }

        /// <summary>
        /// Object.Destroy takes effect at the end of the frame, so the children disappear then,
        /// while _brickImages is emptied at once.
        /// </summary>
        private void Clear()
        {
            foreach (Transform child in this.bricksPanel.transform)
            {
                Object.Destroy(child.gameObject);
            }

            this._brickImages.Clear();

            foreach (var sceneBrick in this._sceneBricks)
            {
                // The drafts stay loaded for the next open: the copy leaves the tracker without
                // unloading them.
                CompoundEntityTracker.Instance.Remove(sceneBrick.gameObject);
                sceneBrick.GetComponent<CompoundEntityInstance>().UnloadCompoundEntity = null;
                sceneBrick.gameObject.LEGODestroy();
            }

            this._sceneBricks.Clear();
        }

        /// <summary>
        /// Ratio of the button's BrickHeight to the image height, taken as a fraction of the
        /// bricksPanel height, times the EOP camera's normalized viewport height. Example:
        /// BrickHeight 0.5, an image 200 tall in an 800-tall panel (0.25) and a camera height of
        /// 0.4 give 0.5 / 0.25 * 0.4 = 0.8.
        /// </summary>
        private float GetScaleFactor(GameObject image)
        {
            // Get rect info
            var eopCameraRect = DbixApplication.Instance.DbixUI.EopManager.EopCamera.GetComponent<Camera>().rect;
            var canvasRect = this.bricksPanel.GetComponent<RectTransform>().rect;

            // Compute factor
            var brickRectHeight = this._indicatorClicked.GetComponent<ConflictingElementsButton>().BrickHeight;
            var imageRectHeight = image.GetComponent<RectTransform>().rect.height / canvasRect.height;

            return brickRectHeight / imageRectHeight * eopCameraRect.height;
        }
    }
}
