/*
 * Stores per-app flags, prefab references and a few numbers and strings as a ScriptableObject
 * asset, which Unity's Assets > Create menu can make under LEGO > Create App Settings File. The
 * class has no methods. It only holds serialized fields, which the inspector shows in the groups
 * named by the Header attributes. Each field's initializer is its value in a newly created asset.
 */
using LEGO.ModelSDK;
using System;
using UnityEngine;

/// <summary>
/// ScriptableObject that allows different apps to override important flags in their inherited project.
/// </summary>
[CreateAssetMenu(fileName = "AppSettings", menuName = "LEGO/Create App Settings File")]
public class DBIXAppSettings : ScriptableObject
{
    [Space]
    public bool LoadScenesAdditively = false;

    public bool UseCustomCelebrationEvents = false;

    public bool UsePlayerStepChangedEvent = false;

    public bool EopFullScreenBackButtonEnabled = false;

    [Header("Debug")]
    public GameObject DebugCanvasPrefab = null;

    public bool DisableBags = false;

    public bool UseSimpleBagLogic = false;

    public GameObject DbixApplicationPrefab = null;

    [Header("AVPro")]
    public bool useAVPro = false;

    public GameObject chooseYourPathAVProPrefab = null;

    public GameObject stepsPanelAVProPrefab = null;

    public GameObject NPSPanelAVProPrefab = null;

    [Header("NPS")]
    public bool EnableNPS = false;

    [Header("Conflicting Elements")]
    public bool EnableConflictingElements = false;

    [Header("Alignment Lines")]
    public bool EnableAlignmentLines = false;

    [Header("PayAttention")]
    public bool PayAttentionEnabled = false;

    [Header("EOP FMP Alignment")]
    public bool EnableEOPAlignmentElements = false;
    public bool EnableEOPAlignmentColorFilter = false;

    [Header("Element Alignment")]
    public bool EnableElementAlignment = false;

    /// <summary>
    /// Unity neither saves this field into the asset nor shows it in the inspector, so it starts as
    /// false each time the object is loaded and a change made while running is not kept.
    /// </summary>
    [NonSerialized]
    public bool DisableBricksInBags = false;

    public bool CustomApp = true;
    [Header("Scene Management")]
    public bool UseEntryScene = true;
    public string EntryPointScene = "";
    public bool CleanupOnExit = true;
    public bool ShowLoadingScreen = true;

    [Header("SKU Settings")]
    public bool LoadSubmodelCover = true;
    public bool LoadPathCover = true;
    public bool LoadLxfmlAsPartOfSku = true;
    public bool UseBrickRevisioning = true;
    public bool UseConfigurationAsset = true;
    public bool InterruptProgressOnFail = true;

    [Header("UI Settings")]
    public bool HasChooseYourPath = true;
    public bool PathCompleteCelebrationAlways = true;

    /// <summary>
    /// The log category type comes from LEGO.ModelSDK, which is why that namespace is imported at
    /// the top.
    /// </summary>
    public LEGOLogger.LogCategory LogLevel = LEGOLogger.LogCategory.Development;

    [Header("Other")]
    public bool FullscreenEopDefaultOn = true;
    public bool UseBrickFirstPartTransformation = true;

    [Header("Stickers Animation")]
    public float StickerAnimationDuration = 1f;
    public float StickerAnimationDelay = 1f;

    [Header("App Setup")]
    public string AppName = "";
}
