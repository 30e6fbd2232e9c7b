/*
 * Runs a lazily created singleton that owns a hidden camera, and its OnRenderImage callback
 * renders every registered RenderingCamera through one shared rendering pipeline each frame.
 * Low-tier devices get the simple pipeline and all others get the depth-peeling pipeline. A dirty
 * counter lets the frame stop re-rendering once the scene is still: the last full render is kept
 * in a cached texture, and that texture is blitted instead. A second countdown rebuilds the shadow
 * map a few frames after SetShadowDirty, then shows a ground plane whose shadow intensity fades in
 * over time. Most static accessors do nothing and return defaults until the instance exists;
 * RegisterCamera, SetBricksRoot, ComputeShadowPosition and InitHeadless create it on first use.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

namespace LEGO.ModelSDK
{
    public class RenderingManager : MonoBehaviour
    {
        /// <summary>
        /// A value of (-1, -1) means no headless size is set. ScreenWidth and ScreenHeight switch
        /// to the headless size only when both components are positive, so a call like
        /// InitHeadless(800, 0) still reports the real screen size.
        /// </summary>
        private static Vector2Int headlessResolution = new Vector2Int(-1, -1);
        public static int ScreenWidth => (headlessResolution.x <= 0 || headlessResolution.y <= 0) ? Screen.width : headlessResolution.x;
        public static int ScreenHeight => (headlessResolution.x <= 0 || headlessResolution.y <= 0) ? Screen.height : headlessResolution.y;
       /// <summary>
       /// When true, OnRenderImage stops re-rendering cameras once _dirtyCounter reaches 0 and
       /// blits the cached _dirtyRT instead.
       /// </summary>
       [SerializeField]
        private bool useDirtyRendering = true;
        /// <summary>
        /// Used only on low-tier devices: after this many consecutive cached frames, _dirtyCounter
        /// is set to 1 so that one fresh frame is rendered into the cache. With 60, a still scene
        /// is refreshed once every 60 frames.
        /// </summary>
        [SerializeField]
        private int nonDirtyFrames = 60;
        /// <summary>
        /// When true, the shadow countdown drops to zero on its first decrement and the shadow map
        /// is rendered at once. The start time is also set 5 seconds earlier, so with the default
        /// delay of 1 and speed of 0.5 the intensity is clamp01((5 - 1) * 0.5) = 1 straight away.
        /// </summary>
        public static bool oneShotShadows = false;
        public static bool ForceLowTier { get; set; } = false;
        public static bool OdrOutlineColor { get; set; } = false;

        /// <summary>
        /// Used by UseHalfResolution: reaching either limit on a low-tier device halves the cached
        /// render texture.
        /// </summary>
        public static readonly int SCREEN_WIDTH_THRESHOLD = 1024;
        public static readonly int SCREEN_HEIGHT_THRESHOLD = 768;
        public static readonly float DEFAULT_GHOST_ALPHA = 0.25f;

        private static RenderingManager _instance = null;
        /// <summary>
        /// Built once by PrepareLayers and then kept for the rest of the process.
        /// </summary>
        private static RenderingLayers _renderingLayers = null;
        /// <summary>
        /// SetRenderDirty(false) loads this into _dirtyCounter. The next frames render at 5, 4, 3
        /// and 2, then render into the cache at 1, and from 0 onward the cache is reused.
        /// </summary>
        private static readonly int DIRTY_FALLOFF_FRAMES = 5;

        public static Vector4 fallbackLight;

        /// <summary>
        /// Pairs a camera with its draw priority. _cameraList is kept sorted in ascending priority,
        /// so lower values render earlier in each frame.
        /// </summary>
        private struct CameraItem
        {
            public int priority;
            public RenderingCamera renderCamera;

            public CameraItem(RenderingCamera camera, int prio)
            {
                priority = prio;
                renderCamera = camera;
            }
        }

        /// <summary>
        /// Holds the arguments captured by StoreSnapshot. They are replayed at the end of every
        /// OnRenderImage for as long as _snapshotData is non-null.
        /// </summary>
        private class SnapshotData
        {
            public RenderingCamera renderingCamera;
            public RenderTexture targetTexture;
            public Rect sourceRect;
            public int opaqueMask;
            public int transparentMask;
            public bool blendBackground;
            public Renderer background;
        }

        private SnapshotData _snapshotData;
        /// <summary>
        /// Holds the last fully rendered frame for dirty rendering. It is sized to the screen, or
        /// to half of it when UseHalfResolution is true.
        /// </summary>
        private RenderTexture _dirtyRT;
        /// <summary>
        /// Created by InitHeadless and used for the final alpha blit in RenderToTexture.
        /// </summary>
        private Material _adjustAlphaMaterial;

        private List<CameraItem> _cameraList = new List<CameraItem>();
        /// <summary>
        /// Transparent red; this matches the value the BackgroundColor getter returns when no
        /// instance exists.
        /// </summary>
        private Color _backgroundColor = new Color(1f, 0f, 0f, 0f);
        private RenderingAssetCache _assetCache = new RenderingAssetCache();

        [SerializeField]
        private bool disableRenderingInterval;
        [SerializeField]
        private bool forceEopRefresh;
        [SerializeField]
        private bool renderShadows;
        [SerializeField]
        private bool test;
        /// <summary>
        /// A negative value means no override, so GhostAlpha returns DEFAULT_GHOST_ALPHA. Any value
        /// of 0 or more also makes IsInTransition report true.
        /// </summary>
        [SerializeField]
        [Range(-1f, 1f)]
        private float ghostAlpha = -1;
        private bool _ghostArrows;
        private bool _inTransition;
        private float _shadowPlaneY = 0f;

        private RenderingPipeline2 _renderingPipeline;
        private Renderer _renderer;
        private Light _currentLight;
        private bool _supressBackground;
        private Camera _shadowCamera;
        private Camera _softShadowCamera;
        private GameObject _shadowPlane;
        /// <summary>
        /// -1 keeps shadows pending indefinitely, a positive value counts down once per frame, and
        /// 0 means the shadow map is ready and the plane may be shown.
        /// </summary>
        private int _shadowDirtyCounter;
        private GameObject _bricksRoot;
        /// <summary>
        /// Set when the shadow countdown reaches zero; GetShadowIntensity measures the fade-in from
        /// this time.
        /// </summary>
        private float _shadowStartTime;
        private Camera _localCamera;

        /// <summary>
        /// Intensity is clamp01((now - start - delay) * speed). With the defaults, shadows appear
        /// after 1 second and reach full strength 2 seconds later.
        /// </summary>
        public float shadowFadeInSpeed = 0.5f;
        public float shadowFadeInDelay = 1f;

        [Header("Debug")]
        [SerializeField]
        private int _dirtyCounter = -1;
        [SerializeField]
        private int _nonDirtyCounter = -1;

        /// <summary>
        /// These layers are given by name; their masks are filled in by PrepareLayers. Several
        /// names are shared, for example BACKGROUND_LAYER and OPAQUE_LAYER both use "Opaque".
        /// </summary>
        public static RenderingLayer DEFAULT_LAYER = "Default";
        public static RenderingLayer DEFAULT_TRANSPARENT_LAYER = "DefaultTransparent";
        public static RenderingLayer DEFAULT_DP_LAYER = "DefaultDepthPeeling";

        public static RenderingLayer BACKGROUND_LAYER = "Opaque";
        public static RenderingLayer OPAQUE_LAYER = "Opaque";
        public static RenderingLayer TRANSPARENT_LAYER = "TransparentBrick";
        public static RenderingLayer GHOST_LAYER = "GhostBrick";
        public static RenderingLayer ARROW_LAYER = "Arrows";
        public static RenderingLayer OPAQUE_SELECTION_LAYER = "SelectedBrickO";
        public static RenderingLayer TRANSPARENT_SELECTION_LAYER = "SelectedBrickT";

        public static RenderingLayer EOP_UI_LAYER = "EopBakedUI";
        public static RenderingLayer EOP_LAYER = "Eop";
        public static RenderingLayer EOP_OPAQUE_LAYER = "Eop";
        public static RenderingLayer EOP_TRANSPARENT_LAYER = "EopTransparent";
        public static RenderingLayer ONBOARDING_LAYER = "OnboardingBkg";
        public static RenderingLayer ONBOARDING_UI_LAYER = "Onboarding";
        public static RenderingLayer SPECIAL_LAYER = "Special";
        public static RenderingLayer SHADOW_BASE_LAYER = "ShadowBase";
        public static RenderingLayer EOP_BACKGROUND_LAYER = "EopBkg";
        public static RenderingLayer GHOST_TRANSPARENT_LAYER = "GhostTransparent";
        public static RenderingLayer SNAPSHOT_LAYER = "Snapshot";
        public static RenderingLayer SNAPSHOT_TRANSPARENT_LAYER = "SnapshotTransparent";
        public static RenderingLayer INVISIBLE_LAYER = "INVISIBLE";

        /// <summary>
        /// Builds the singleton on first access. It must create the camera, the quad renderer, the
        /// cached texture and the pipeline in one go, because the rest of the class dereferences
        /// these fields without null checks.
        /// </summary>
        private static RenderingManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject
                    {
                        name = "RenderingManager"
                    };
                    _instance = go.AddComponent<RenderingManager>();
                    // The culling mask is 0 in the next line, so this camera draws nothing on its
                    // own; it exists so that Unity calls OnRenderImage, which does the real
                    // drawing.
                    _instance._localCamera = go.AddComponent<Camera>();
                    _instance._localCamera.cullingMask = 0; //Nothing
                    _instance._localCamera.allowHDR = false;
                    _instance._localCamera.allowMSAA = false;
                    _instance._localCamera.useOcclusionCulling = false;
                    _instance._localCamera.allowDynamicResolution = false;
                    _instance._localCamera.backgroundColor = Color.clear;
                    _instance._localCamera.clearFlags = CameraClearFlags.Color;

                    // A quad with four zeroed vertices and UVs and two triangles (0,1,2) and
                    // (0,2,3). The renderer stays disabled until EnableRenderer turns it on, and
                    // GetCopyRectMesh hands the mesh to callers.
                    var mf = go.AddComponent<MeshFilter>();
                    _instance._renderer = go.AddComponent<MeshRenderer>();
                    _instance._renderer.enabled = false;

                    var mesh = new Mesh();
                    mf.mesh = mesh;

                    mesh.vertices = new Vector3[4];
                    mesh.uv = new Vector2[4];
                    mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };

                    _instance.CopyRectMeshFilter = mf;
                    go.layer = (int)SPECIAL_LAYER;
                    LEGO.ModelSDK.Model.MaterialFactory.useCustomPipeline = true;

                    var width = ScreenWidth;
                    var height = ScreenHeight;
                    // For example, a 2048x1536 screen gives a 1024x768 cache texture; the right
                    // shifts halve each size, rounding down.
                    if (UseHalfResolution())
                    {
                        height >>= 1;
                        width >>= 1;
                    }
                    // Uses a 24-bit depth buffer with 8 bits per colour channel.
                    _instance._dirtyRT = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
                    _instance._dirtyRT.Create();

                    // Called last, so that a pipeline which reads the screen size sees the
                    // headless resolution if one was set.
                    _instance.InitPipeline();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Reads false and ignores writes while no instance exists.
        /// </summary>
        public static bool UseDirtyRendering
        {
            get { return (_instance != null) && _instance.useDirtyRendering; }
            set { if (_instance != null) _instance.useDirtyRendering = value; }
        }

        public static bool DisableRenderingInterval => (_instance != null) && _instance.disableRenderingInterval;
        public static bool Test => (_instance != null) && _instance.test;

        public static float GhostAlpha
        {
            // Falls back to DEFAULT_GHOST_ALPHA both when no instance exists and when the
            // serialized override is negative.
            get { return ((_instance == null) || (_instance.ghostAlpha < 0)) ? DEFAULT_GHOST_ALPHA : _instance.ghostAlpha; }
            set { if (_instance != null) _instance.ghostAlpha = value; }
        }

        public static bool GhostArrows
        {
            get { return _instance != null && _instance._ghostArrows; }
            set { if (_instance != null) _instance._ghostArrows = value; }
        }

        public static bool IsInTransition
        {
            // True either when the flag was set explicitly or while a ghost alpha override of 0 or
            // more is active.
            get { return (_instance != null) && ((_instance.ghostAlpha >= 0) || _instance._inTransition); }
            set { if (_instance != null) _instance._inTransition = value; }
        }

        /// <summary>
        /// Returns 0 without an instance; otherwise it returns the value set by
        /// ComputeShadowPosition or SetShadowPlaneHeight.
        /// </summary>
        public static float ShadowPlaneY => (_instance?._shadowPlaneY ?? 0);

        /// <summary>
        /// Runs in two passes. First every layer name is registered and PrepareLayers is called;
        /// then each RenderingLayer gets its mask back. This order matters: masks are not valid
        /// until PrepareLayers has run. Later calls do nothing.
        /// </summary>
        public static void PrepareLayers()
        {
            if (_renderingLayers == null)
            {
                _renderingLayers = new RenderingLayers();
                _renderingLayers.Init();

                // obtain layer names from RenderingLayer and create a new RenderingLayers object which is unity specific
                RenderingLayer.ForEachLayer((RenderingLayer layer) => { _renderingLayers.AddLayer(layer.name); });
                _renderingLayers.PrepareLayers();

                // for each layer set its mask
                RenderingLayer.ForEachLayer((RenderingLayer layer) => { layer.mask = _renderingLayers.GetLayer(layer.name); });
            }
        }

        /// <summary>
        /// Makes sure the layers are prepared first, so this can be called before any other setup.
        /// </summary>
        public static string[] GetSupportedLayers()
        {
            PrepareLayers();
            return _renderingLayers.GetSupportedLayers();
        }

        /// <summary>
        /// A coroutine that moves GhostAlpha linearly from start to end over duration seconds, one
        /// step per frame. The loop stops before t reaches 1, so the final assignment snaps to
        /// endAlpha exactly. A duration of 0 or less sets endAlpha at once. It must be started on a
        /// MonoBehaviour, for example the one returned by GetMonoBehaviour.
        /// </summary>
        public static IEnumerator FadeAlpha(float startAlpha, float endAlpha, float duration)
        {
            float elapsedTime = 0f;
            while (elapsedTime < duration)
            {
                GhostAlpha = Mathf.Lerp(startAlpha, endAlpha, elapsedTime / duration);
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            GhostAlpha = endAlpha;
        }

        /// <summary>
        /// RenderShadows only needs shadows enabled and a shadow camera; ReadyToRenderShadows also
        /// requires the shadow countdown to have reached exactly 0.
        /// </summary>
        public static bool RenderShadows => (_instance != null) && _instance.renderShadows && (_instance._shadowCamera != null);
        public static bool ReadyToRenderShadows => (_instance != null) && _instance.renderShadows && (_instance._shadowCamera != null) && (_instance._shadowDirtyCounter == 0);

        public static RenderingAssetCache AssetCache => (_instance != null) ? _instance._assetCache : null;
        public static Camera ShadowCamera => (_instance != null) ? _instance._shadowCamera : null;
        public static Camera SoftShadowCamera => (_instance != null) ? _instance._softShadowCamera : null;
        public GameObject ShadowPlane => _shadowPlane;

        public MeshFilter CopyRectMeshFilter { get; private set; }

        public static Color BackgroundColor
        {
            get { return _instance == null ? new Color(1f, 0f, 0f, 0f) : _instance._backgroundColor; }
            set { if (_instance) _instance._backgroundColor = value; }
        }
        static int DirtyCounter => (_instance != null) ? _instance._dirtyCounter : -1;

        /// <summary>
        /// Creates the singleton if needed and re-sorts after every add. List.Sort is not stable,
        /// so cameras with equal priority may change order. Registering the same camera twice adds
        /// two entries.
        /// </summary>
        public static void RegisterCamera(RenderingCamera renderingCamera, int priority)
        {
            Instance._cameraList.Add(new CameraItem(renderingCamera, priority));
            Instance._cameraList.Sort((x, y) => x.priority.CompareTo(y.priority));
        }

        /// <summary>
        /// Removes only the first entry that matches; does nothing if there is no instance or no
        /// match.
        /// </summary>
        public static void UnregisterCamera(RenderingCamera renderingCamera)
        {
            if (_instance)
            {
                var index = _instance._cameraList.FindIndex(x => x.renderCamera == renderingCamera);
                if (index >= 0)
                    _instance._cameraList.RemoveAt(index);
            }
        }

        /// <summary>
        /// Shows or hides the quad on the singleton's own GameObject.
        /// </summary>
        public static void EnableRenderer(bool enable)
        {
            if (_instance)
                _instance._renderer.enabled = enable;
        }

        public static void SupressBackground(bool supress)
        {
            if (_instance)
                _instance._supressBackground = supress;
        }

        public static bool IsBackgroundSupressed()
        {
            return _instance && _instance._supressBackground;
        }


        public static bool ShouldForceEopRefresh()
        {
            if (!_instance)
                return false;
            return _instance.forceEopRefresh;
        }
        /// <summary>
        /// Returns the singleton's hidden camera, or null before the instance exists.
        /// </summary>
        public static Camera GetCamera()
        {
            if (!_instance)
                return null;
            return _instance.GetComponent<Camera>();
        }


        /// <summary>
        /// Releases the pipeline and the cached texture, then queues the GameObject for
        /// destruction. _instance is cleared right away, so the next Instance access builds a fresh
        /// singleton.
        /// </summary>
        static void DestroyInstance()
        {
            if (_instance)
            {
                _instance.Cleanup();
                UnityEngine.Object.Destroy(_instance.gameObject);
                _instance = null;
            }
        }

        private void Cleanup()
        {
            _renderingPipeline.Cleanup();
            _renderingPipeline = null;
            _dirtyRT.Release();
            _dirtyRT = null;
        }

        /// <summary>
        /// Repeating the current size returns early. If an instance already existed, only the
        /// pipeline is rebuilt for the new size; otherwise the Instance access itself builds
        /// everything at that size. The hidden camera is then disabled, so frames are produced only
        /// when RenderToTexture or SaveScreenshot call Render.
        /// </summary>
        public static void InitHeadless(int width, int height)
        {
            if (headlessResolution.x == width && headlessResolution.y == height) return;

            headlessResolution = new Vector2Int(width, height);

            var resolutionChanged = _instance != null;
            var instance = Instance; // To make sure the instance is created
            if (resolutionChanged)
            {
                instance._renderingPipeline?.Cleanup();
                instance._renderingPipeline = null;
                instance.InitPipeline();
            }
            instance._localCamera.enabled = false;
            instance._adjustAlphaMaterial = new Material(Shader.Find(Constants.SN_ADJUST_ALPHA));
        }

        /// <summary>
        /// Headless mode always reports a high-tier device, so it always gets the depth-peeling
        /// pipeline.
        /// </summary>
        private void InitPipeline()
        {
            if (IsLowTierDevice())
                InitSimplePipeline();
            else
                InitDepthPeelingPipeline(true);
        }

        /// <summary>
        /// Replaces the pipeline only when its type differs, and cleans up the old one first;
        /// calling it again with the same type does nothing.
        /// </summary>
        protected void InitSimplePipeline()
        {
            if (_renderingPipeline == null || _renderingPipeline.GetType() != typeof(RenderingPipeline2Simple))
            {
                _renderingPipeline?.Cleanup();
                var simplePipeline = new RenderingPipeline2Simple();
                simplePipeline.Initialize();
                _renderingPipeline = simplePipeline;
            }
        }

        /// <summary>
        /// Same replace-on-type-change rule as InitSimplePipeline.
        /// </summary>
        protected void InitDepthPeelingPipeline(bool highQuality)
        {
            if (_renderingPipeline == null || _renderingPipeline.GetType() != typeof(RenderingPipeline2DepthPeeling))
            {
                _renderingPipeline?.Cleanup();
                var simplePipeline = new RenderingPipeline2DepthPeeling();
                simplePipeline.Initialize();
                _renderingPipeline = simplePipeline;
            }
        }

        /// <summary>
        /// Checks run in this order: a headless size means high tier; ForceLowTier means low tier;
        /// no RFloat render-texture support means low tier. Otherwise the device is high tier only
        /// if MemorySize is above 1024, the shader level is at least 30, and the device name does
        /// not contain one specific GPU name. For example, shader level 25 gives low tier even with
        /// ample memory.
        /// </summary>
        public static bool IsLowTierDevice()
        {
            if (headlessResolution.x > 0 && headlessResolution.y > 0)
                return false;

            if (ForceLowTier)
                return true;

            if (!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RFloat))
                return true;
            bool outdatedGraphicsApi = SystemInfo.graphicsShaderLevel < 30;
            string graphicsDeviceName = SystemInfo.graphicsDeviceName;
            if (LEGOApplication.MemorySize > 1024 && !outdatedGraphicsApi && !graphicsDeviceName.Contains("Adreno (TM) 506"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Either dimension reaching its limit is enough: a 1280x720 screen qualifies because 1280
        /// &gt;= 1024. It reads the real Screen size, not the headless size.
        /// </summary>
        public static bool UseHalfResolution()
        {
            return IsLowTierDevice() &&
                   (Screen.width >= SCREEN_WIDTH_THRESHOLD || Screen.height >= SCREEN_HEIGHT_THRESHOLD);
        }

        /// <summary>
        /// Ignored without an instance; the new values affect the next GetShadowIntensity call.
        /// </summary>
        public static void SetFadeInParams(float delay, float speed)
        {
            if (_instance != null)
            {
                _instance.shadowFadeInDelay = delay;
                _instance.shadowFadeInSpeed = speed;
            }
        }

        /// <summary>
        /// Worked example: with delay 1 and speed 0.5, 2 seconds after the start time gives (2 - 1)
        /// * 0.5 = 0.5, and 3 seconds or later gives 1. It returns 0 while shadows are off or still
        /// counting down.
        /// </summary>
        public static float GetShadowIntensity()
        {
            if (_instance != null)
            {
                return RenderShadows && ReadyToRenderShadows ? Mathf.Clamp01((Time.realtimeSinceStartup - _instance._shadowStartTime - _instance.shadowFadeInDelay) * _instance.shadowFadeInSpeed) : 0;
            }
            return 0;
        }

        /// <summary>
        /// Passing true requests continuous rendering (-1). Passing false starts the falloff
        /// countdown, but only when dirty rendering is enabled; otherwise the counter is forced to
        /// -1 as well.
        /// </summary>
        public static void SetRenderDirty(bool on)
        {
            if (_instance != null)
                _instance._dirtyCounter = UseDirtyRendering ? (on ? -1 : DIRTY_FALLOFF_FRAMES) : -1;
        }
        /// <summary>
        /// Reports true when no instance exists, so callers treat a missing manager as always
        /// rendering.
        /// </summary>
        public static bool IsDirtyRendering()
        {
            return ((_instance == null) || _instance._dirtyCounter != 0);
        }

        public static int GetDirtyCounter()
        {
            if (_instance == null) return -1;
            return _instance._dirtyCounter;
        }

        /// <summary>
        /// Each active camera sets up its shadow state first; the pipeline then renders the shadow
        /// map and the soft-shadow pass onto the plane, and the plane is switched on.
        /// </summary>
        private void PrepareShadows()
        {
            foreach (var item in _cameraList)
            {
                if (!item.renderCamera.Suspended)
                {
                    item.renderCamera.PrepareShadows();
                }
            }
            _renderingPipeline.RenderShadowMap(_shadowCamera, _softShadowCamera, _shadowPlane);
            _shadowPlane.SetActive(true);
        }

        /// <summary>
        /// Per-frame driver. In order it: rebuilds shadows if due; sets the plane's visibility and
        /// intensity; renders the cameras or blits the cache; replays any stored snapshot; and
        /// advances the shadow countdown.
        /// </summary>
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // IsShadowDirty is true only while the countdown is 2 or 1, so after
            // SetShadowDirty(false) the shadow map is rendered on the last two countdown frames.
            if (renderShadows && (_shadowCamera != null) && IsShadowDirty())
            {
                PrepareShadows();
            }

            if (_shadowPlane)
            {
                if (renderShadows && (_shadowDirtyCounter == 0))
                {
                    Shader.SetGlobalFloat(Constants.SHADER_SHADOW_INTENSITY, GetShadowIntensity());
                }
                // The plane is visible only once the countdown is 0, so a perpetual -1 keeps it
                // hidden.
                _shadowPlane.SetActive(renderShadows && (_shadowDirtyCounter == 0));
            }

            if (_cameraList == null)
            {
                _cameraList = new List<CameraItem>();
            }

            // A camera with pending ODR updates forces a full render even when the cache would
            // otherwise be reused.
            bool needRenderWithODR = false;
            for (int i = 0; i < _cameraList.Count; i++)
            {
                var item = _cameraList[i];
                if (!item.renderCamera.Suspended)
                    needRenderWithODR = needRenderWithODR || item.renderCamera.HasODRUpdates();
            }

            // Renders fresh when dirty rendering is off, when the counter is -1 or positive, or
            // when ODR updates are pending.
            if ((!UseDirtyRendering || _dirtyCounter != 0) || needRenderWithODR)
            {
                for (int i = 0; i < _cameraList.Count; i++)
                {
                    var item = _cameraList[i];
                    if (!item.renderCamera.Suspended)
                    {
                        // Copies the camera's depth onto the hidden camera only for cameras
                        // flagged forceDepth.
                        if (item.renderCamera.forceDepth)
                            _localCamera.depth = item.renderCamera.LocalCamera.depth;

                        // RenderWithPipeline may change these four camera settings, so they are
                        // saved here and restored right after the call.
                        RenderTexture renderTexture = item.renderCamera.LocalCamera.targetTexture;
                        Color bkgColor = item.renderCamera.LocalCamera.backgroundColor;
                        CameraClearFlags clearFlags = item.renderCamera.LocalCamera.clearFlags;
                        int cullingMask = item.renderCamera.LocalCamera.cullingMask;

                        // On the last countdown frame (counter 1) the output goes into _dirtyRT,
                        // so that this frame becomes the cached image.
                        item.renderCamera.RenderWithPipeline(_renderingPipeline, source, _dirtyCounter == 1 ? _dirtyRT : destination);

                        item.renderCamera.LocalCamera.targetTexture = renderTexture;
                        item.renderCamera.LocalCamera.backgroundColor = bkgColor;
                        item.renderCamera.LocalCamera.clearFlags = clearFlags;
                        item.renderCamera.LocalCamera.cullingMask = cullingMask;
                    }
                }
                // Shows the freshly cached frame on screen and restarts the count of consecutive
                // cached frames.
                if (_dirtyCounter == 1)
                {
                    Graphics.Blit(_dirtyRT, destination);
                    _nonDirtyCounter = 0;
                }
                // Only positive values count down; -1 stays -1 and keeps every frame fresh.
                if (_dirtyCounter > 0)
                {
                    _dirtyCounter--;
                }
            }
            else
            {
                // Reuses the cached frame without drawing any camera.
                Graphics.Blit(_dirtyRT, destination);
                if (IsLowTierDevice())
                {
                    _nonDirtyCounter++;
                    if (_nonDirtyCounter == nonDirtyFrames)
                        _dirtyCounter = 1;
                }
            }

            if (_snapshotData != null)
            {
                RenderSnapshot(_snapshotData.renderingCamera, _snapshotData.targetTexture, _snapshotData.sourceRect, _snapshotData.opaqueMask, _snapshotData.transparentMask, _snapshotData.blendBackground, _snapshotData.background);
            }

            // The countdown is decremented after the shadow check above. With 15, frames 2 and 1
            // rebuild the shadow map; the frame that reaches 0 records the start time; and the
            // plane appears on the following frame. -1 is never decremented here.
            if (_shadowDirtyCounter > 0)
            {
                _shadowDirtyCounter--;
                if (oneShotShadows)
                {
                    _shadowDirtyCounter = 0;
                    if (renderShadows && (_shadowCamera != null))
                        PrepareShadows();
                }
                if (_shadowDirtyCounter == 0)
                {
                    // Setting the start time 5 seconds earlier in one-shot mode makes the fade-in
                    // already complete for the default fade settings.
                    _shadowStartTime = Time.realtimeSinceStartup - (oneShotShadows ? 5 : 0);
                }
            }

        }

        /// <summary>
        /// Replaces any earlier stored snapshot. The stored arguments are then rendered at the end
        /// of each OnRenderImage. Does nothing without an instance.
        /// </summary>
        public static void StoreSnapshot(RenderingCamera renderingCamera, RenderTexture targetTexture,
                                         Rect sourceRect,
                                         int opaqueMask, int transparentMask, bool blendBackground = false, Renderer background = null)
        {
            if (_instance != null)
            {
                _instance._snapshotData = new SnapshotData();
                _instance._snapshotData.renderingCamera = renderingCamera;
                _instance._snapshotData.targetTexture = targetTexture;
                _instance._snapshotData.sourceRect = sourceRect;
                _instance._snapshotData.opaqueMask = opaqueMask;
                _instance._snapshotData.transparentMask = transparentMask;
                _instance._snapshotData.blendBackground = blendBackground;
                _instance._snapshotData.background = background;
            }
        }

        /// <summary>
        /// Lights are set on all active cameras first, so the snapshot uses the current light.
        /// </summary>
        public static void RenderSnapshot(RenderingCamera renderingCamera, RenderTexture targetTexture,
                                          Rect sourceRect,
                                          int opaqueMask = 0, int transparentMask = 0, bool blendBackground = false, Renderer background = null)
        {
            if (_instance != null)
            {
                _instance.SetCurrentLight();
                renderingCamera.RenderSnapshot(_instance._renderingPipeline, targetTexture, sourceRect, opaqueMask, transparentMask, blendBackground, background);
            }
        }

        /// <summary>
        /// Renders the hidden camera, which runs OnRenderImage and so draws the registered cameras,
        /// into the given texture. It then applies pass 0 of the alpha-adjust material to that
        /// texture with the global alpha set to 1.
        /// </summary>
        public static void RenderToTexture(RenderTexture renderTexture)
        {
            if (_instance != null)
            {
                _instance._localCamera.targetTexture = renderTexture;
                _instance._localCamera.Render();
                _instance._localCamera.targetTexture = null;
                Shader.SetGlobalFloat(Constants.SHADER_ALPHA, 1f);
                Graphics.Blit(null, renderTexture, _instance._adjustAlphaMaterial, 0);
            }
        }

        /// <summary>
        /// Skips suspended cameras, as the other per-camera loops do.
        /// </summary>
        private void SetCurrentLight()
        {
            foreach (var item in _cameraList)
            {
                if (!item.renderCamera.Suspended)
                {
                    item.renderCamera.SetCurrentLight();
                }
            }
        }

        /// <summary>
        /// Clearing the static reference lets a later Instance access build a new manager.
        /// </summary>
        void OnDestroy()
        {
            _renderingPipeline.Cleanup();
            _instance = null;
        }

        /// <summary>
        /// Returns null without an instance rather than creating one.
        /// </summary>
        static public T AddComponent<T>() where T : MonoBehaviour
        {
            if (!_instance)
                return default(T);

            return _instance.gameObject.AddComponent<T>();
        }

        /// <summary>
        /// The shadow camera sees nothing by culling mask and is disabled and inactive, so it is
        /// used only by the pipeline's shadow-map render; its Light component comes from the same
        /// object. The soft-shadow camera sees only the shadow base layer and clears depth only. It
        /// is parented 10 local units behind the plane, so it moves, turns and scales with the
        /// plane.
        /// </summary>
        public static void CreateShadowCamera()
        {
            if (_instance != null)
            {
                var shadowCameraObject = new GameObject("ShadowCamera");
                var shadowCamera = shadowCameraObject.AddComponent<Camera>();
                shadowCamera.orthographic = true;
                shadowCamera.cullingMask = 0; // Nothing

                shadowCamera.allowHDR = false;
                shadowCamera.allowMSAA = false;
                shadowCamera.useOcclusionCulling = false;
                shadowCamera.allowDynamicResolution = false;
                shadowCamera.backgroundColor = Color.clear;
                shadowCamera.clearFlags = CameraClearFlags.Color;
                shadowCamera.enabled = false;
                shadowCameraObject.SetActive(false);
                shadowCameraObject.AddComponent<Light>();
                _instance._shadowCamera = shadowCamera;

                _instance._shadowPlane = GameObject.CreatePrimitive(PrimitiveType.Plane);
                var shadowPlaneMaterial = new Material(Shader.Find(Constants.SN_SHADOW_BASE2))
                {
                    name = "ShadowPlaneMaterial"
                };
                _instance._shadowPlane.GetComponent<Renderer>().sharedMaterial = shadowPlaneMaterial;

                var softShadowCameraObject = new GameObject("Soft Shadows Camera");
                var softShadowCamera = softShadowCameraObject.AddComponent<Camera>();
                softShadowCameraObject.transform.SetParent(_instance._shadowPlane.transform);
                softShadowCameraObject.transform.localPosition = Vector3.back * 10;
                softShadowCamera.orthographic = true;
                softShadowCamera.cullingMask = 1 << (int)SHADOW_BASE_LAYER; //shadow base layer, for ground shadow

                softShadowCamera.allowHDR = false;
                softShadowCamera.allowMSAA = false;
                softShadowCamera.useOcclusionCulling = false;
                softShadowCamera.allowDynamicResolution = false;
                softShadowCamera.backgroundColor = Color.white;
                softShadowCamera.clearFlags = CameraClearFlags.Depth;
                softShadowCamera.enabled = false;
                _instance._softShadowCamera = softShadowCamera;
            }
        }
        /// <summary>
        /// Ignored without an instance.
        /// </summary>
        public static void SetShadows(Bounds bounds, Vector3 direction, float newShadowPlaneY)
        {
            if (_instance)
                _instance.SetShadowsImpl(bounds, direction, newShadowPlaneY);
        }

        /// <summary>
        /// Worked example: bounds size (4, 6, 2) and direction (1, -2, 0) give x = 6 * 1 / -2 = -3
        /// and z = 0. Then w = 4 + 3 = 7, h = 2, soh = 3.5 and shadowOffset = (1.5, 0, 0). The
        /// direction needs a nonzero y component because of the divisions.
        /// </summary>
        private void SetShadowsImpl(Bounds bounds, Vector3 direction, float newShadowPlaneY)
        {
            var diag = Vector3.Distance(bounds.max, bounds.min);
            Vector3 sz = bounds.size;

            // Calculate vector of shadow offset in xz plane, based on height of structure and direction of light:
            //
            // shadow z offset = (shadow_height/direction_height)*direction_z
            //
            // The y offset is always 0
            float x = (sz.y * direction.x) / direction.y;
            float z = (sz.y * direction.z) / direction.y;
            float w = sz.x + Mathf.Abs(x);
            float h = sz.z + Mathf.Abs(z);
            float soh = Mathf.Max(w, h) * 0.5f;

            Vector3 shadowOffset = new Vector3(-x, 0, -z) * 0.5f;


            // CreateShadowCamera works through _instance; this method runs on that instance, so
            // the fields used below get filled.
            if (_shadowCamera == null)
            {
                CreateShadowCamera();
            }
            // Places the shadow camera 1.5 bounding-box diagonals back along the light direction.
            // With a far plane of 3 diagonals, its view reaches well past the far side of the
            // model.
            Vector3 shadowPos = bounds.center - direction.normalized * diag * 1.5f;
            // Parenting to the bricks root, when one is set, makes the camera and the plane follow
            // the model's transform.
            _shadowCamera.transform.SetParent(_bricksRoot != null ? _bricksRoot.transform : null);
            _shadowCamera.transform.position = shadowPos;
            _shadowCamera.transform.LookAt(bounds.center);
            _shadowCamera.orthographicSize = soh;
            _shadowCamera.farClipPlane = 3 * diag;

            shadowPos = bounds.center;
            shadowPos.y = newShadowPlaneY;
            _shadowPlane.transform.SetParent(_bricksRoot != null ? _bricksRoot.transform : null);
            _shadowPlane.transform.position = shadowPos + shadowOffset;
            _shadowPlane.transform.eulerAngles = Vector3.right * 90;
            // Both the plane scale and the soft-shadow camera size come from soh, so the ground
            // area covers the widened shadow footprint.
            _shadowPlane.transform.localScale = new Vector3(soh * 2, soh * 2, 0.5f);
            _shadowPlane.SetActive(renderShadows);
            _shadowPlane.layer = (int)SHADOW_BASE_LAYER;

            _softShadowCamera.orthographicSize = soh;
        }
        public static void ToggleShadows()
        {
            if (_instance != null)
            {
                _instance.renderShadows = !_instance.renderShadows;
            }
        }

        public static void ToggleShadows(bool enable)
        {
            if (_instance != null)
            {
                _instance.renderShadows = enable;
            }
        }
        /// <summary>
        /// Length of the countdown started by SetShadowDirty(false); it must stay above 2 for the
        /// two rebuild frames to occur.
        /// </summary>
        private static readonly int _maxShadowDirtyFrames = 15;
        /// <summary>
        /// perpetual sets -1, which never counts down and so keeps shadows hidden; otherwise a
        /// fresh 15-frame countdown starts. The plane is hidden at once in both cases.
        /// </summary>
        public static void SetShadowDirty(bool perpetual = false)
        {
            if (_instance != null)
            {
                if (perpetual)
                {
                    _instance._shadowDirtyCounter = -1;
                }
                else
                {
                    _instance._shadowDirtyCounter = _maxShadowDirtyFrames;
                }

                if (_instance._shadowPlane != null)
                {
                    _instance._shadowPlane.SetActive(false);
                }
            }
        }
        public static MonoBehaviour GetMonoBehaviour()
        {
            return (_instance) ? _instance as MonoBehaviour : null;
        }
        /// <summary>
        /// True only for counter values 1 and 2, which are the frames that rebuild the shadow map.
        /// </summary>
        public static bool IsShadowDirty()
        {
            return ((_instance != null) && (_instance._shadowDirtyCounter <= 2) && (_instance._shadowDirtyCounter >= 1));
        }

        public static int GetShadowFrameCounter()
        {
            return _instance == null ? 0 : _instance._shadowDirtyCounter;
        }

        /// <summary>
        /// Creates the singleton if needed; the root is read only when SetShadowsImpl positions the
        /// shadow objects.
        /// </summary>
        public static void SetBricksRoot(GameObject root)
        {
            Instance._bricksRoot = root;
        }

        public static Mesh GetCopyRectMesh()
        {
            return _instance == null ? null : _instance.CopyRectMeshFilter.sharedMesh;
        }

        /// <summary>
        /// Runs every frame. With disableRenderingInterval set, the dirty counter is forced back to
        /// -1 each frame, so the cached path is never used.
        /// </summary>
        private void Update()
        {
            if (useDirtyRendering)
                OnDemandRendering.renderFrameInterval = 1;
            if (disableRenderingInterval)
            {
                OnDemandRendering.renderFrameInterval = 1; // Turn off interval rendering
                _dirtyCounter = -1;
            }
        }

        /// <summary>
        /// Creates the singleton if needed, because the result is stored in the instance's
        /// _shadowPlaneY.
        /// </summary>
        public static Model.SceneBrick ComputeShadowPosition(List<Model.SceneBrick> brickList)
        {
            return Instance.ComputeShadowPositionImpl(brickList);
        }

        /// <summary>
        /// Finds the lowest world-space Y across all active renderers and returns the brick that
        /// owns it. Null bricks and renderers on inactive objects are skipped. Meshes are checked
        /// vertex by vertex, and renderers without a MeshFilter use their bounds. An empty list
        /// leaves Y at 0 and returns null. The strict comparison keeps the first brick on ties.
        /// </summary>
        private Model.SceneBrick ComputeShadowPositionImpl(List<Model.SceneBrick> brickList)
        {
            bool first = true;
            _shadowPlaneY = 0;
            Model.SceneBrick lowestBrick = null;

            foreach (Model.SceneBrick brick in brickList)
            {
                if (brick == null)
                {
                    continue;
                }
                foreach (Renderer renderer in brick.Renderers)
                {
                    if (!renderer.gameObject.activeSelf)
                        continue;
                    MeshFilter filter = renderer.GetComponent<MeshFilter>();
                    if (filter != null)
                    {
                        var mesh = filter.sharedMesh;
                        var rendererTransform = renderer.transform;
                        // mesh.vertices returns a new array, so it is read once per renderer
                        // rather than once per vertex.
                        var vertices = mesh.vertices;

                        foreach (Vector3 v in vertices)
                        {
                            Vector3 vw = rendererTransform.TransformPoint(v);
                            if (first || vw.y < _shadowPlaneY)
                            {
                                _shadowPlaneY = vw.y;
                                lowestBrick = brick;
                            }
                            first = false;
                        }
                    }
                    else
                    {
                        var min = renderer.bounds.min.y;
                        if (first || min < _shadowPlaneY)
                        {
                            _shadowPlaneY = min;
                            lowestBrick = brick;
                        }
                        first = false;
                    }
                }
            }
            return lowestBrick;
        }

        /// <summary>
        /// Overrides the height that ComputeShadowPosition stored.
        /// </summary>
        public static void SetShadowPlaneHeight(float y)
        {
            if (_instance != null)
                _instance._shadowPlaneY = y;
        }

        /// <summary>
        /// Does nothing without an instance.
        /// </summary>
        public static void SaveScreenshot(string path)
        {
            _instance?.SaveScreenshotImpl(path);
        }

        /// <summary>
        /// Renders the hidden camera into a temporary full-size texture, reads it back as RGB24
        /// (dropping alpha), encodes it as PNG and writes it to path. File.WriteAllBytes overwrites
        /// an existing file and throws on an invalid path.
        /// </summary>
        private void SaveScreenshotImpl(string path)
        {
            RenderTexture rt = new RenderTexture(ScreenWidth, ScreenHeight, 24, RenderTextureFormat.ARGB32);
            rt.Create();
            _localCamera.targetTexture = rt;
            _localCamera.Render();
            _localCamera.targetTexture = null;

            RenderTexture.active = rt;
            Texture2D screenshot = new Texture2D(ScreenWidth, ScreenHeight, TextureFormat.RGB24, false);
            screenshot.ReadPixels(new Rect(0, 0, ScreenWidth, ScreenHeight), 0, 0);
            RenderTexture.active = null;
            rt.Release();

            byte[] bytes = screenshot.EncodeToPNG();
            System.IO.File.WriteAllBytes(path, bytes);
            Debug.Log("Screenshot saved as [" + path + "]");
        }
    }

}
