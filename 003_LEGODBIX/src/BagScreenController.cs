/*
 * Moves the brick bag aside and shows a panel of loose-brick snapshots when a bag with loose
 * bricks is tapped. It then animates the bag and camera back when the bag explodes. It reacts only
 * to events from the linked BrickBag. When the bag opens, it sets a flag so that the first tap
 * shows the loose bricks instead of exploding. PositionBag records the bag position and camera
 * size that MoveBagBack later returns to. Cleanup puts the bag back and destroys the snapshot
 * images when the bag finishes opening or the player exits.
 */
using System.Collections;
using System.Collections.Generic;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using static LEGO.ModelSDK.RenderingCamera;
using TMPro;
using UnityEngine;
using Utils = LEGO.ModelSDK.Utils;


namespace LEGO.DBIX
{
    /// <summary>
    /// Subscriptions are made in stages: Start listens for path loads, each path load subscribes to
    /// the bag's events, and exiting the player removes the bag subscriptions.
    /// </summary>
    public class BagScreenController : MonoBehaviour
    {
        [SerializeField] private GameObject bagObject;
        [SerializeField] private Camera stepCamera;
        [SerializeField] private GameObjectLink brickBagLink;
        [SerializeField] private GameObject looseBrickImagePrefab;
        [SerializeField] private RectTransform looseBricksPanel;
        [SerializeField] private Canvas looseBricksCanvas;
        [SerializeField] private AnimationCurve moveBagAnimationCurve;
        [SerializeField] private RectTransform plusSignRectTransform;
        
        /// <summary>
        /// Duration in seconds of the return animation that MoveBagBack plays when the bag
        /// explodes.
        /// </summary>
        [SerializeField] private float moveBagTimer = 0.7f;
        /// <summary>
        /// Seconds the bag and camera take to slide into the loose-brick layout; the panel slide
        /// uses half of this.
        /// </summary>
        [SerializeField] private float bagMoveTime = 2f;
        /// <summary>
        /// Seconds into the bag slide before the loose-brick panel starts sliding in.
        /// </summary>
        [SerializeField] private float looseBrickShowPanelTime = 0.5f;
        /// <summary>
        /// Orthographic size the step camera zooms to while loose bricks are shown; PositionBag
        /// also uses it to place the bag.
        /// </summary>
        [SerializeField] private float looseBrickOrtoSize = 20f;
        
        [Header("Tablet settings")]
        [SerializeField] private float bagDistanceTablet = 25f;
        /// <summary>
        /// Fraction of screen width where the bag should end up while loose bricks are shown.
        /// </summary>
        [SerializeField] private float looseBrickBagScreenPosPercentageTablet = 0.2f;
        /// <summary>
        /// Fraction of screen width where the plus sign is placed.
        /// </summary>
        [SerializeField] private float targetPositionScreenPercentageTablet = 0.3f;
        
        [Header("Phone settings")]
        [SerializeField] private float bagDistancePhone = 15f;
        [SerializeField] private float looseBrickBagScreenPosPercentagePhone = 0.15f;
        [SerializeField] private float targetPositionScreenPercentagePhone = 0.25f;
        
        /// <summary>
        /// World position of the bag before it moves aside; Cleanup restores it, but only when
        /// _repositionBag is set.
        /// </summary>
        private UnityEngine.Vector3 _bagOriginalPosition;
        private UnityEngine.Vector3 _offsetBagPosition;
        private readonly List<LooseBrickImage> _looseBrickImageList = new List<LooseBrickImage>();
        private BrickBag _brickBag;
        private Transform _bagTransform;
        private bool _repositionBag;
        /// <summary>
        /// Camera size and bag local position captured before the slide, used as MoveBagBack's
        /// destination.
        /// </summary>
        private float _cameraTargetOrtoSize;
        private Vector3 _bagTargetPosition;
        private TextMeshProUGUI _plusSignText;
        
        private void Start()
        {
            DbixApplication.Instance.PathLoadedEvent += OnPathLoadedEvent;
            _plusSignText = plusSignRectTransform.GetComponent<TextMeshProUGUI>();
        }
        
        private void OnPathLoadedEvent()
        {
            // The component is fetched again on every path load, so the handlers attach to the bag
            // that is current for this path.
            _brickBag = brickBagLink.gameObject.GetComponent<BrickBag>();
            
            _brickBag.OpenBagStartedEvent += OnOpenBagStartedEvent;
            _brickBag.ExplodeBagStartedEvent += OnExplodeBagStartedEvent;
            _brickBag.OpenBagFinishedEvent += OnOpenBagFinishedEvent;
            
            _brickBag.ShowLooseBricksEvent += OnShowLooseBricksEvent;
            
            DbixApplication.Instance.ExitPlayerEvent += OnExitPlayerEvent;
        }

        private void OnShowLooseBricksEvent()
        {
            // Clearing the flag makes the bag's next tap explode the bag instead of showing loose
            // bricks again.
            _brickBag.WillShowLooseBricks = false;
            StartCoroutine(TakeBricksScreenshots());
            looseBricksCanvas.gameObject.SetActive(true);
            PositionBag();
        }

        private void OnExplodeBagStartedEvent()
        {
            if (_repositionBag)
            {
                // Stops any slide, panel or screenshot coroutine still running, so it does not
                // fight the return animation.
                StopAllCoroutines(); 
                StartCoroutine(MoveBagBack());
            }
        }

        private IEnumerator MoveBagBack()
        {
            float timer = 0f;
            _plusSignText.color = Color.clear;
            
            while (timer < moveBagTimer)
            {
                // t is the fraction of moveBagTimer elapsed, from 0 up to just under 1.
                float t = Utils.Remap(timer, 0f, moveBagTimer, 0f, 1f);
                // Each frame lerps from the current position rather than the start position, so
                // the motion eases out and may stop slightly short of the target when the timer
                // ends.
                _bagTransform.localPosition = Vector3.Lerp(_bagTransform.localPosition, _bagTargetPosition, moveBagAnimationCurve.Evaluate(t));
                stepCamera.orthographicSize = Mathf.Lerp(stepCamera.orthographicSize, _cameraTargetOrtoSize, t);
                yield return null;
                timer += Time.deltaTime;
            }
        }

        private void OnExitPlayerEvent()
        {
            StopAllCoroutines();

            if (_brickBag)
            {
                _brickBag.OpenBagStartedEvent -= OnOpenBagStartedEvent;
                _brickBag.ExplodeBagStartedEvent -= OnExplodeBagStartedEvent;
                _brickBag.OpenBagFinishedEvent -= OnOpenBagFinishedEvent;
            
                _brickBag.ShowLooseBricksEvent -= OnShowLooseBricksEvent;
            }
            
            // The path-loaded subscription stays in place until OnDestroy, so the next path load
            // can subscribe again.
            DbixApplication.Instance.ExitPlayerEvent -= OnExitPlayerEvent;

            Cleanup();
        }

        private void OnDestroy()
        {
            // The application singleton may already be gone during teardown, so it is checked
            // before unsubscribing.
            if (DbixApplication.Instance)
            {
                DbixApplication.Instance.PathLoadedEvent -= OnPathLoadedEvent;
            }
        }

        private void OnOpenBagStartedEvent(StepInfo stepInfo)
        {
            if (OnDemandRenderingController.Instance)
            {
                OnDemandRenderingController.Instance.StartOnDemandRendering(false);
            }
            
            _bagTransform = bagObject.transform;
            
            // Resets the bag to a fixed depth in front of the camera, so a bag moved aside earlier
            // does not start offset.
            var bagDistance = Utils.IsTablet() ? bagDistanceTablet : bagDistancePhone;
            _bagTransform.localPosition = new Vector3(0f, 0f, bagDistance);
            
            // Loose bricks exist only when BrickBag built clones on the first step, so later bags
            // open without the loose-brick stage.
            _repositionBag = _brickBag.LooseSceneBricks.Count > 0;
            
            _brickBag.WillShowLooseBricks = _repositionBag;
            
            _plusSignText.color = Color.clear;
        }

        private void InstantiateLooseBrickImage()
        {
            LooseBrickImage looseBrickImage = Instantiate(looseBrickImagePrefab, looseBricksPanel).GetComponent<LooseBrickImage>();
            _looseBrickImageList.Add(looseBrickImage);
        }

        /// <summary>
        /// Builds all image slots first, then waits a frame, then renders each brick alone into its
        /// slot. The second pass must walk the dictionary in the same order and with the same
        /// branching as the first, so that index i lines up with the slot created for it.
        /// </summary>
        private IEnumerator TakeBricksScreenshots()
        {
            ScreenshotCamera.Instance.SetBehaviour(new LooseBrickScreenshotBehaviour());
            
            foreach (var brickCountPair in _brickBag.LooseSceneBricks)
            {
                // In this mode, a brick with count 3 gets three slots, each rendered separately;
                // otherwise it gets one slot that receives the count.
                if (DbixApplication.Instance.IsFourPlusSku()) 
                {
                    for (int j = 0; j < brickCountPair.Value; j++) // repeat creating the images for how many of that brick there are
                    {
                        InstantiateLooseBrickImage(); 
                    }
                }
                else
                {
                    InstantiateLooseBrickImage();
                }
                
            }
            
            // One frame passes before RectTransform sizes are read in SetupLooseBrickImage.
            yield return null;
            
            foreach (var brickCountPair in _brickBag.LooseSceneBricks)
            {
                // Every loose brick is hidden first, so each snapshot shows only the brick that
                // SetupLooseBrickImage enables.
                brickCountPair.Key.gameObject.SetActive(false);
            }

            var i = 0;
            foreach (var brickCountPair in _brickBag.LooseSceneBricks)
            {
                if (DbixApplication.Instance.IsFourPlusSku()) 
                {
                    for (int j = 0; j < brickCountPair.Value; j++) // repeat screenshot for how many of that brick there are 
                    {
                        SetupLooseBrickImage(i++, brickCountPair); 
                    }
                }
                else
                {
                    SetupLooseBrickImage(i++, brickCountPair);
                }
            }
        }
        
        /// <summary>
        /// Snapshot size follows the slot rect; for a 200×100 slot, the aspect passed is 2.
        /// </summary>
        private void SetupLooseBrickImage(int index, KeyValuePair<SceneBrick, int> brickCountPair)
        {
            var imageRect = _looseBrickImageList[index].GetComponent<RectTransform>().rect;
            int width = (int)imageRect.width;
            int height = (int)imageRect.height;
            
            brickCountPair.Key.gameObject.SetActive(true);
            var backgroundColor = DbixApplication.Instance.DbixUI.EopManager.GetBackgroundImage();
            var backgroundColorValue = backgroundColor.color;
            // Each channel is under 0.01, so only near-black colours are replaced.
            if (backgroundColorValue.r < 0.01f && backgroundColorValue.g < 0.01f && backgroundColorValue.b < 0.01f) 
            {
                // If color is almost black, we use the background color from the settings asset instead since it will look better
                backgroundColorValue = DbixApplication.Instance.DbixUI.EopManager.FranchiseData.GetEopBackgroundColor();
            }
            // Zero alpha is set on the overlay colour handed to the snapshot's background data.
            backgroundColorValue.a = 0;
            RenderTexture brickScreenshot = ScreenshotCamera.Instance.TakeSnapshot(null, brickCountPair.Key.transform, (float)width / (float)height, new BackgroundData{overlayColor = backgroundColorValue});
            _looseBrickImageList[index].SetBrickImage(brickScreenshot, brickCountPair.Value, width, height);
            // The brick is hidden again so it does not appear in the next brick's snapshot.
            brickCountPair.Key.gameObject.SetActive(false);
        }

        private void OnOpenBagFinishedEvent()
        {
            OnDemandRenderingController.Instance?.StartOnDemandRendering(true);
            Cleanup();
        }

        private void Cleanup()
        {
            // Position and canvas are only touched when the loose-brick layout was used, since
            // _bagOriginalPosition is set only by PositionBag.
            if (_repositionBag) 
            {
                if (bagObject)
                {
                    bagObject.transform.position = _bagOriginalPosition;
                }
                if (looseBricksCanvas)
                {
                    looseBricksCanvas.gameObject.SetActive(false);
                }
            }

            // Runs in every case, so slots never carry over between bags.
            for (int i = 0; i < _looseBrickImageList.Count; i++)
            {
                Destroy(_looseBrickImageList[i].gameObject);
            }
            _looseBrickImageList.Clear();
        }
        
        /// <summary>
        /// Works out how far the bag must shift so it lands at the chosen screen fraction under the
        /// final zoom. The camera's rotation and size are set temporarily to compute this, then
        /// restored. Example: a 2000-pixel-wide phone screen at 0.15 gives 300 px. That pixel on
        /// the bottom edge is turned into world space at the bag's distance. The bag's x is then
        /// shifted so it lands on that world x.
        /// </summary>
        private void PositionBag()
        {
            Transform stepCamTransform = stepCamera.transform;
            Quaternion originalCameraRotation = stepCamTransform.rotation;
            
            _bagOriginalPosition = _bagTransform.position;
            
            stepCamTransform.rotation = Quaternion.identity;
            var bagSreenPos = UnityEngine.Screen.width * (Utils.IsTablet() ? looseBrickBagScreenPosPercentageTablet : looseBrickBagScreenPosPercentagePhone);
            
            var offsetToSetStaticWorldDistance = stepCamTransform.position;
            var originalX = _bagTransform.position.x;
            var originalOrto = stepCamera.orthographicSize;
            stepCamera.orthographicSize = looseBrickOrtoSize;
            var offsetWorldPos = stepCamera.ScreenToWorldPoint(new Vector3(bagSreenPos, 0f, (offsetToSetStaticWorldDistance - _bagOriginalPosition).magnitude));
            stepCamera.orthographicSize = originalOrto; 
            _offsetBagPosition = new Vector3(originalX - offsetWorldPos.x, 0f, 0f); 
            
            // Taken before anything moves, so MoveBagBack returns the bag to its open-bag spot.
            _bagTargetPosition = _bagTransform.localPosition;
            
            stepCamTransform.rotation = originalCameraRotation; 
            
            StartCoroutine(ShowLooseBricks(_offsetBagPosition));
        }
        
        private IEnumerator ShowLooseBricks(UnityEngine.Vector3 offset)
        {
            float t = 0;
            Vector3 targetPosition = _bagTransform.position - offset;
            float targetOrtoSize = looseBrickOrtoSize; 
            Coroutine moveBrickPanel = null;
            
            // The panel starts one screen width to the right. MoveLooseBrickPanel then slides it
            // left by exactly that width.
            looseBricksPanel.anchoredPosition = new Vector2(UnityEngine.Screen.width, 0f);
            
            var plusSignXPosition = targetPositionScreenPercentageTablet;
            
            if (!Utils.IsTablet())
            {
                plusSignXPosition = targetPositionScreenPercentagePhone;
            }
            // Converts the screen fraction into an offset from the middle of the screen; for
            // example, 0.3 of 2000 px gives 600 − 1000 = −400.
            plusSignRectTransform.anchoredPosition = new Vector2(UnityEngine.Screen.width * plusSignXPosition - UnityEngine.Screen.width * 0.5f, plusSignRectTransform.anchoredPosition.y);

            // The size before zooming is stored for MoveBagBack, not the loose-brick size.
            _cameraTargetOrtoSize = stepCamera.orthographicSize;
            
            while (t < bagMoveTime)
            {
                _bagTransform.position = Vector3.Lerp(_bagTransform.position, targetPosition, t / bagMoveTime);
                stepCamera.orthographicSize = Mathf.Lerp(stepCamera.orthographicSize, targetOrtoSize, t / bagMoveTime);
                t += Time.deltaTime; 
                
                // The null check starts the panel slide only once, after looseBrickShowPanelTime
                // has passed.
                if (t > looseBrickShowPanelTime && moveBrickPanel == null)
                {
                    moveBrickPanel = StartCoroutine(MoveLooseBrickPanel());
                }
                
                yield return null;
            }

            // The eased lerp may not reach the targets within bagMoveTime, so the final values are
            // snapped here.
            stepCamera.orthographicSize = targetOrtoSize;
            _bagTransform.position = targetPosition;
        }

        private IEnumerator MoveLooseBrickPanel()
        {
            float t = 0;

            Vector2 targetPosition = looseBricksPanel.anchoredPosition - new Vector2(UnityEngine.Screen.width, 0);

            while (t < bagMoveTime * 0.5f)
            {
                looseBricksPanel.anchoredPosition =
                    Vector2.Lerp(looseBricksPanel.anchoredPosition, targetPosition, t / (bagMoveTime * 0.5f));
                // The plus sign fades from clear up to 75% opacity black over the same
                // half-duration.
                _plusSignText.color = new Color(0, 0, 0, t / (bagMoveTime * 0.5f) * 0.75f);
                t += Time.deltaTime;
                yield return null;
            }
        }
    }
}
