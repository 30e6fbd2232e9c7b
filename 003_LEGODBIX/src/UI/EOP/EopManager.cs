/*
 * Drives the EOP panel of a step player. When a step is prepared, it returns the previous brick
 * groups to EopCreator and has it build new ones. It then lays them out in a grid sized to the
 * camera and hands them to the rendering camera and the UI layer manager. ShowFullscreenEop and
 * CloseFullscreenEop set animator parameters and raise IsAnimating; CameraAnimationEnded then
 * flips the HIDDEN/SMALL/FULLSCREEN state and clears that flag. Initialize must run before any
 * step callback, because it fetches the sibling components, creates the root and makes the
 * subscriptions that ExitPlayerCallback removes. Much of the behaviour is gated by boolean
 * parameters read from the shared step-panel animator.
 */
namespace LEGO.DBIX.UI.EOP
{
  using LEGO.DBIX.ConflictingElements;
  using LEGO.ModelSDK;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;
  using UnityEngine.EventSystems;
  using UnityEngine.UI;

  /// <summary>
  /// Receives animated-transition messages through IDbixMessageReceiver and raises its four events
  /// whenever the EOP is shown, hidden, made small or made fullscreen.
  /// </summary>
  public class EopManager : MonoBehaviour, IDbixMessageReceiver
  {
    public delegate void EOPSmallHandler();

    public delegate void EOPFullscreenHandler();

    public delegate void EOPHideHandler();

    public delegate void EOPShowHandler();

    public event EOPSmallHandler EOPSmallEvent;

    public event EOPFullscreenHandler EOPFullscreenEvent;

    public event EOPHideHandler EOPHideEvent;

    public event EOPShowHandler EOPShowEvent;

    /// <summary>
    /// Only CameraAnimationEnded moves this between SMALL and FULLSCREEN after an animation.
    /// SetActive can drop it to HIDDEN, or bring it back to SMALL when the EOP is visible and not
    /// fullscreen.
    /// </summary>
    public enum EopState
    {
      HIDDEN,
      SMALL,
      FULLSCREEN
    }

    /// <summary>
    /// Inspector entry linking a canvas group to flags that say whether UpdateCanvasGroupAlpha may
    /// change it during a fade-in and during a fade-out.
    /// </summary>
    [Serializable]
    private class FadeCanvasGroupInfo
    {
      public CanvasGroupSO canvasGroupLink;

      public bool fadeIn;

      public bool fadeOut;
    }

    [SerializeField]
    private Canvas eopCanvas;

    [SerializeField]
    private Button eopButton;

    [SerializeField]
    private Image backgroundEOPImage;

    [SerializeField]
    private FranchiseData franchiseData;

    /// <summary>
    /// Upper bound for CurvaturePercent. UpdateCurvature interpolates from 0 to this value, so
    /// progress 0.5 with the default 0.25 gives 0.125.
    /// </summary>
    [SerializeField]
    private float maxCurvaturePercent = 0.25f;

    /// <summary>
    /// Groups faded while ANIM_FORCE_BORDER_BIG_EOP is set. Setup resolves them lazily into the two
    /// parallel lists below, index for index.
    /// </summary>
    [SerializeField]
    private List<FadeCanvasGroupInfo> fadeUICanvasGroupsLinksForManualEop;

    /// <summary>
    /// Entry i is the resolved canvas group for inspector entry i. The next list holds the alpha
    /// remembered for it, which decides whether it may be faded in.
    /// </summary>
    private readonly List<CanvasGroup> _fadeCanvasGroupsInfoForManualEop = new List<CanvasGroup>();

    private readonly List<float> _fadeCanvasGroupsAlphaForManualEop = new List<float>();

    /// <summary>
    /// Same role as the manual lists, but used while ANIM_FORCE_BORDER_BIG_EOP is false. Initialize
    /// may append previousButtonCanvasGroup to this list.
    /// </summary>
    [SerializeField]
    private List<FadeCanvasGroupInfo> fadeUICanvasGroupLinksForAutoEop;

    private readonly List<CanvasGroup> _fadeCanvasGroupsInfoForAutoEop = new List<CanvasGroup>();

    private readonly List<float> _fadeCanvasGroupsAlphaForAutoEop = new List<float>();

    [SerializeField]
    private FadeCanvasGroupInfo previousButtonCanvasGroup;

    [SerializeField]
    public EopButtonSizeController eopCollapseButton;

    [SerializeField]
    public EopButtonSizeController eopZoomButton;

    /// <summary>
    /// Gap added between columns (x) and between rows (y). Its z is 0 after the Vector2-to-Vector3
    /// cast, so the row step in z only comes from brick sizes.
    /// </summary>
    [SerializeField]
    private Vector2 eopSpacer = Vector2.zero;

    private EopCreator _eopCreator;

    private List<EopBrickGroup> _eopBricksList;

    /// <summary>
    /// Width and camera-projected height of each brick group. SortEopBricks clears and refills it
    /// on every sort, and CreateBricksGrid reads it.
    /// </summary>
    private Dictionary<EopBrickGroup, Rect> _brickScreenRect = new Dictionary<EopBrickGroup, Rect>();

    /// <summary>
    /// Layout area returned by PlaceBricksInGrid. RePrepareEop and the gizmo drawing reuse it.
    /// </summary>
    private Bounds _areaBounds;

    /// <summary>
    /// Orthographic sizes at which label sizes are measured. Label sizes for any other camera size
    /// are interpolated between these two samples.
    /// </summary>
    private float _minOrthographicSize = 0.01f;

    private float _maxOrthographicSize = 100.0f;

    /// <summary>
    /// Label sizes in world units at the min and max orthographic size. A value of -1 means not yet
    /// measured, and CreateBricksGrid fills them on first use.
    /// </summary>
    private float _minBrickCountSize = -1.0f;

    private float _maxBrickCountSize = -1.0f;

    private float _minStickerNumberSize = -1.0f;

    private float _maxStickerNumberSize = -1.0f;

    private EopUILayerManager _eopUiLayerManager;

    /// <summary>
    /// Set after a subbuild transition has already prepared the EOP, so the next
    /// PreprocessStepCallback is consumed without rebuilding.
    /// </summary>
    private bool _skipPrepareEop;

    /// <summary>
    /// Set true by SetAutoFullScreenFlag and at the end of ClickFullScreenEop. ClickFullScreenEop
    /// can lower it for one replayed click, which suppresses the click sound and the SMALL-state
    /// button rotations.
    /// </summary>
    private bool _playSound;

    private Coroutine _setDirtyCoroutine;

    /// <summary>
    /// Forward step whose EOP rebuild was deferred by PreprocessStepCallback. The argument-less
    /// PrepareEop consumes it and clears it.
    /// </summary>
    private StepTransition _cachedStepTransition;

    private Animator _stateMachineAnimator = default;

    private UIAnimationController _uiAnimationController;

    /// <summary>
    /// True from Initialize until the first PostStepCallback. While set, PreprocessStepCallback
    /// never defers, and the auto transition skips its fade.
    /// </summary>
    private bool _justEnteredPath = false;

    public bool AutoFullScreenOn { get; private set; }

    public EopCamera EopCamera { get; private set; }

    public EopRenderingCamera EopRenderingCamera { get; private set; }

    public EopCollapseController EopCollapseController { get; private set; }

    public EopState State { get; private set; }

    public GameObject EopRoot { get; private set; }

    public FranchiseData FranchiseData => franchiseData;

    public float CurvaturePercent { get; set; }

    public Color EopBackgroundCurrentColor { get; set; }

    public Color EopBackgroundColorSmall { get; private set; }

    public Color EopBackgroundColorLarge { get; private set; }

    /// <summary>
    /// Set in OnEnable and at animated transitions other than multibuild. Cleared after each step,
    /// after a slide, and on a back step from an augmented step in auto fullscreen. While set,
    /// steps are rebuilt immediately.
    /// </summary>
    public bool JustEnabled { get; set; } = false;

    public bool IsAnimating { get; private set; }

    /// <summary>
    /// Set by other code when a step change came from the EOP. PostStepCallback then vibrates and
    /// closes fullscreen silently, and SetActive leaves State untouched while it is set.
    /// </summary>
    public bool PrevFromEop { get; set; } = false;

    private void Awake()
    {
      this.EopCollapseController = this.eopCollapseButton.GetComponent<EopCollapseController>();
    }

    private void Start()
    {
      // Puts the background's parent and the canvas on the EOP layers defined by RenderingManager.
      // The button stays non-interactable until it is enabled later.
      this.backgroundEOPImage.transform.parent.gameObject.layer = (int)RenderingManager.EOP_BACKGROUND_LAYER;
      this.eopCanvas.gameObject.layer = (int)RenderingManager.EOP_UI_LAYER;

      this.EnableEOPButton(false);
    }

    /// <summary>
    /// Removes itself from the event before raising EOPSmallEvent, so it fires once for each
    /// subscription made in CameraAnimationEnded.
    /// </summary>
    private void ConflictingElementsEndedCallback()
    {
      ConflictingElementsController.Instance.ConflictingElementsEndedEvent -= this.ConflictingElementsEndedCallback;
      this.EOPSmallEvent?.Invoke();
    }

    /// <summary>
    /// Rebuilds both output lists from the inspector entries, so index i matches
    /// fadeCanvasGroupInfos[i]. Each group's alpha is captured as it is at the moment of the call.
    /// </summary>
    private void Setup(List<CanvasGroup> fadeCanvasGroup, List<float> fadeCanvasGroupAlpha, List<FadeCanvasGroupInfo> fadeCanvasGroupInfos)
    {
      fadeCanvasGroup.Clear();
      fadeCanvasGroupAlpha.Clear();

      for (int i = 0; i < fadeCanvasGroupInfos.Count; ++i)
      {
        fadeCanvasGroup.Add(fadeCanvasGroupInfos[i].canvasGroupLink.canvasGroup);
        fadeCanvasGroupAlpha.Add(fadeCanvasGroup[i].alpha);
      }
    }

    private void RegisterForMessages(bool register)
    {
      if (register)
      {
        DbixMessageManager.Instance.Register(this, DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_STARTED);
        DbixMessageManager.Instance.Register(this, DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_ENDED);
      }
      else
      {
        DbixMessageManager.Instance.Unregister(this, DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_STARTED);
        DbixMessageManager.Instance.Unregister(this, DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_ENDED);
      }
    }

    /// <summary>
    /// Sets up in this order: animator, state SMALL, sibling components, colours, sizes, root,
    /// subscriptions, then the ready message. The small colour keeps the franchise alpha, while the
    /// large colour is the same colour forced opaque. Button size 0 and curvature 1 match the small
    /// panel's starting look.
    /// </summary>
    public void Initialize()
    {
      this.CurvaturePercent = this.maxCurvaturePercent;

      _justEnteredPath = true;
      _stateMachineAnimator = DbixApplication.Instance.DbixUI.StepPanelUI.animator;

      //This line is needed because the animator stays in memory:
      _stateMachineAnimator.Rebind();
      //  When the user leaves the path, this component
      //  will be temporarily set to false (on the OnDisabled function)
      //  and will be restored to true if the user enters another path. But, if it
      //  does not enter another path, so the component is never enabled again and every time that
      //  user goes back to main screen the parameters are the same of the last step of the leaved path.
      _stateMachineAnimator.enabled = true;
      _uiAnimationController = _stateMachineAnimator.GetComponent<UIAnimationController>();

      this.State = EopState.SMALL;
      // Activating runs OnEnable, which reads the animator and UI animation controller assigned
      // just above.
      this.gameObject.SetActive(true);
      this._eopCreator = this.GetComponent<EopCreator>();
      this.EopCamera = this.GetComponent<EopCamera>();
      this.EopCamera.Initialize();
      Color backgroundColor = this.franchiseData.GetEopBackgroundColor();
      this.EopBackgroundColorSmall = backgroundColor;
      this.EopBackgroundColorLarge = new Color(backgroundColor.r, backgroundColor.g, backgroundColor.b, 1);
      this.EopBackgroundCurrentColor = backgroundColor;
      this.UpdateEopButtonsSize(0);
      this.UpdateCurvature(1);
      this._eopCreator.Initialize(this.EopCamera);
      this.EopRoot = this._eopCreator.CreateEopRoot();
      this._eopBricksList = new List<EopBrickGroup>();
      DbixApplication.Instance.Player.PreprocessStepEvent += this.PreprocessStepCallback;
      DbixApplication.Instance.ExitPlayerEvent += this.ExitPlayerCallback;
      DbixApplication.Instance.Player.PreStepEvent += this.PreStepCallback;
      DbixApplication.Instance.Player.PostStepEvent += this.PostStepCallback;
      DbixApplication.Instance.Player.SlidingEndedEvent += this.SlidingEndedCallback;
      this.RegisterForMessages(true);
      // Clearing first keeps repeated Initialize calls from stacking click handlers on the EOP
      // button.
      this.eopButton.onClick.RemoveAllListeners();
      // Rotates the zoom and collapse images according to the state before the click, then toggles
      // through EopPanelClicked. The rotations in SMALL happen only while _playSound is set.
      this.eopButton.onClick.AddListener(() =>
      {
        if (this.State == EopState.SMALL)
        {
          if (_playSound)
          {
            this.eopZoomButton.RotateImage(true);
          }

          if (this.EopCamera.CameraState == EopCamera.CameraStates.CollapsedPartial &&
              _playSound)
          {
            this.eopCollapseButton.RotateImage(false, true);
          }
        }

        if (this.State == EopState.FULLSCREEN)
        {
          this.eopZoomButton.RotateImage(false);
          if (this.EopCamera.CameraState == EopCamera.CameraStates.CollapsedPartial)
          {
            this.eopCollapseButton.RotateImage(true, true);
          }
        }

        EopPanelClicked();
      });

      this.eopZoomButton.onClick.AddListener(this.EopPanelClicked);

      this.EopRenderingCamera = this.GetComponent<EopRenderingCamera>();
      this.EopRenderingCamera.Init();
      this._eopUiLayerManager = this.GetComponent<EopUILayerManager>();
      this._eopUiLayerManager.Init(this.EopRenderingCamera, this.EopCamera, this.eopCanvas);

      // When the config disables the fullscreen back button, the previous-button group joins the
      // auto fade list and fades with the other auto groups.
      if (!DbixApplication.Instance.DbixAppConfig.EopFullScreenBackButtonEnabled)
      {
        this.fadeUICanvasGroupLinksForAutoEop.Add(this.previousButtonCanvasGroup);
      }

      // Tells listeners the manager is ready, after all components are initialized.
      DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_EOP_MANAGER_READY);
    }

    /// <summary>
    /// In auto fullscreen, stepping back out of an augmented step clears JustEnabled, so the next
    /// preprocess may defer again.
    /// </summary>
    private void PreStepCallback(StepTransition stepTransition)
    {
      if (stepTransition.IsBackFromAugmentedStep)
      {
        if(this.AutoFullScreenOn)
        {
          this.JustEnabled = false;
        }
      }
    }

    private void SlidingEndedCallback(StepInfo stepinfo, Action slideendedprocessed)
    {
      this.JustEnabled = false;
    }

    /// <summary>
    /// Waits before enabling the button, but stops at once if the animator is already collapsed,
    /// leaving the button disabled.
    /// </summary>
    private IEnumerator EnableEopButtonCoroutine(float time)
    {
      if (this._stateMachineAnimator.GetBool(UIAnimationController.ANIM_COLLAPSED))
      {
        yield break;
      }
      yield return new WaitForSeconds(time);
      EnableEOPButton();
    }

    /// <summary>
    /// Does nothing while the step panel shows the bag. Otherwise it also re-arms _playSound.
    /// </summary>
    public void SetAutoFullScreenFlag(bool autoEopOn)
    {
      if (DbixApplication.Instance.DbixUI.StepPanelUI.ShowingBag) return;
      this._playSound = true;
      if (this.AutoFullScreenOn != autoEopOn)
      {
        this.AutoFullScreenOn = autoEopOn;
      }
    }

    /// <summary>
    /// Undoes Initialize: drops every subscription and message registration, resets the camera,
    /// returns the bricks to EopCreator and destroys the root before hiding.
    /// </summary>
    private void ExitPlayerCallback()
    {
      DbixApplication.Instance.Player.PreprocessStepEvent -= this.PreprocessStepCallback;
      DbixApplication.Instance.ExitPlayerEvent -= this.ExitPlayerCallback;
      DbixApplication.Instance.Player.PreStepEvent -= this.PreStepCallback;
      DbixApplication.Instance.Player.PostStepEvent -= this.PostStepCallback;
      DbixApplication.Instance.Player.SlidingEndedEvent -= this.SlidingEndedCallback;
      this.RegisterForMessages(false);
      this.EopCamera.Reset();
      this.EopCamera.EopRenderingCamera.CleanUp();
      this._eopCreator.RecycleEopBricks(this._eopBricksList);
      this._eopCreator.CleanUp();
      Destroy(EopRoot);
      this.SetActive(false);

      //When the user leaves the path, this component is disabled and will be
      //restored at the next time that the user enters into another path, or
      //during the user navigate through the steps.
      _stateMachineAnimator.enabled = false;
    }

    private void OnBackButtonPressed()
    {
      CloseFullscreenEop();
    }

    /// <summary>
    /// Defers only a forward step that has bricks and may show the EOP. The object must also be
    /// active, the temporary manual EOP on, and the path not just entered, enabled or sliding.
    /// Every other case rebuilds now, including steps with no bricks, so the EOP gets hidden. For
    /// example, step 4 to 5 in temporary manual mode is cached, while 5 to 4 rebuilds immediately.
    /// </summary>
    private void PreprocessStepCallback(StepTransition stepTransition)
    {
      if (_skipPrepareEop)
      {
        _skipPrepareEop = false;
        return;
      }

      StepInfo nextStep = stepTransition.to;
      // Labels of the previous step are removed even when the rebuild is deferred.
      this._eopUiLayerManager.ClearUIElements();

      if (gameObject.activeInHierarchy &&
          nextStep.EopBricks.Count > 0 &&
          !nextStep.DontShowEop &&
          this._stateMachineAnimator.GetBool(UIAnimationController.ANIM_TEMPORARY_MANUAL_EOP) &&
          (stepTransition.to.Index - stepTransition.from.Index) > 0 &&
          !this._justEnteredPath &&
          !this.JustEnabled &&
          !DbixApplication.Instance.DbixUI.StepPanelUI.IsSliding()
      )
      {
        _cachedStepTransition = stepTransition;
        return;
      }

      PrepareEop(stepTransition);
    }

    /// <summary>
    /// Leaving the first step of a path, or any post-enable step, re-enables deferral for later
    /// forward steps.
    /// </summary>
    private void PostStepCallback(StepTransition stepTransition)
    {
      _justEnteredPath = false;
      this.JustEnabled = false;

      if (this.PrevFromEop)
      {
        this.PrevFromEop = false;
        HapticFeedback.VibrateWeak();
        this.CloseFullscreenEop(false);
      }
    }

    /// <summary>
    /// Runs a deferred rebuild if one is cached, and otherwise does nothing.
    /// </summary>
    public void PrepareEop(bool skipAnimation = false)
    {
      if (_cachedStepTransition != null)
      {
        PrepareEop(_cachedStepTransition, skipAnimation);
        _cachedStepTransition = null;
      }
    }

    /// <summary>
    /// Rebuilds for stepTransition.to, or hides the EOP when that step has no EopBricks or has
    /// DontShowEop set. The rendering camera receives the resulting brick list in both cases.
    /// </summary>
    public void PrepareEop(StepTransition stepTransition, bool skipAnimation = false)
    {
      StepInfo nextStep = stepTransition.to;
      // The shader fade is 0 when collapsed or in auto fullscreen, and 1 otherwise. The back-step
      // branch below may set it again.
      bool isCollapsed = this.AutoFullScreenOn || this._stateMachineAnimator.GetBool(UIAnimationController.ANIM_COLLAPSED);
      Shader.SetGlobalFloat(Constants.SHADER_FADE, isCollapsed ? 0 : 1);

      if (nextStep.EopBricks.Count > 0 && !nextStep.DontShowEop)
      {
        // Stepping back while auto EOP is on switches to the temporary manual EOP. The fade is
        // then recomputed from the collapsed flag alone, since AutoFullScreenOn no longer forces
        // 0.
        if (!_justEnteredPath &&
            stepTransition.to.Index < stepTransition.from.Index &&
            this._stateMachineAnimator.GetBool(UIAnimationController.ANIM_AUTO_EOP))
        {
          this._stateMachineAnimator.SetBool(UIAnimationController.ANIM_TEMPORARY_MANUAL_EOP, true);
          Shader.SetGlobalFloat(Constants.SHADER_FADE,
            this._stateMachineAnimator.GetBool(UIAnimationController.ANIM_COLLAPSED) ? 0 : 1);
        }

        this._eopCreator.RecycleEopBricks(this._eopBricksList);

        float cameraAngle = this.EopCamera.CameraAngle;
        // The sine and cosine of the camera tilt let each group's y and z sizes be combined into
        // one projected screen height.
        float cameraAngleSine = Mathf.Sin(Mathf.Deg2Rad * cameraAngle);
        float cameraAngleCosine = Mathf.Cos(Mathf.Deg2Rad * cameraAngle);
        this._eopBricksList = this._eopCreator.Create(nextStep, cameraAngleSine, cameraAngleCosine);
        this._areaBounds = this.CreateBricksGrid(_eopBricksList, cameraAngleSine, cameraAngleCosine);

        // Viewport captured before SetupCamera. The non-initial branch positions the camera with
        // this earlier rect.
        Rect cameraViewPort = this.EopCamera.Camera.rect;
        this.EopCamera.SetupCamera(this._areaBounds);

        if (!DbixApplication.Instance.IsFourPlusSku())
          this._eopUiLayerManager.CreateUIElements(_eopBricksList);

        // Animates only a single step forward, for example 7 to 8. Jumps, back steps, slides and
        // skipAnimation never animate.
        bool animate = stepTransition.to.Index - stepTransition.from.Index == 1 && !DbixApplication.Instance.DbixUI.StepPanelUI.IsSliding() && !skipAnimation;

        // Initial and skipped transitions re-read the rect after SetupCamera and finish the resize
        // immediately with progress 1.
        if (stepTransition.IsInitial || skipAnimation)
        {
          cameraViewPort = this.EopCamera.Camera.rect;
          this.EopCamera.PositionCamera(this._areaBounds, cameraViewPort, animate);
          this.EopCamera.UpdateResizeAndRepositionCamera(1);
        }
        else
        {
          this.EopCamera.PositionCamera(this._areaBounds, cameraViewPort, animate);
        }

        SetActive(true);
      }
      else
      {
        this._eopCreator.RecycleEopBricks(this._eopBricksList);
        SetActive(false);
      }

      this.EopRenderingCamera.UpdateBrickList(this._eopBricksList);
    }

    public void RePrepareEop(bool isUnhideEOPAnimaionInProgress = false)
    {
      this.EopCamera.PositionCamera(this._areaBounds, this.EopCamera.Camera.rect, false, isUnhideEOPAnimaionInProgress);
    }

    /// <summary>
    /// Orders groups tallest first by projected height size.y*cos + size.z*sin; heights within
    /// Mathf.Epsilon compare as equal. At a 30 degree tilt, a group 2 high and 4 deep projects to
    /// 2*0.866 + 4*0.5 = 3.73. The same height, paired with the raw x size as width, fills
    /// _brickScreenRect.
    /// </summary>
    private void SortEopBricks(List<EopBrickGroup> brickGroups, float cameraAngleSine, float cameraAngleCosine)
    {
      brickGroups.Sort((a, b) =>
      {
        var boundsA = a.GetBounds();
        var boundsB = b.GetBounds();
        var projectedAY = (boundsA.size.y * cameraAngleCosine + boundsA.size.z * cameraAngleSine);
        var projectedBY = (boundsB.size.y * cameraAngleCosine + boundsB.size.z * cameraAngleSine);

        if (projectedAY < projectedBY)
        {
          return 1;
        }
        else if (Mathf.Abs(projectedAY - projectedBY) < Mathf.Epsilon)
        {
          return 0;
        }
        else
        {
          return -1;
        }
      });

      // Must be cleared before the Add calls, because Dictionary.Add throws on a key that is
      // already present.
      this._brickScreenRect.Clear();

      foreach(var group in brickGroups)
      {
        var bounds = group.GetBounds();
        var height = bounds.size.y * cameraAngleCosine + bounds.size.z * cameraAngleSine;
        var width = bounds.size.x;
        var rect = new Rect(0, 0, width, height);
        this._brickScreenRect.Add(group, rect);
      }
    }

    /// <summary>
    /// Brick-count text height in world units at the given orthographic size. It is the y span of
    /// the UI text rect converted to world, divided by the cosine of the camera angle.
    /// </summary>
    private float GetBrickCountSize(float orthographicSize)
    {
      var rect = this._eopUiLayerManager.ElementFactory.GetBrickCountUiTextRect();
      return Mathf.Abs(this.EopCamera.GetScreenToWorldDistance(rect.min, rect.max, orthographicSize).y) /
             Mathf.Cos(Mathf.Deg2Rad * this.EopCamera.CameraAngle);
    }

    /// <summary>
    /// Sticker-number text width in world units, taken from the x span of the converted rect only.
    /// </summary>
    private float GetStickerNumberSize(float orthographicSize)
    {
      var rect = this._eopUiLayerManager.ElementFactory.GetStickerNumberUiTextRect();
      return Mathf.Abs(this.EopCamera.GetScreenToWorldDistance(rect.min, rect.max, orthographicSize).x);
    }

    /// <summary>
    /// Tries every row length from 1 to the group count, packing consecutive sorted groups into
    /// rows of that length. Each try sums the row heights plus one brick-count label per full row,
    /// and widens a row by one sticker label per sticker brick. It keeps the try whose need, the
    /// larger of width and height times DefaultAspect, is smallest. The result sets the camera's
    /// orthographic size, which PlaceBricksInGrid reads next.
    /// </summary>
    private Bounds CreateBricksGrid(List<EopBrickGroup> brickGroups, float cameraAngleSine, float cameraAngleCosine)
    {
      this.SortEopBricks(brickGroups, cameraAngleSine, cameraAngleCosine);

      // Label sizes are measured only once, through the UI layer manager's element factory.
      if (this._minBrickCountSize < 0 || this._maxBrickCountSize < 0)
      {
        this._minBrickCountSize = this.GetBrickCountSize(this._minOrthographicSize);
        this._maxBrickCountSize = this.GetBrickCountSize(this._maxOrthographicSize);
      }

      if (this._minStickerNumberSize < 0 || this._maxStickerNumberSize < 0)
      {
        this._minStickerNumberSize = this.GetStickerNumberSize(this._minOrthographicSize);
        this._maxStickerNumberSize = this.GetStickerNumberSize(this._maxOrthographicSize);
      }

      // Example, with labels ignored and DefaultAspect 2, for sorted sizes (w1,h2), (w2,h1),
      // (w1,h1). Length 1 gives height 4, width 2, need 8. Length 2 gives rows 3 wide by 2 high
      // and 1 by 1, height 3, need 6. Length 3 gives height 2, width 4, need 4, so it wins.
      var bestRows = 1;
      var bestHeight = float.MaxValue;
      for (int rows = 1; rows <= brickGroups.Count; ++rows)
      {
        var height = 0f;
        var width = 0f;
        var rowWidth = new Dictionary<int, float>();
        for (int i = 0; i < brickGroups.Count;)
        {
          var rowwidth = 0f;
          var rowheight = 0f;
          for (int rowindex = 0; rowindex < rows; ++rowindex)
          {
            if (i + rowindex < brickGroups.Count)
            {
              var boundsrect = this._brickScreenRect[brickGroups[i + rowindex]];
              rowwidth += boundsrect.width;
              rowheight = rowheight < boundsrect.height ? boundsrect.height : rowheight;
            }
          }
          height += rowheight;
          // The key is the row number. With 3 per row, items 0, 3 and 6 start rows 0, 1 and 2.
          rowWidth[i/rows] = rowwidth;
          i += rows;
        }

        // Half the unlabelled height is used as the orthographic size for interpolating label
        // sizes. Mathf.Lerp clamps ortho/100 to 0..1, so anything above 100 uses the max sample.
        var ortho = height/2;
        var brickCountSize = Mathf.Lerp(this._minBrickCountSize, this._maxBrickCountSize, ortho / this._maxOrthographicSize);
        // Integer division counts only full rows. For example, 7 groups at 3 per row add 2 labels.
        height += brickCountSize * (brickGroups.Count / rows);

        var stickerNumberSize = Mathf.Lerp(this._minStickerNumberSize, this._maxStickerNumberSize, ortho / this._maxOrthographicSize);
        for (int i = 0; i < brickGroups.Count; i += rows)
        {
          for (int rowindex = 0; rowindex < rows; ++rowindex)
          {
            if (i + rowindex < brickGroups.Count && brickGroups[i + rowindex].Brick.IsStickerBrick)
            {
              rowWidth[i/rows] += stickerNumberSize;
            }
          }
        }

        width = Mathf.Max(rowWidth.Values.ToArray());
        // Compares in width units: height times the default aspect is the width that height would
        // need.
        var totalNeededHeight = width > height * this.EopCamera.DefaultAspect ? width : height * this.EopCamera.DefaultAspect;
        if (bestHeight > totalNeededHeight)
        {
          bestHeight = totalNeededHeight;
          bestRows = rows;
        }
      }

      // Converts back to a half-height. In the example above, bestHeight 4 and aspect 2 give
      // orthographic size 1.
      this.EopCamera.Camera.orthographicSize = bestHeight/this.EopCamera.DefaultAspect/2;

      return this.PlaceBricksInGrid(brickGroups, bestRows);
    }

    /// <summary>
    /// Places groups row by row, bricksPerRow per row. Each column's width is first set to the
    /// widest group in it, counting the sticker label for sticker bricks. The cursor then advances
    /// by that column width, plus spacer.x between columns, so columns line up across rows.
    /// </summary>
    private Bounds PlaceBricksInGrid(List<EopBrickGroup> brickGroups, int bricksPerRow)
    {
      // Reads the orthographic size just set by CreateBricksGrid, so these labels match the ones
      // assumed when the row length was chosen.
      var t = this.EopCamera.Camera.orthographicSize / this._maxOrthographicSize;
      var stickerNumberSize = Mathf.Lerp(this._minStickerNumberSize, this._maxStickerNumberSize, t);
      var brickCountSize = Mathf.Lerp(this._minBrickCountSize, this._maxBrickCountSize, t);

      var spacer = (Vector3)this.eopSpacer;
      Vector3 lastPosition = Vector3.zero;
      bool first = false;
      var gridBounds = new Bounds();

      Dictionary<int, float> totalWidthMeasure = new Dictionary<int, float>();

      for (int i = 0; i < bricksPerRow; ++i)
      {
        for (int j = i; j < brickGroups.Count; j += bricksPerRow)
        {
          var brickGroup = brickGroups[j];

          if (!totalWidthMeasure.ContainsKey(i))
          {
            // Starting at float.MinValue means the first group in a column always sets that
            // column's width.
            totalWidthMeasure[i] = float.MinValue;
          }

          if (brickGroup.Brick.IsStickerBrick)
          {
            if (totalWidthMeasure[i] < brickGroup.GetBounds().size.x + stickerNumberSize)
            {
              totalWidthMeasure[i] = brickGroup.GetBounds().size.x + stickerNumberSize;
            }
          }
          else
          {
            if (totalWidthMeasure[i] < brickGroup.GetBounds().size.x)
            {
              totalWidthMeasure[i] = brickGroup.GetBounds().size.x;
            }
          }
        }
      }

      var previousForwardSize = Vector3.zero;
      var rowFirstForwardSize = Vector3.zero;
      for (int i = 0; i < brickGroups.Count; i += bricksPerRow)
      {
        for (int j = 0; j < bricksPerRow; ++j)
        {
          if (i + j < brickGroups.Count)
          {
            var brickGroup = brickGroups[i + j];
            var position = lastPosition;

            // The first group of a row is offset from the cursor by its extents: right in x, down
            // in y and toward -z. Its center and extents become the row's reference.
            if (j == 0)
            {
              position.x += brickGroup.GetBounds().extents.x;
              position.y -= brickGroup.GetBounds().extents.y;
              position.z -= brickGroup.GetBounds().extents.z;
              rowFirstForwardSize = new Vector3(0, position.y, position.z);
              previousForwardSize = brickGroup.GetBounds().extents;
            }
            else
            {
              position.x += brickGroup.GetBounds().extents.x;
              // Later groups match the first group's lower y and z faces, since center = first
              // center - first extents + own extents. For example, a first center y of -1 with
              // extent 1, and this extent 0.5, give center -1.5 and bottom -2, like the first.
              position.y = rowFirstForwardSize.y - previousForwardSize.y + brickGroup.GetBounds().extents.y;
              position.z = rowFirstForwardSize.z - previousForwardSize.z + brickGroup.GetBounds().extents.z;
            }

            brickGroup.SetPosition(position);
            // Bounds are recalculated after moving, so gridBounds includes the new position.
            brickGroup.CalculateBounds();

            if (first)
            {
              gridBounds.Encapsulate(brickGroup.GetBounds());
            }
            else
            {
              gridBounds = brickGroup.GetBounds();
              first = true;
            }

            // The last column adds no spacer and stretches the grid to the row's right edge.
            if (j == bricksPerRow - 1)
            {
              lastPosition.x += totalWidthMeasure[j];
              gridBounds.Encapsulate(lastPosition);
            }
            else
            {
              lastPosition.x += totalWidthMeasure[j] + spacer.x;
            }
          }
        }

        // The next row starts at the grid's minimum, below everything placed so far, with extra
        // room for the brick-count labels.
        lastPosition = gridBounds.min - new Vector3(0, brickCountSize, 0);

        // Row spacing is added only between rows, not after the last row.
        if (i + bricksPerRow < brickGroups.Count)
        {
          lastPosition.y -= spacer.y;
          lastPosition.z -= spacer.z;
        }
      }

      // Includes the label room below the final row.
      gridBounds.Encapsulate(lastPosition);

      var areaBounds = new Bounds();
      // The top and the z limit of the area are pinned to 0, where the first row's cursor started.
      areaBounds.SetMinMax(gridBounds.min, new Vector3(gridBounds.max.x, 0, 0));

      return areaBounds;
    }

    /// <summary>
    /// Activation is ignored while the brick list is empty. Visibility also requires the bag to be
    /// hidden, so an active EOP behind the bag has State HIDDEN while its GameObject stays active.
    /// </summary>
    public void SetActive(bool active)
    {
      active = active && this._eopBricksList.Count > 0;

      var isVisible = active && !DbixApplication.Instance.DbixUI.StepPanelUI.ShowingBag;

      if (!this.PrevFromEop)
      {
        this.State = !isVisible ? EopState.HIDDEN : this.State != EopState.FULLSCREEN ? EopState.SMALL : this.State = EopState.FULLSCREEN;
      }

      base.gameObject.SetActive(active);

      if (active)
      {
        this.EOPShowEvent?.Invoke();
      }
      else
      {
        this.EOPHideEvent?.Invoke();
      }
    }

    /// <summary>
    /// Disabling is immediate. Enabling waits one frame in a coroutine when the object is active,
    /// because coroutines only start on active objects; otherwise it is immediate.
    /// </summary>
    public void EnableEOPButton(bool enable = true)
    {
      if (!enable)
      {
        this.eopButton.interactable = enable;
      }
      else
      {
        if (this.gameObject.activeInHierarchy)
        {
          StartCoroutine(EnableEOPButtonCoroutine());
        }
        else
        {
          this.eopButton.interactable = enable;
        }
      }
    }

    private IEnumerator EnableEOPButtonCoroutine()
    {
      yield return null;
      this.eopButton.interactable = true;
    }

    /// <summary>
    /// SMALL goes fullscreen and is tracked, FULLSCREEN closes, and HIDDEN does nothing.
    /// </summary>
    private void EopPanelClicked()
    {
      switch (this.State)
      {
        case EopState.SMALL:
          this.ShowFullscreenEop(this._playSound);
          TrackingDBIX.Instance.TrackCustomSmallEopClicked();
          break;
        case EopState.FULLSCREEN:
          this.CloseFullscreenEop();
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Replays a button click, optionally silent, and then restores _playSound to true.
    /// </summary>
    public void ClickFullScreenEop(bool playSound = true)
    {
      _playSound = playSound;
      this.eopButton.onClick.Invoke();
      _playSound = true;
    }

    /// <summary>
    /// True when just enabled or just entered with auto EOP on. Otherwise it follows the collapsed
    /// flag.
    /// </summary>
    public bool ShouldEopBeFadedOut()
    {
      return
        (JustEnabled || _justEnteredPath) &&
        _stateMachineAnimator.GetBool(UIAnimationController.ANIM_AUTO_EOP)
        ? true
        : _stateMachineAnimator
          ? _stateMachineAnimator.GetBool(UIAnimationController.ANIM_COLLAPSED)
          : false; //This last part is for unit tests, in which the _stateMachineAnimator is always null
    }

    /// <summary>
    /// Starts the enlarge animation, and CameraAnimationEnded completes it. Refused while animating
    /// or already fullscreen. From HIDDEN it only raises EOPSmallEvent.
    /// </summary>
    public void ShowFullscreenEop(bool playSound)
    {
      if (this.IsAnimating)
        return;

      switch (this.State)
      {
        case EopState.SMALL:
          break;
        case EopState.HIDDEN:
          this.EOPSmallEvent?.Invoke();
          return;
        case EopState.FULLSCREEN:
          return;
      }

      this.BlockBackgroundUIRaycast(false);
      this.IsAnimating = true;
      this.EnableEOPButton(false);

      // Auto EOP without sound collapses the panel and pulses the auto transition, skipping the
      // fade when just enabled or entered. It then leaves temporary manual mode and sets temporary
      // hide. Otherwise the manual enlarge is pulsed with the big border forced, which later
      // selects the manual fade list.
      if (_stateMachineAnimator.GetBool(UIAnimationController.ANIM_AUTO_EOP) && !playSound)
      {
        if (_stateMachineAnimator.GetBool(UIAnimationController.ANIM_SHOW_UI))
        {
          _stateMachineAnimator.ResetTrigger(UIAnimationController.ANIM_SHOW_UI);
        }
        _stateMachineAnimator.SetBool(UIAnimationController.ANIM_FORCE_BORDER_BIG_EOP, false);
        _stateMachineAnimator.SetBool(UIAnimationController.ANIM_COLLAPSED, true);
        if (JustEnabled || _justEnteredPath)
        {
          _stateMachineAnimator.PulseTrigger(UIAnimationController.ANIM_TRANSITION_AUTO_EOP_SKIP_FADE);
        }
        else
        {
          _stateMachineAnimator.PulseTrigger(UIAnimationController.ANIM_TRANSITION_AUTO_EOP);
        }
        _stateMachineAnimator.SetBool(UIAnimationController.ANIM_TEMPORARY_MANUAL_EOP, false);
        _stateMachineAnimator.SetBool(UIAnimationController.ANIM_TEMPORARY_HIDE_EOP, true);
      }
      else
      {
        _stateMachineAnimator.SetBool(UIAnimationController.ANIM_FORCE_BORDER_BIG_EOP, true);
        _stateMachineAnimator.PulseTrigger(UIAnimationController.ANIM_ENLARGE);
        _stateMachineAnimator.SetBool(UIAnimationController.ANIM_MUST_ENLARGE, true);
        this.eopZoomButton.RotateImage(true);
      }

      // The click sound plays only outside auto fullscreen.
      if (!this.AutoFullScreenOn)
      {
        if (playSound)
          DbixApplication.Instance.AudioManager.PlayEOPClickSound();
      }
    }

    public void LetEopUnchanged()
    {
      this.EOPSmallEvent?.Invoke();
    }

    /// <summary>
    /// Starts the shrink animation only from FULLSCREEN, pulsing the same ANIM_ENLARGE trigger that
    /// opens it. On-demand rendering restarts in any state not blocked by IsAnimating.
    /// </summary>
    public void CloseFullscreenEop(bool playSound = true)
    {
      if (this.IsAnimating)
        return;

      OnDemandRenderingController.Instance.StartOnDemandRendering();

      if (this.State == EopState.FULLSCREEN)
      {
        this.IsAnimating = true;
        this.EnableBrickInteraction(false);
        this.ResetBricksRotation(0.4f);
        this.EnableEOPButton(false);
        _stateMachineAnimator.PulseTrigger(UIAnimationController.ANIM_ENLARGE);
        // In auto fullscreen the step sound plays, with a franchise-specific variant. Otherwise
        // the EOP click sound plays.
        if (playSound)
        {
          if(this.AutoFullScreenOn)
          {
            if (DbixApplication.Instance.IsXmasFranchise())
            {
              DbixApplication.Instance.AudioManager.PlayXmasNextOrBackStepSound();
            }
            else
            {
              DbixApplication.Instance.AudioManager.PlayNextOrBackStepSound(true, false);
            }
          }
          else
          {
            DbixApplication.Instance.AudioManager.PlayEOPClickSound();
          }
        }
        DbixApplication.Instance.DbixUI.StepPanelUI.HideStepAugmentation();
        DbixApplication.Instance.DbixUI.StepPanelUI.HideRightVsWrong();
        // The collapse image rotates back only when the big border was not forced.
        if (!this._stateMachineAnimator.GetBool(UIAnimationController.ANIM_FORCE_BORDER_BIG_EOP))
        {
          this.eopCollapseButton.RotateImage(true);
        }
      }
    }

    /// <summary>
    /// Called when the camera animation ends. It toggles between SMALL and FULLSCREEN, and from
    /// HIDDEN it picks FULLSCREEN or SMALL from ANIM_FULL_EOP. Fullscreen turns on brick colliders
    /// and registers the back-button action, while small removes it and restores background input.
    /// IsAnimating is always cleared at the end, which unblocks Show and Close.
    /// </summary>
    public void CameraAnimationEnded()
    {
      switch (this.State)
      {
        case EopState.FULLSCREEN:
          this.State = EopState.SMALL;
          DbixApplication.Instance.DbixUI.RemoveBackButtonAction(this.OnBackButtonPressed);
          this.BlockBackgroundUIRaycast(true);
          // When conflicting elements are shown in auto mode, EOPSmallEvent is delayed until they
          // end.
          if (ConflictingElementsController.Instance.Visible &&
              this._stateMachineAnimator.GetBool(UIAnimationController.ANIM_AUTO_EOP))
          {
            ConflictingElementsController.Instance.ConflictingElementsEndedEvent += this.ConflictingElementsEndedCallback;
          }
          else
          {
            this.EOPSmallEvent?.Invoke();
          }
          break;
        case EopState.SMALL:
          this.State = EopState.FULLSCREEN;
          EnableBrickInteraction(true);
          DbixApplication.Instance.DbixUI.AddBackButtonAction(this.OnBackButtonPressed);
          this.BlockBackgroundUIRaycast(false);
          this.EOPFullscreenEvent?.Invoke();
          break;
        case EopState.HIDDEN:
          if (this._stateMachineAnimator.GetBool(UIAnimationController.ANIM_FULL_EOP))
          {
            this.State = EopState.FULLSCREEN;
            EnableBrickInteraction(true);
            DbixApplication.Instance.DbixUI.AddBackButtonAction(this.OnBackButtonPressed);
            this.BlockBackgroundUIRaycast(false);
            this.EOPFullscreenEvent?.Invoke();
          }
          else
          {
            this.State = EopState.SMALL;
            DbixApplication.Instance.DbixUI.RemoveBackButtonAction(this.OnBackButtonPressed);
            this.BlockBackgroundUIRaycast(true);
            this.EOPSmallEvent?.Invoke();
          }
          break;
      }

      this.IsAnimating = false;
    }

    /// <summary>
    /// Passing true makes every main-zone canvas group interactable and raycast-receiving. False
    /// turns both off, as is done while the fullscreen EOP is up.
    /// </summary>
    private void BlockBackgroundUIRaycast(bool block)
    {
      var canvasGroupsMainZone = InputManager.Instance.CanvasGroupsMainZone;
      foreach (var canvasGroup in canvasGroupsMainZone)
      {
        if (canvasGroup.canvasGroup != null)
        {
          canvasGroup.canvasGroup.interactable = block;
          canvasGroup.canvasGroup.blocksRaycasts = block;
        }
      }
    }

    /// <summary>
    /// Notifies the app of the new UI state. Before a fade-out it stores the current alphas of the
    /// manual groups, which later decide what may fade back in.
    /// </summary>
    public void StartFadeUI(bool fadeIn)
    {
      //Restore alphas
      DbixApplication.Instance.UiStateChanged(fadeIn);
      if (!fadeIn)
        this.RestoreAlpha(_fadeCanvasGroupsAlphaForManualEop, _fadeCanvasGroupsInfoForManualEop);
    }

    /// <summary>
    /// Copies each group's current alpha into the saved list at the same index. Both lists must
    /// have equal length.
    /// </summary>
    private void RestoreAlpha(List<float> canvasGroupAlphaList, List<CanvasGroup> canvasGroupList)
    {
      for (int i = 0; i < canvasGroupList.Count; ++i)
        canvasGroupAlphaList[i] = canvasGroupList[i].alpha;
    }

    /// <summary>
    /// Resolves the fade lists on first use, then applies progress clamped to 0..1 to the manual or
    /// auto set, chosen by ANIM_FORCE_BORDER_BIG_EOP. A fade-out writes 1 - progress, so progress
    /// 0.25 sets alpha 0.75.
    /// </summary>
    public void UpdateFadeUI(float progress, bool fadeIn)
    {
      //During the SETUP_ASSET_BUILD, the links need to be fixed
      if (_fadeCanvasGroupsInfoForManualEop.Count == 0 || _fadeCanvasGroupsAlphaForManualEop.Count == 0)
        Setup(_fadeCanvasGroupsInfoForManualEop, _fadeCanvasGroupsAlphaForManualEop, fadeUICanvasGroupsLinksForManualEop);

      if (_fadeCanvasGroupsInfoForAutoEop.Count == 0 || _fadeCanvasGroupsAlphaForAutoEop.Count == 0)
        Setup(_fadeCanvasGroupsInfoForAutoEop, _fadeCanvasGroupsAlphaForAutoEop, this.fadeUICanvasGroupLinksForAutoEop);

      progress = Mathf.Clamp01(progress);

      var canvasGroupList = this._stateMachineAnimator.GetBool(UIAnimationController.ANIM_FORCE_BORDER_BIG_EOP) ? _fadeCanvasGroupsInfoForManualEop : _fadeCanvasGroupsInfoForAutoEop;
      var canvasGroupAlpha = this._stateMachineAnimator.GetBool(UIAnimationController.ANIM_FORCE_BORDER_BIG_EOP) ? _fadeCanvasGroupsAlphaForManualEop : _fadeCanvasGroupsAlphaForAutoEop;
      var infoList = this._stateMachineAnimator.GetBool(UIAnimationController.ANIM_FORCE_BORDER_BIG_EOP) ? this.fadeUICanvasGroupsLinksForManualEop : this.fadeUICanvasGroupLinksForAutoEop;

      UpdateCanvasGroupAlpha(canvasGroupList, canvasGroupAlpha, infoList, fadeIn, fadeIn ? progress : 1 - progress);
    }

    /// <summary>
    /// Skips destroyed groups. A fade-in changes any group whose saved alpha was full; a group
    /// saved below full changes only if its fadeIn flag is set and it is not already opaque. A
    /// fade-out changes only groups with fadeOut set that are not already at 0.
    /// </summary>
    private void UpdateCanvasGroupAlpha(List<CanvasGroup> canvasGroupList, List<float> canvasGroupAlphaList, List<FadeCanvasGroupInfo> fadeCanvasGroupInfoList, bool fadeIn, float value)
    {
      for (int i = 0; i < canvasGroupList.Count; ++i)
      {
        if (!canvasGroupList[i])
          continue;
        if (fadeIn && canvasGroupAlphaList[i] < 1 - float.Epsilon &&
            !(fadeCanvasGroupInfoList[i].fadeIn && !(canvasGroupList[i].alpha > 1 - Mathf.Epsilon)))
          continue;
        if (!fadeIn && (!fadeCanvasGroupInfoList[i].fadeOut ||
            canvasGroupList[i].alpha < 0 + Mathf.Epsilon))
          continue;
        canvasGroupList[i].alpha = value;
      }
    }

    public void UpdateEopButtonsSize(float progress)
    {
      this.eopCollapseButton.UpdateSize(progress);
      this.eopZoomButton.UpdateSize(progress);
    }

    public void UpdateCurvature(float progress)
    {
      this.CurvaturePercent = Mathf.Lerp(0.0f, this.maxCurvaturePercent, progress);
    }

    /// <summary>
    /// Colliders are turned on only when fullscreen is reached and off when closing starts.
    /// </summary>
    private void EnableBrickInteraction(bool enable)
    {
      for (int i = 0; i < this._eopBricksList.Count; ++i)
      {
        this._eopBricksList[i].SetColliders(enable);
      }
    }

    /// <summary>
    /// Each group eases back to its rest rotation over the given duration; closing uses 0.4
    /// seconds.
    /// </summary>
    public void ResetBricksRotation(float duration)
    {
      for (int i = 0; i < _eopBricksList.Count; ++i)
      {
        _eopBricksList[i].ResetBricksRotation(duration);
      }
    }

    /// <summary>
    /// Returns 0 until Initialize assigns EopCamera. The same guard applies to the two getters
    /// below.
    /// </summary>
    public float GetEopViewportY()
    {
      if (!this.EopCamera)
      {
        return 0;
      }

      return this.EopCamera.SmallEopRectY;
    }

    public float GetEopViewportTargetHeight()
    {
      if (!this.EopCamera)
      {
        return 0;
      }

      return this.EopCamera.SmallEeoRectTargetHeight;
    }

    public float GetEopViewportXExpanded()
    {
      if (!this.EopCamera)
      {
        return 0;
      }

      return this.EopCamera.SmallEopRectExpandedX;
    }

    /// <summary>
    /// Marks JustEnabled, schedules the button half a second later unless collapsed, and dirties
    /// the rendering camera. It sets the EOP fade from the animator: in auto mode the fade is 0
    /// only when both temporarily manual and collapsed; otherwise it is 0 whenever collapsed.
    /// </summary>
    private void OnEnable()
    {
      JustEnabled = true;
      StartCoroutine(EnableEopButtonCoroutine(0.5f));
      var renderingCamera = DbixApplication.Instance.DbixUI.EopManager.GetComponent<EopRenderingCamera>();
      if (!renderingCamera.IsDirty())
      {
        renderingCamera.SetDirty(true);
      }

      bool isCollapsed = this._stateMachineAnimator.GetBool(UIAnimationController.ANIM_COLLAPSED);

      if (this._stateMachineAnimator.GetBool(UIAnimationController.ANIM_AUTO_EOP))
      {
        var isTempManual = this._stateMachineAnimator.GetBool(UIAnimationController.ANIM_TEMPORARY_MANUAL_EOP);

        this._uiAnimationController.SetFadeEop(isTempManual && isCollapsed ? 0f : 1f, !isCollapsed, true, true);
      }
      else
      {
        this._uiAnimationController.SetFadeEop(isCollapsed ? 0f : 1f, !isCollapsed, true, true);
      }

      this.StartClearDirtyCoroutine();
    }

    /// <summary>
    /// Restores background input and clears IsAnimating, so an animation cut short by hiding does
    /// not keep Show and Close blocked.
    /// </summary>
    private void OnDisable()
    {
      this.BlockBackgroundUIRaycast(true);
      this.IsAnimating = false;
      this.EnableEOPButton(false);
    }

    private void OnDrawGizmos()
    {
      // Nothing has been laid out while the bounds are still default.
      if (_areaBounds == default(Bounds))
        return;

      Color prevColor = Gizmos.color;
      Gizmos.color = Color.red;
      Gizmos.DrawWireCube(_areaBounds.center, _areaBounds.size);
      Gizmos.color = Color.red;
      Gizmos.DrawSphere(_areaBounds.center, 0.1f);
      Gizmos.color = prevColor;

      foreach (var bricks in _eopBricksList)
      {
        Gizmos.color = Color.magenta;
        var bounds = bricks.GetBounds();
        Gizmos.DrawWireCube(bounds.center, bounds.size);
      }

      Gizmos.color = prevColor;
    }

    /// <summary>
    /// Returns the Image on the EOP button, not backgroundEOPImage.
    /// </summary>
    public Image GetBackgroundImage()
    {
      return this.eopButton.GetComponent<Image>();
    }

    public void SetUIStartEndScale(float start, float end)
    {
      _eopUiLayerManager.SetStartEndScale(start, end);
    }

    public void ScaleUI(float progress)
    {
      _eopUiLayerManager.Scale(progress);
    }

    /// <summary>
    /// Stops any running coroutine first, so only one is tracked in _setDirtyCoroutine. Nothing is
    /// started while the object is inactive.
    /// </summary>
    public void StartClearDirtyCoroutine()
    {
      if (gameObject.activeInHierarchy)
      {
        StopClearDirtyCoroutine();
        _setDirtyCoroutine = StartCoroutine(ClearDirtyCoroutine());
      }
    }

    public void StopClearDirtyCoroutine()
    {
      if (_setDirtyCoroutine != null)
      {
        StopCoroutine(_setDirtyCoroutine);
        _setDirtyCoroutine = null;
      }
    }

    /// <summary>
    /// Keeps the rendering camera dirty for one second. If an alignment indicator is shown, it then
    /// stays dirty and on-demand rendering restarts; otherwise the dirty flag is cleared.
    /// </summary>
    IEnumerator ClearDirtyCoroutine()
    {
      var renderingCamera = DbixApplication.Instance.DbixUI.EopManager.GetComponent<EopRenderingCamera>();
      if (!renderingCamera.IsDirty())
      {
        renderingCamera.SetDirty(true);
      }
      yield return new WaitForSeconds(1);

      if (_eopUiLayerManager.HasAlignmentIndicator())
      {
        renderingCamera.SetDirty(true);
        OnDemandRenderingController.Instance.StartOnDemandRendering(false);
      }
      else
      {
        renderingCamera.SetDirty(false);
      }
      _setDirtyCoroutine = null;
    }

    /// <summary>
    /// args[0] is the AnimatedTransition. A multibuild start hides the EOP and gives the rendering
    /// camera the recycled list, while other starts set JustEnabled. A subbuild end rebuilds from
    /// args[1] without animation and sets _skipPrepareEop, so the player's next preprocess does not
    /// rebuild again.
    /// </summary>
    public void OnMessageReceived(object sender, DbixMessages.MessageType message, params object[] args)
    {
      switch (message)
      {
        case DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_STARTED:
          var transition = (AnimatedTransition)args[0];

          if (transition == AnimatedTransition.Multibuild)
          {
            _eopCreator.RecycleEopBricks(_eopBricksList);
            SetActive(false);
            this.EopRenderingCamera.UpdateBrickList(_eopBricksList);
          }
          else
          {
            JustEnabled = true;
          }
          break;
        case DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_ENDED:
          transition = (AnimatedTransition) args[0];
          if (transition == AnimatedTransition.Subbuild)
          {
            PrepareEop((StepTransition)args[1], true);
            this.EopCamera.ResetStartEndPositions();
            _skipPrepareEop = true;
          }
          break;
      }
    }

    /// <summary>
    /// Get-style messages are not answered; both getters return null.
    /// </summary>
    public object[] OnGetMessageReceivedMany(object sender, DbixMessages.GetMessageType message, params object[] args)
    {
      return null;
    }

    public object OnGetMessageReceived(object sender, DbixMessages.GetMessageType message, params object[] args)
    {
      return null;
    }
  }
}
