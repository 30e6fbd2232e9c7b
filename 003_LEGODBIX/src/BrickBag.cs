/*
 * Runs the bag-opening sequence on the step camera: showing a numbered bag, reacting to taps,
 * exploding it and restoring the camera. SetupPathInfo must run first, so the loose-brick list is
 * known. On the first step, ShowBag also clones a few unique loose bricks into LooseSceneBricks
 * for other components to show. A tap either raises ShowLooseBricksEvent, when WillShowLooseBricks
 * is set, or starts the explosion, which ends in CloseBag. Camera state saved in ShowBag is put
 * back once by ResetCameraSettings.
 */
using System.Collections;
using System.Collections.Generic;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using LEGO.ModelSDK.Providers;
using UnityEngine;

namespace LEGO.DBIX
{
    public class BrickBag : MonoBehaviour
    {
        public delegate void ActualExplosionStarted();
        public delegate void ExplodeBagStarted();
        public delegate void OpenBagFinished();
        public delegate void OpenBagStarted(StepInfo stepInfo);
        public delegate void ShowLooseBricks();

        [SerializeField] private BrickBagData brickBagData;
        [SerializeField] private Material originalMaterial;
        [SerializeField] private float lightIntensity = 0.5f;

        [Header("show bag camera settings")]
        [SerializeField] private bool showBagOrtographicCamera = true;
        [SerializeField] private float showBagCameraSize = 10;

        [Header("explode bag camera settings")]
        [SerializeField] private bool explodeOrtographicCamera = true;
        [SerializeField] private float explodeBagCameraSize = .5f;
        [SerializeField] private float explodeBagCameraFov = 50f;
        
        [Header("Loose bricks")]
        [SerializeField] private int maxLooseBricks = 3;

        /// <summary>
        /// Step camera and light state captured in ShowBag, put back by ResetCameraSettings.
        /// </summary>
        private float _originalCameraLightIntensity;
        private bool _originalOrtographicSetting;
        private float _originalCameraSize;
        private float _originalCameraFov;
        private Vector3 _originalCameraPosition;
        private Quaternion _originalCameraRotation;

        private readonly int ANIM_BAG_OPENING_OUT = Animator.StringToHash("BagOpeningOut");
        private Animator _bagOpenAnimator;
        private Coroutine _explodeBagCoroutine;
        /// <summary>
        /// Blocks taps for a short delay after ShowBag, so the tap that opened the screen does not
        /// also open the bag.
        /// </summary>
        private bool _ignoreTouchOneFrame;
        /// <summary>
        /// Set only while camera state is saved, so restoring happens at most once per ShowBag.
        /// </summary>
        private bool _resetCamera;
        private int _bagNumber;
        private List<SceneBrick> _looseBricks = new List<SceneBrick>();
        private Light _cameraLight;
        private Camera _stepCamera;
        /// <summary>
        /// Maps each cloned loose brick to how many copies the path needs. It is filled on the
        /// first step and emptied on explosion or hide.
        /// </summary>
        public Dictionary<SceneBrick, int> LooseSceneBricks { get; } = new Dictionary<SceneBrick, int>();

        /// <summary>
        /// Set by the screen controller when the bag opens; while true, a tap shows loose bricks
        /// instead of exploding.
        /// </summary>
        public bool WillShowLooseBricks { get; set; } 

        private int _stepsCount;

        public event OpenBagFinished OpenBagFinishedEvent;
        public event OpenBagStarted OpenBagStartedEvent;
        public event ExplodeBagStarted ExplodeBagStartedEvent;
        public event ShowLooseBricks ShowLooseBricksEvent;
        public event ActualExplosionStarted ActualExplosionStartedEvent;
        
        public bool PathHasLooseBricks => _looseBricks.Count > 0;

        private void Awake()
        {
            _bagOpenAnimator = brickBagData.bagOpenInstance.GetComponentInChildren<Animator>();
            brickBagData.bagOpenInstance.SetActive(false);

            _stepCamera = DbixApplication.Instance.StepCamera.GetComponent<Camera>();
            _cameraLight = _stepCamera.GetComponentInChildren<Light>(true);
        }

        private void Start()
        {
            brickBagData.bricksSwapper.SetBrickBag(this);
        }

        public void SetupPathInfo(PathInfo pathInfo)
        {
            List<SceneBrick> sceneBricks = pathInfo.SceneBricksList;
            _looseBricks = FetchLooseBricks(sceneBricks, pathInfo);
        }
        
        public void ShowBag(StepInfo stepInfo, int bagNumber)
        {
            MultiBuildAnimationController.Instance.ToggleText(false);
            
            Transform camera = _stepCamera.transform;
            _originalCameraLightIntensity = _cameraLight.intensity;
            _originalOrtographicSetting = _stepCamera.orthographic;
            _originalCameraSize = _stepCamera.orthographicSize;
            _originalCameraFov = _stepCamera.fieldOfView;
            _originalCameraPosition = camera.position;
            _originalCameraRotation = camera.rotation;

            _stepCamera.orthographic = showBagOrtographicCamera;
            _stepCamera.orthographicSize = showBagCameraSize;
            _cameraLight.intensity = lightIntensity;
            camera.position = Vector3.zero;
            camera.rotation = Quaternion.identity;

            _resetCamera = true;

            var tempMaterial = new Material(originalMaterial.shader);
            tempMaterial.CopyPropertiesFromMaterial(originalMaterial);
            tempMaterial.mainTexture = brickBagData.bagNumberGeneratorLink.bagNumberGenerator.GenerateNumber(bagNumber);
            // The per-bag material copy is bumped one slot in render order and given a generated
            // number texture, leaving the shared material unchanged.
            tempMaterial.renderQueue += 1;

            brickBagData.bagRenderer.gameObject.SetActive(true);
            brickBagData.bagRenderer.material = tempMaterial;

            _bagNumber = bagNumber;
            gameObject.SetActive(true);
            brickBagData.bagOpenInstance.SetActive(true);
            _explodeBagCoroutine = null;

            InputManager.Instance.AnyTouchEnterRecognized += AnyTouchExit;
            _ignoreTouchOneFrame = true;
            StartCoroutine(AllowOpenBagNextFrame());

            brickBagData.bricksSwapper.SetupBricks((uint) bagNumber);

            // Groups the path's loose bricks by a string key, with one representative brick and
            // its count each.
            Dictionary<string, System.Tuple<SceneBrick, int>> cloneBricks = SceneBrick.CountUniqueBricks(_looseBricks);

            // Clones are only built on the path's first step, so later bags have an empty
            // LooseSceneBricks.
            if (stepInfo.Index == 0)
            {
                foreach (KeyValuePair<string, System.Tuple<SceneBrick, int>> uniqueBrickCount in cloneBricks)
                {
                    var gameObject = new GameObject(uniqueBrickCount.Value.Item1.Brick.Design.Id.ToString());
                    var sceneBrick = gameObject.AddComponent<SceneBrick>();
                    CompoundEntityTracker.Instance.Register(gameObject.gameObject, uniqueBrickCount.Value.Item1.Draft, true);
                    var result = sceneBrick.Setup(uniqueBrickCount.Value.Item1.Draft as BrickDraft, uniqueBrickCount.Value.Item1.Brick, DbixApplication.Instance.DbixAppConfig.UseBrickFirstPartTransformation);

                    // A clone that fails setup is destroyed and not counted toward the cap.
                    if (!result)
                    {
                        gameObject.LEGODestroy();
                    }
                    else
                    {
                        VisibilityManager.SetVisibility(sceneBrick, SceneBrickVisibility.DontShowOnStepForInfoScreen);
                        LooseSceneBricks.Add(sceneBrick, uniqueBrickCount.Value.Item2);

                        Renderer[] childRenderers = gameObject.GetComponentsInChildren<Renderer>();
                        foreach (var item in childRenderers)
                        {
                            // Render queue 3000 and above is Unity's transparent range, so those
                            // renderers go to the transparent snapshot layer.
                            if (item.sharedMaterial.renderQueue >= 3000)
                            {
                                item.gameObject.layer = (int)RenderingManager.SNAPSHOT_TRANSPARENT_LAYER;
                            }
                            else {
                                item.gameObject.layer = (int)RenderingManager.SNAPSHOT_LAYER;
                            }
                        }

                        // With maxLooseBricks at 3, the loop stops right after the third clone is
                        // added.
                        if (LooseSceneBricks.Count > (maxLooseBricks - 1))
                        {
                            break;
                        }
                    }
                }
            }
            
            OpenBagStartedEvent?.Invoke(stepInfo);
        }
        
        /// <summary>
        /// A brick counts as loose when it belongs to no bag (bag index -1), is not a sticker, and
        /// is listed among the instruction's loose elements.
        /// </summary>
        private List<SceneBrick> FetchLooseBricks(List<SceneBrick> sceneBricks, PathInfo pathInfo)
        {
            var looseSceneBricks = new List<SceneBrick>();
            for (int i = 0; i < sceneBricks.Count; i++)
            {
                if (pathInfo.GetBagForBrick(sceneBricks[i]) == -1 && !sceneBricks[i].Brick.IsStickerBrick() &&
                    DbixApplication.Instance.BuildingInstruction.LooseElements.Bricks.Contains(sceneBricks[i].Brick))
                {
                    looseSceneBricks.Add(sceneBricks[i]);
                }
            }
            return looseSceneBricks;
        }
        
        public void ResetCameraSettings()
        {
            if (_resetCamera)
            {
                _resetCamera = false;
                _stepCamera.orthographic = _originalOrtographicSetting;
                _cameraLight.intensity = _originalCameraLightIntensity;
                _stepCamera.orthographicSize = _originalCameraSize;
                _stepCamera.fieldOfView = _originalCameraFov;
                _stepCamera.transform.position = _originalCameraPosition;
                _stepCamera.transform.rotation = _originalCameraRotation;
            }
        }

        /// <summary>
        /// The camera is restored before OpenBagFinishedEvent, so listeners see the original camera
        /// state.
        /// </summary>
        public void CloseBag()
        {
            ResetCameraSettings();
            OpenBagFinishedEvent?.Invoke();
            HideBag();
            brickBagData.plasticBagObject.SetActive(true);
            MultiBuildAnimationController.Instance.ToggleText(true);
        }

        public void HideBag()
        {
            // Clearing the coroutine handle lets a later ShowBag accept taps again.
            _explodeBagCoroutine = null;
            brickBagData.bagOpenInstance.SetActive(false);
            brickBagData.bagOpenFx.SetActive(false);
            gameObject.SetActive(false);
            InputManager.Instance.AnyTouchEnterRecognized -= AnyTouchExit;
            
            foreach (var looseBrickPair in LooseSceneBricks)
            {
                looseBrickPair.Key.gameObject.LEGODestroy();
            }
            LooseSceneBricks.Clear();
        }

        private void AnyTouchExit(InputManager.Zone zone, Vector2 position)
        {
            // A tap counts only after the delay, while the open bag is visible, and when no
            // explosion is running.
            if (!_ignoreTouchOneFrame && isActiveAndEnabled && brickBagData.bagOpenInstance.activeInHierarchy && _explodeBagCoroutine == null)
            {
                if (WillShowLooseBricks)
                {
                    // No explosion here; the listener clears WillShowLooseBricks, so the next
                    // valid tap explodes the bag.
                    ShowLooseBricksEvent?.Invoke();
                }
                else
                {
                    DbixApplication.Instance.BiProgressTracker.BagOpened(_bagNumber);

                    ExplodeBagStartedEvent?.Invoke();
                    _explodeBagCoroutine = StartCoroutine(ExplodeBagCoroutine());
                    
                    // The clones are destroyed as soon as the explosion starts, since the
                    // loose-brick snapshots are no longer needed.
                    foreach (var looseBrickPair in LooseSceneBricks)
                    {
                        looseBrickPair.Key.gameObject.LEGODestroy();
                    }
                    LooseSceneBricks.Clear();
                }
            }
        }

        private IEnumerator AllowOpenBagNextFrame()
        {
            // The wait is 0.3 seconds, not a single frame.
            yield return new WaitForSeconds(.3f);
            _ignoreTouchOneFrame = false;
        }

        private IEnumerator ExplodeBagCoroutine()
        {
            DbixApplication.Instance.AudioManager.PlayBagTapSound();
            _bagOpenAnimator.SetTrigger(ANIM_BAG_OPENING_OUT);

            // This delay gives the opening animation time to play before the camera switches and
            // the effect appears.
            yield return new WaitForSeconds(.4f);

            ActualExplosionStartedEvent?.Invoke();

            _stepCamera.orthographic = explodeOrtographicCamera;
            _stepCamera.orthographicSize = explodeBagCameraSize;
            // Field of view only matters for a perspective camera, so it is set only when the
            // explode setting is not orthographic.
            if (!explodeOrtographicCamera)
            {
                _stepCamera.fieldOfView = explodeBagCameraFov;
            }
            brickBagData.bagOpenFx.SetActive(true);

            brickBagData.plasticBagObject.SetActive(false);

            // The effect plays for one second before the bag closes and the camera is restored.
            yield return new WaitForSeconds(1);

            CloseBag();
        }
    }
}
