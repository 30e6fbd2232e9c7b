/*
 * Runs a debug overlay for the instruction player. Start binds each button and toggle to a
 * handler, and the toggle handlers write DebugConfiguration flags. When the application reports
 * player setup finished, the class hooks the player's step and exit events, stores the path's
 * scene bricks, and logs normal map sizes and sticker sheet bundle hashes. Each later step
 * refreshes the step and completion labels and, under asset-database loading, logs that step's
 * bundle hashes. Opening the log panel builds a per-brick mesh table and starts a coroutine that
 * refreshes mesh, FPS and memory counters until the panel closes.
 */
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Model;
using LEGO.ModelSDK.Providers;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Profiling;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using LogLevel = LEGO.ModelSDK.DebugUI.LogLevel;
using Graphics = UnityEngine.Graphics;


namespace LEGO.DBIX
{

  /// <summary>
  /// Counters, labels, the log scroll view and Log used here are not declared in this class and
  /// come from DebugUI.
  /// </summary>
  public class DBIXDebugUI : DebugUI
  {

    #region inspectorFields
    [SerializeField]
    public Button shaderModeButton;

    [SerializeField]
    public Toggle arrowAnimationsToggle;

    [SerializeField]
    public Toggle arrowModeToggle;

    [SerializeField]
    public Toggle confettiToggle;

    [SerializeField]
    public Toggle autoEopToggle;

    [SerializeField]
    public Toggle transitionsToggle;

    [SerializeField]
    public Toggle vibratorToggle;

    [SerializeField]
    public TMP_InputField inputField;

    [SerializeField]
    public Button goButton;
    #endregion inspectorFields

    #region responsiveFields

    /// <summary>
    /// Nothing in this class sets it to true, so the plain-text list of designs without normal maps
    /// in SetupPathData is normally skipped.
    /// </summary>
    private bool _logAllMissingBricksInConsole = false;

    /// <summary>
    /// Rebuilt by GetAllMeshes each time the log panel opens; each key is a scene brick and each
    /// value holds every MeshFilter and SkinnedMeshRenderer shared mesh under it.
    /// </summary>
    private Dictionary<SceneBrick, Mesh[]> _brickMeshes;

    /// <summary>
    /// Null until the first setup, which ToggleLogs checks before gathering meshes; emptied again
    /// when the player exits.
    /// </summary>
    private List<SceneBrick> _sceneBricks;

    /// <summary>
    /// Kept so ToggleLogs can stop the running CalculateValues coroutine when the panel closes.
    /// </summary>
    private Coroutine _updateCoroutine;
    #endregion responsiveFields

    protected override void Awake()
    {
      base.Awake();

      // If the instance reference has not been set yet, 
      if (Instance == null)
      {
        // Set this as the instance reference.
        Instance = this;
        // Only the first instance is kept across scene loads; any later instance leaves Instance
        // pointing at the first one.
        DontDestroyOnLoad(gameObject);

        permaPanelItems = new List<TextMeshProUGUI>();

      }
    }

    private void Start()
    {

      // Without an application instance the setup event is never hooked, so step labels and brick
      // logging stay inactive while the controls below still bind.
      if (DbixApplication.Instance!=null)
      {
        DbixApplication.Instance.PlayerSetupFinishedEvent += PlayerSetupFinishedCallback;
      }

      graphicsTier.text = Graphics.activeTier.ToString();

      // Runtime listeners are cleared before each handler is added, so every control ends up with
      // exactly one handler from this class.
      toggleLogs.onClick.RemoveAllListeners();

      toggleLogs.onClick.AddListener(ToggleLogs);

      clearLogs.onClick.RemoveAllListeners();

      clearLogs.onClick.AddListener(ClearLogs);

      shaderModeButton.onClick.RemoveAllListeners();

      shaderModeButton.onClick.AddListener(ChangeShaderMode);

      arrowAnimationsToggle.onValueChanged.RemoveAllListeners();

      // isOn is written while the toggle has no runtime listener, so mirroring the saved
      // configuration does not call the handler.
      arrowAnimationsToggle.isOn = DebugConfiguration.ArrowAnimations;

      arrowAnimationsToggle.onValueChanged.AddListener(ArrowAnimationsValueChanged);

      arrowModeToggle.onValueChanged.RemoveAllListeners();

      arrowModeToggle.isOn = DebugConfiguration.ArrowMode;

      arrowModeToggle.onValueChanged.AddListener(ArrowModeValueChanged);

      confettiToggle.onValueChanged.RemoveAllListeners();

      // The toggle mirrors SkipConfetti, so on means confetti is skipped.
      confettiToggle.isOn = DebugConfiguration.SkipConfetti;

      confettiToggle.onValueChanged.AddListener(HasConfettiValueChanged);

      autoEopToggle.onValueChanged.RemoveAllListeners();

      // On sets AlwaysOptionalAutoEop, which hides the step panel's auto EOP button in
      // HasAutoEopValueChanged.
      autoEopToggle.isOn = DebugConfiguration.AlwaysOptionalAutoEop;

      autoEopToggle.onValueChanged.AddListener(HasAutoEopValueChanged);

      transitionsToggle.onValueChanged.RemoveAllListeners();

      transitionsToggle.isOn = DebugConfiguration.SkipTransitions;

      transitionsToggle.onValueChanged.AddListener(SkipTransitionsValueChanged);

      vibratorToggle.onValueChanged.RemoveAllListeners();

      vibratorToggle.isOn = DebugConfiguration.DisableVibrator;

      vibratorToggle.onValueChanged.AddListener(DisableVibratorValueChanged);

      goButton.onClick.RemoveAllListeners();

      goButton.onClick.AddListener(JumpToStep);
    }

    private void JumpToStep()
    {
      // The raw field text is passed to SlideToStep without parsing, and SlidingEnded follows to
      // end the slide that call started.
      var inputStep = inputField.text;
      DbixApplication.Instance.Player.SlideToStep(inputStep);
      DbixApplication.Instance.Player.SlidingEnded();
    }

    public void PlayerSetupFinishedCallback(PathInfo pathInfo)
    {
      DbixApplication.Instance.Player.PostStepEvent += PostStepCallback;
      // Removing before adding keeps a single exit subscription even if setup finishes more than
      // once.
      DbixApplication.Instance.ExitPlayerEvent -= ExitBiPlayerCallback;
      DbixApplication.Instance.ExitPlayerEvent += ExitBiPlayerCallback;

      // The submodel revision becomes part of each sticker sheet cache key built in SetupPathData.
      SetupPathData(pathInfo, DbixApplication.Instance.Submodel.Revision);
    }

    private void ExitBiPlayerCallback()
    {
      currentChronoStep.text = string.Empty;
      // The handler unsubscribes itself; the next setup adds it again.
      DbixApplication.Instance.ExitPlayerEvent -= ExitBiPlayerCallback;
      // After this, GetAllMeshes finds no bricks to gather until the next setup supplies a new
      // list.
      _sceneBricks.Clear();
    }

    private void PostStepCallback(StepTransition stepTransition)
    {
      // Both indices are zero-based, so a step with Index 4 and ChronologicalIndex 6 named N shows
      // as "5 / 7 / N".
      currentStep.text = string.Format("{0} / {1} / {2}", stepTransition.to.Index + 1, stepTransition.to.ChronologicalIndex + 1, stepTransition.to.Name);
      currentChronoStep.text = string.Format("step:\n{0}/{1}", stepTransition.to.Index + 1, stepTransition.to.ChronologicalIndex + 1);

      // Bundle hash logging runs only when bundle assets load through the asset database.
      if (DbixApplication.Instance.Provider.BundleAssetsLoadMethod == LoadMethod.AssetDatabase)
      {
        LogBricksInStep(stepTransition);
      }
      // The completion value is scaled by 100 and truncated by the int cast, so 0.456 shows as
      // "Completed : 45%".
      completionCounter.text = "Completed : " + ((int)(DbixApplication.Instance.BiProgressTracker.GetCompletionPercentage() * 100)).ToString() + "%"; ;
    }

    private void SetupPathData(PathInfo pathInfo, string biRevision)
    {
      _sceneBricks = pathInfo.SceneBricksList;

      // Maps each design ID to its normal map size as "width x height", or to null when none was
      // found.
      Dictionary<string, string> designIdNM = new Dictionary<string, string>();

      //First we create a dictionary with bricks that have normal maps
      foreach (var sceneBrick in _sceneBricks)
      {
        foreach (var rend in sceneBrick.Renderers)
        {
          if (!rend.gameObject.name.Equals("Shell")) continue; //Bricks have one Shell renderer (BrickGeometry) while the rest are children of Shell

          //TearingBricks have two shell renderers the first one being the base and the second one being tearing
          string designID = rend.transform.parent.gameObject.name.Split('-')[0];

          // A parent named "A-B" yields design ID "A"; only the first Shell seen for an ID creates
          // the entry, so a later Shell of the same design cannot overwrite it.
          if (!designIdNM.ContainsKey(designID))
          {
            //Normal map value must only be on the first entry (Base) renderer while the
            //tearing normal map is on the NormalMap nested renderer
            designIdNM[designID] = null;

            // The entry stays null when the material lacks the bump map property or the texture is
            // unset; otherwise it becomes, for example, "1024 x 512".
            if (rend.sharedMaterial.HasProperty(Constants.SHADER_BUMP_MAP))
            {
              var normalMap = rend.sharedMaterial.GetTexture(Constants.SHADER_BUMP_MAP);
              if (normalMap != null)
              {
                designIdNM[designID] = normalMap.width + " x " + normalMap.height;
              }
            }
          }
        }
      }
      foreach (KeyValuePair<string, string> keyValuePair in designIdNM)
      {
        // Each design is logged once, with " Missing" in place of a size when no normal map was
        // found.
        Log("DesignID -> " + keyValuePair.Key + " | NM -> " + (!string.IsNullOrEmpty(keyValuePair.Value) ? keyValuePair.Value : " Missing"), string.IsNullOrEmpty(keyValuePair.Value) ? LogLevel.Warning : LogLevel.Error);
      }

      if (_logAllMissingBricksInConsole)
      {
        // Gathers one missing design ID per line so they print as a single console message.
        string designWithNoNm = "";
        foreach (KeyValuePair<string, string> keyValuePair in designIdNM)
        {
          if (string.IsNullOrEmpty(keyValuePair.Value))
          {
            designWithNoNm += keyValuePair.Key + System.Environment.NewLine;
          }
        }
        Debug.Log(designWithNoNm);
      }

      // A set, so sticker bricks sharing a sheet and both revisions yield one key; Add on a
      // duplicate just returns false.
      var hashDictionary = new HashSet<string>();

      foreach (SceneBrick sceneBrick in _sceneBricks)
      {
        if (sceneBrick.Brick.IsStickerBrick())
        {
          int designId = sceneBrick.Brick.GetStickerSheet().Id;
          var designIdString = designId.ToString();
          var designIdRevision = sceneBrick.Brick.GetStickerSheet().Revision;

          // SKUID, VXID, sheet ID, biRevision and sheet revision are joined with underscores to
          // form the asset cache key looked up below.
          string key = pathInfo.PathDraft.SKUID + "_" + pathInfo.PathDraft.VXID + "_" + designIdString + "_" + biRevision + "_" + designIdRevision;

          hashDictionary.Add(key);
        }
      }

      foreach (var key in hashDictionary)
      {
        var stickerSheetAsset = AssetCache.GetBundleAsset<StickerSheetAsset>(key);
        if (stickerSheetAsset != null)
        {
          // The manifest's bundle entry supplies the hash printed alongside the sheet's revision.
          UnityEngine.CachedAssetBundle entry = DbixApplication.Instance.Provider.Manifest.GetBundleEntry(stickerSheetAsset);
          LEGOLogger.LogInfo("Sticker Sheet :'{0}' Revision : '{1}'  Hash : '{2}' ", key, stickerSheetAsset.Args.Revision, entry.hash.ToString());
        }
        else
        {
          LEGOLogger.LogWarning("Could not locate sticker sheet in the asset cache for debug purposes. This should not happen");
        }
      }
    }

    private void ChangeShaderMode()
    {
      // Without an application instance the click does nothing, so both mode and label stay
      // unchanged.
      if (DbixApplication.Instance != null)
      {
        // Advances DebugData to its next shader mode, then labels the button with that mode's
        // name.
        DebugData.Instance.Next();
        shaderModeButton.GetComponentInChildren<TextMeshProUGUI>().SetText(DebugData.Instance.GetMode().name);
      }
    }

    private void ArrowAnimationsValueChanged(bool isOn)
    {
      if(DbixApplication.Instance != null)
      {
        DebugConfiguration.ArrowAnimations = isOn;

        // RefreshArrows makes the current step redraw its arrows with the new flag; without an
        // application instance the flag is not written at all.
        DbixApplication.Instance.Player.RefreshArrows();
      }
    }

    private void ArrowModeValueChanged(bool isOn)
    {
      if (DbixApplication.Instance != null)
      {
        DebugConfiguration.ArrowMode = isOn;

        DbixApplication.Instance.Player.RefreshArrows();
      }
    }

    private void HasConfettiValueChanged(bool isOn)
    {
        // Written even without an application instance, unlike the arrow and auto EOP flags.
        DebugConfiguration.SkipConfetti = isOn;
    }
    private void HasAutoEopValueChanged(bool isOn)
    {
        if (DbixApplication.Instance != null)
        {
            DebugConfiguration.AlwaysOptionalAutoEop = isOn;

            // The auto EOP button is shown only while the flag is off.
            DbixApplication.Instance.DbixUI.StepPanelUI.ToggleAutoEopButton(!isOn);
        }
    }
    private void SkipTransitionsValueChanged(bool isOn)
    {
        DebugConfiguration.SkipTransitions = isOn;
    }

    private void DisableVibratorValueChanged(bool isOn)
    {
      DebugConfiguration.DisableVibrator = isOn;
    }

    private void UpdateFPS()
    {
        // Divides the accumulated value by the frame count gathered since the last call, then
        // zeroes both so each reading covers one interval.
        float fps = accum / frames;
        accum = 0;
        frames = 0;
        fpsCounter.text = "FPS: " + fps.ToString("0.0");
    }

    private void UpdateMeshes()
    {
      // Null keys and hidden bricks are skipped, so the totals cover visible bricks only.
      int tris = 0;
      int verts = 0;
      if (_brickMeshes != null)
      {
        foreach (SceneBrick brick in _brickMeshes.Keys)
        {
          if (brick != null && !brick.IsHidden)
          {
            for (int i = 0; i < _brickMeshes[brick].Length; i++)
            {
              verts += _brickMeshes[brick][i].vertexCount;
              // Mesh.triangles returns a fresh copy of the index array on each read; this loop
              // runs once per panel opening.
              tris += _brickMeshes[brick][i].triangles.Length;
            }
          }
        }
      }

      vertexCounter.text = "Vertex: " + verts.ToString();
      trisCounter.text = "Tris: " + tris.ToString();
    }

    private void UpdateMemory()
    {
      // Profiler values are bytes divided by 1,000,000 with integer division, so 256,900,000
      // allocated bytes show as 256.
      memoryCounter.text = "Mem: " + (Profiler.GetTotalAllocatedMemoryLong() / 1000000).ToString() + " / " + (Profiler.GetTotalReservedMemoryLong() / 1000000).ToString() + " MB";
    }

    private void GetAllMeshes()
    {
      // Rebuilt from scratch on every opening, so meshes added or removed since the last one are
      // picked up.
      _brickMeshes = new Dictionary<SceneBrick, Mesh[]>();
      foreach (SceneBrick brick in _sceneBricks)
      {
        MeshFilter[] meshFilters = brick.GetComponentsInChildren<MeshFilter>();
        SkinnedMeshRenderer[] skinnedMeshRenderers = brick.GetComponentsInChildren<SkinnedMeshRenderer>();
        Mesh[] meshes = new Mesh[meshFilters.Length + skinnedMeshRenderers.Length];
        // Combine into one Mesh[] array, iterate in descending order as we give priority to skinned renderers
        int numMeshes = meshFilters.Length + skinnedMeshRenderers.Length;
        // With 2 mesh filters and 2 skinned renderers, j runs 0 to 3: slots 0 and 1 take filters 0
        // and 1, slot 2 takes skinned renderer 1 and slot 3 takes skinned renderer 0; i only
        // counts the iterations down.
        for (int i = numMeshes, j = 0; i > 0; j++, i--)
        {
          // Note: MeshFilter should come first as static.
          // We will not have duplicate entries within the Mesh[] as Filtered Meshes should not be rigged.
          if (j < meshFilters.Length)
          {
            meshes[j] = meshFilters[j].sharedMesh;
          }
          else
          {
            meshes[j] = skinnedMeshRenderers[numMeshes - j - 1].sharedMesh;
          }
        }
        // Add throws ArgumentException if the same brick appears twice in _sceneBricks.
        _brickMeshes.Add(brick, meshes);
      }
    }

    IEnumerator CalculateValues()
    {
      // Mesh totals are taken once per opening, while FPS and memory refresh every updateInterval
      // seconds until ToggleLogs stops the coroutine.
      UpdateMeshes();
      while (true)
      {
        UpdateFPS();
        UpdateMemory();
        yield return new WaitForSeconds(updateInterval);
      }

    }

    private void LogBricksInStep(StepTransition stepTransition)
    {
      var toStepInfo = stepTransition.to;

      // The index printed here is zero-based, one less than the step label shows.
      Log("Now printing bricks in step : " + toStepInfo.Index);

      List<LEGO.DBILib.Part> visProductPartList = new List<LEGO.DBILib.Part>();
      // Sticker bricks are left out here; their sheets are logged during path setup.
      foreach (var brick in toStepInfo.GetSceneBricks(BrickTypeRequest.InBrick))
      {
        if (!brick.Brick.IsStickerBrick())
        {
          foreach (LEGO.DBILib.Part part in brick.Brick.Parts)
          {
            visProductPartList.Add(part);
          }
        }
      }

      foreach (LEGO.DBILib.Part part in visProductPartList)
      {
        var designId = part.Design.Id;
        // The geometry cache key is design ID and revision joined by an underscore; parts whose
        // geometry is not cached are skipped without a message.
        var key = designId + "_" + part.Design.Revision;
        var asset = AssetCache.GetBundleAsset<BrickGeometryAsset>(key);
        if (asset != null)
        {
          UnityEngine.CachedAssetBundle entry = DbixApplication.Instance.Provider.Manifest.GetBundleEntry(asset);
          LEGOLogger.LogInfo("VME Design : '{0}'  Hash : '{1}' ", part.Design.ToString(), entry.hash.ToString());
        }
      }


      var sceneBricks = toStepInfo.GetSceneBricks(BrickTypeRequest.InBrick);

      List<LEGO.DBILib.Identifier> decorationBriefIds = new List<LEGO.DBILib.Identifier>();
      List<string> decorationBrickIds = new List<string>();

      foreach (SceneBrick sceneBrick in sceneBricks)
      {
        // An Id of 0 is treated as having no decoration.
        if (sceneBrick.Brick.DecorationBrief.Id != 0)
        {

          // Duplicates are matched on Id alone, so two bricks with the same decoration Id but
          // different revisions log only the first revision seen.
          if (decorationBrickIds.Contains(sceneBrick.Brick.DecorationBrief.Id.ToString()))
          {
            continue;
          }

          decorationBriefIds
            .Add(sceneBrick.Brick.DecorationBrief);

          decorationBrickIds
            .Add(sceneBrick.Brick.DecorationBrief.Id.ToString());
        }
      }

      foreach (LEGO.DBILib.Identifier decorationID in decorationBriefIds)
      {

        // The cache key is decoration Id and revision; briefs absent from the cache are skipped.
        var rxKey = decorationID.Id + "_" + decorationID.Revision;
        var asset = AssetCache.GetBundleAsset<CompoundDecorationAsset>(rxKey);
        if (asset == null) continue;

        UnityEngine.CachedAssetBundle entry = DbixApplication.Instance.Provider.Manifest.GetBundleEntry(asset);
        LEGOLogger.LogInfo("DecorationBriefId: '{0}' Revision '{1}' Hash : '{2}' ", asset.Args.ID, asset.Args.Revision, entry.hash.ToString());
      }

      var sceneBricksWithVariants = new List<LEGO.DBILib.Part>();

      foreach (var sceneBrick in sceneBricks)
      {
        if (sceneBrick.Brick.IsVariantBrick())
        {
          foreach (LEGO.DBILib.Part part in sceneBrick.Brick.Parts)
          {
            sceneBricksWithVariants.Add(part);
          }
        }
      }

      // Distinct drops repeated parts by their default equality, and only parts carrying a variant
      // value are looked up.
      foreach (var part in sceneBricksWithVariants.Distinct())
      {
        if (part.Variant.HasValue)
        {
          var designId = part.Variant.Value.Id;
          var key = designId + "_" + part.Variant.Value.Revision;
          var asset = AssetCache.GetBundleAsset<BrickGeometryAsset>(key);
          if (asset == null) continue;

          UnityEngine.CachedAssetBundle entry = DbixApplication.Instance.Provider.Manifest.GetBundleEntry(asset);
          LEGOLogger.LogInfo("Variant  : '{0}'  Hash : '{1}' ", part.Variant.ToString(), entry.hash.ToString());
        }
      }
    }

    #region viewCallbacks
    protected void ToggleLogs()
    {
      // The current activeInHierarchy state is inverted, so each click alternates between showing
      // and hiding the panel.
      scrollRect.gameObject.SetActive(!scrollRect.gameObject.activeInHierarchy);

      // A normalized position of 0 moves the scroll view to the bottom of its content.
      scrollRect.verticalNormalizedPosition = 0.0f;

      if (scrollRect.gameObject.activeInHierarchy)
      {
        // Meshes are regathered only once a player exists and setup has supplied bricks; otherwise
        // the previous table, or none, is counted.
        if (DbixApplication.Instance != null && DbixApplication.Instance.Player != null && _sceneBricks != null)
        {
          GetAllMeshes();
        }
        // Each opening starts a new coroutine, and closing stops the one stored here.
        _updateCoroutine = StartCoroutine(CalculateValues());
      }
      else
      {
        if (_updateCoroutine != null)
        {
          StopCoroutine(_updateCoroutine);
        }
      }
    }

    

    #endregion viewCallbacks
  }
}
