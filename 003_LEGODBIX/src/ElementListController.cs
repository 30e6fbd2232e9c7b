/*
 * Shows a model's bricks as 3D previews stacked in columns, each labelled with how many times it
 * occurs. SetBricks must run first: it stores the bricks, notes whether the sku and submodel match
 * the previous call, wires the back button and resolves a BrickDraft per brick through BrickStore.
 * ShowList then places the camera, waits a frame, counts bricks by UniqueEOPTag, creates one
 * SceneBrick per counted tag, scales oversized ones and lays them out grouped by surface color
 * before sizing the scroller. Dispose hides the UI, destroys the created bricks and clears the
 * maps.
 */
namespace LEGO.DBIX
{
    using UnityEngine;
    using UnityEngine.UI;
    using System.Collections;
    using System.Collections.Generic;
    using LEGO.ModelSDK.Model;
    using LEGO.ModelSDK;
    using LEGO.DBILib;
    using LEGO.ModelSDK.Storage;
    using LEGO.ModelSDK.Providers;
    using System;
    using System.Linq;

    public class ElementListController : MonoBehaviour
    {
        [SerializeField]
        private RenderingCamera renderingCamera;

        [SerializeField]
        private Transform root;

        [SerializeField]
        private Button backButton;

        [SerializeField]
        private GameObject elementInfoPrefab;

        /// <summary>
        /// Viewport fraction used both for the camera offset in SetupCameraPositionAndRotation and
        /// as the list's left edge when the scroll width is computed.
        /// </summary>
        [SerializeField]
        private float margin = 0.05f;

        /// <summary>
        /// Starting width of a column; it grows when a wider brick is placed and resets to this
        /// value at each column break.
        /// </summary>
        [SerializeField]
        private float minColumnWidth = 10;

        [SerializeField]
        private float ySpacer = 1.0f;

        [SerializeField]
        private float columnSpacer = 1.0f;

        /// <summary>
        /// A color group with at least this many bricks ends its column. Example: with 5, a group
        /// of 6 bricks forces a new column, while a group of 3 lets the next group continue below
        /// it.
        /// </summary>
        [SerializeField]
        private int colorBrickCountThreshold = 5;

        [SerializeField]
        private Material backgroundMaterial;

        [SerializeField]
        private MeshRenderer backgroundRenderer;
        
        [SerializeField]
        private UI.FranchiseData franchiseData;

        [SerializeField]
        private RectTransform scrollBarRect;

        private List<Brick> _bricks;

        private CanvasGroup _canvasGroup;

        private ElementListScroller _listScroller;

        /// <summary>
        /// Filled by CreateBricksMap; a sticker brick without a cached draft gets no entry and is
        /// skipped by CreateBricks.
        /// </summary>
        private Dictionary<Brick, BrickDraft> _brickDraftMap = new Dictionary<Brick, BrickDraft>();

        /// <summary>
        /// One SceneBrick per counted tag, keyed by the brick CountUniqueBricks kept for it;
        /// PositionBricks lays out from this map and Dispose destroys its objects.
        /// </summary>
        private Dictionary<Brick, SceneBrick> _sceneBrickMap = new Dictionary<Brick, SceneBrick>();

        private Vector3 _lastUsedPosition = Vector3.zero;

        /// <summary>
        /// Tilt in degrees, used for the camera rotation, the brick turn and the projected height
        /// in sorting.
        /// </summary>
        private float _cameraAngle = 31;

        private string _skuSubmodelId;
        /// <summary>
        /// Together with _cameraConfigured, lets the camera setup be skipped when the same sku and
        /// submodel is shown again.
        /// </summary>
        private bool _sameSkuSubmodel;
        private bool _cameraConfigured;

        void Awake()
        {
            // A new material is built from the shader and copied properties, so the franchise tint
            // does not change backgroundMaterial itself.
            Material mat = new Material(backgroundMaterial.shader);
            mat.CopyPropertiesFromMaterial(backgroundMaterial);
            mat.color = franchiseData.GetEopBackgroundColor();
            backgroundRenderer.material = mat;

            // The light starts off; SetBricks turns it on and Dispose turns it off again.
            DeactivateCameraLightAndBackground();
        }


        public void SetBricks(string skuId, string submodel, List<Brick> bricks, DBIX.Providers.DbixAssetProvider provider)
        {
            ActivateCameraLightAndBackground();

            _bricks = bricks;

            // Compared with the id from the previous call; on the first call the stored id is
            // null, so the result is false and the camera is configured.
            string newSkuSubmodelId = skuId + submodel;
            _sameSkuSubmodel = newSkuSubmodelId.Equals(_skuSubmodelId);
            _skuSubmodelId = newSkuSubmodelId;

            // Clearing first leaves exactly one BackToPaths handler however often SetBricks is
            // called.
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(BackToPaths);

            // _canvasGroup and _listScroller are set only here, so ShowList and Dispose depend on
            // SetBricks having run.
            _canvasGroup = backButton.GetComponentInParent<CanvasGroup>();

            _listScroller = GetComponent<ElementListScroller>();

            // must be called after the camera light has been activated (to get the brick's preview materials too bright)
            CreateBricksMap(provider);
        }

        private void ActivateCameraLightAndBackground()
        {
            renderingCamera.DefaultLight.gameObject.SetActive(true);
        }

        private void DeactivateCameraLightAndBackground()
        {
            renderingCamera.DefaultLight.gameObject.SetActive(false);
        }

        private void SetupCameraPositionAndRotation()
        {
            // Shows the overlay UI and makes it clickable, the reverse of the hiding done in
            // Dispose.
            _canvasGroup.alpha = 1;
            _canvasGroup.interactable = true;
            _canvasGroup.blocksRaycasts = true;

            renderingCamera.GetComponent<ElementListRenderingCamera>().enabled = true;

            renderingCamera.overlayColor = franchiseData.GetEopBackgroundColor();

            // Repositions on the first show or when a different sku and submodel is loaded;
            // otherwise the earlier pose is kept.
            if (!_sameSkuSubmodel || !_cameraConfigured)
            {
                Camera camera = renderingCamera.GetComponent<Camera>();
                renderingCamera.transform.position = Vector3.zero;
                renderingCamera.transform.rotation = Quaternion.identity;

                int distance = 100;

                // Height reached 100 units out along the tilt: 100 * tan(31°) ≈ 60.1.
                float half = distance * Mathf.Tan(_cameraAngle * Mathf.Deg2Rad);
                // Viewport points are read at the reset pose; the x shift is the world width from
                // viewport x = margin to the centre, and the y position is half minus the height
                // from viewport y = margin to the centre.
                Vector3 v1 = camera.ViewportToWorldPoint(new Vector3(0, margin, 0));
                Vector3 v2 = camera.ViewportToWorldPoint(new Vector3(0, 0.5f, 0));
                Vector3 h1 = camera.ViewportToWorldPoint(new Vector3(margin, 0, 0));
                Vector3 h2 = camera.ViewportToWorldPoint(new Vector3(0.5f, 0, 0));

                float prevX = renderingCamera.transform.position.x;

                renderingCamera.transform.position = new Vector3(prevX + (h2.x - h1.x), half - (v2.y - v1.y), -distance);
                // Rotating about the world x axis after the move changes only the orientation, not
                // the position just set.
                renderingCamera.transform.Rotate(Vector3.right, _cameraAngle, Space.World);

                _cameraConfigured = true;
            }
        }

        private void BackToPaths()
        {
            DbixApplication.Instance.AudioManager.PlayGenericClickSound(false);

            // Dispose runs before ReturnToPaths, so the light, UI and created bricks are torn down
            // before the paths screen is shown.
            Dispose();

            DbixApplication.Instance.DbixUI.ReturnToPaths();
        }

        private void CreateBricksMap(DBIX.Providers.DbixAssetProvider provider)
        {
            for (int i = 0; i < _bricks.Count; i++)
            {
                var brick = _bricks[i];
                BrickDraft brickDraft;

                // Bricks with the same ResourceTag share one BrickDraft from BrickStore within
                // this call.
                string tag = brick.ResourceTag();
                if (!BrickStore.GetBrickDraft(tag, out brickDraft))
                {
                    // A sticker brick with no cached draft gets neither a new draft nor a map
                    // entry.
                    if (brick.IsStickerBrick()) { 
                        continue; 
                    }

                    brickDraft = new BrickDraft(provider, brick);

                    BrickStore.AddBrickDraft(tag, brickDraft);
                }

                _brickDraftMap[brick] = brickDraft;

            }
            // Drafts made here stay reachable through _brickDraftMap after the store is emptied,
            // and the next call starts from an empty store.
            BrickStore.ClearStore();
        }

        public List<BrickDraft> GetDistinctBrickDrafts()
        {
            // Several bricks can share one draft, so Distinct returns each draft once.
            return _brickDraftMap.Values.Distinct().ToList();
        }

        public void ShowList()
        {
            StartCoroutine(ShowListCoroutine());
        }

        private IEnumerator ShowListCoroutine()
        {
            SetupCameraPositionAndRotation();

            // wait until materials has been loaded
            yield return new WaitForEndOfFrame();

            // Each entry holds the last brick seen with that tag and how many bricks share the
            // tag.
            Dictionary<string, Tuple<Brick, int>> uniqueBricks = CountUniqueBricks(_bricks);
            CreateBricks(uniqueBricks);
            yield return PositionBricks(uniqueBricks);
        }

        /// <summary>
        /// Returns false as soon as one Setup fails, leaving the remaining tags without a
        /// SceneBrick; ShowListCoroutine ignores the result and lays out what was created.
        /// </summary>
        private bool CreateBricks(Dictionary<string, Tuple<Brick, int>> uniqueBricks)
        {
            int id = 0;
            for (int i = 0; i < uniqueBricks.Values.Count; i++)
            {
                var brickAndCount = uniqueBricks.Values.ElementAt(i);

                Brick brick = brickAndCount.Item1;

                BrickDraft brickDraft;
                if (_brickDraftMap.TryGetValue(brick, out brickDraft))
                {
                    // id advances only for created bricks, so names stay distinct even when design
                    // ids repeat.
                    GameObject newBrickGO = new GameObject(brick.Design.Id.ToString() + "-" + id);

                    CompoundEntityTracker.Instance.Register(newBrickGO, brickDraft, true);
                    id++;

                    SceneBrick sceneBrick = newBrickGO.AddComponent<SceneBrick>();

                    // Dictionary.Add throws on a key already present, so Dispose must clear the
                    // map before ShowList runs again.
                    _sceneBrickMap.Add(brick, sceneBrick);

                    bool result = sceneBrick.Setup(brickDraft, brick, DbixApplication.Instance.DbixAppConfig.UseBrickFirstPartTransformation, false, false);
                    if (result == false) return false;

                    sceneBrick.transform.SetParent(root, true);

                    sceneBrick.transform.position = Vector3.zero;
                    // Each brick starts at the origin turned 180 - 31 = 149 degrees about world
                    // up, and its bounds are measured in that pose.
                    sceneBrick.transform.Rotate(Vector3.up, 180 - _cameraAngle, Space.World);

                    sceneBrick.CalculateVerticesBounds();

                    Bounds b = sceneBrick.GetBrickBounds();

                    // Cap of two thirds of the screen per axis; on 1920x1080 that is 1280 by 720
                    // pixels.
                    float coverage = 2.0f / 3.0f;

                    Vector3 bbMinWorldPosition = renderingCamera.GetComponent<Camera>().WorldToScreenPoint(b.min);
                    Vector3 bbMaxWorldPosition = renderingCamera.GetComponent<Camera>().WorldToScreenPoint(b.max);

                    Vector2 screenSizeAnglePerspective = new Vector2(
                        Mathf.Abs(bbMinWorldPosition.x - bbMaxWorldPosition.x),
                        Mathf.Abs(bbMinWorldPosition.y - bbMaxWorldPosition.y));

                    float maxWidth = Screen.width * coverage;
                    float maxHeight = Screen.height * coverage;

                    // Width case, taken when the brick is too wide and its height fits or
                    // overshoots by less. Example: 1600x800 on 1920x1080 overshoots by 320 and 80,
                    // so scale = 1280/1600 = 0.8 and the height becomes 640; continue skips the
                    // height check.
                    if (screenSizeAnglePerspective.x > maxWidth && (screenSizeAnglePerspective.y < maxHeight || (screenSizeAnglePerspective.y - maxHeight) < (screenSizeAnglePerspective.x - maxWidth)))
                    {
                        float scale = maxWidth / screenSizeAnglePerspective.x;
                        sceneBrick.transform.localScale = new Vector3(scale, scale, scale);
                        sceneBrick.CalculateVerticesBounds();
                        continue;
                    }

                    // Height case. Example: 1000x900 on 1920x1080 gives scale 720/900 = 0.8,
                    // applied uniformly to keep proportions.
                    if (screenSizeAnglePerspective.y > maxHeight)
                    {
                        float scale = maxHeight / screenSizeAnglePerspective.y;
                        sceneBrick.transform.localScale = new Vector3(scale, scale, scale);
                        sceneBrick.CalculateVerticesBounds();
                    }

                }
                else
                {
                    // Sticker bricks are expected to lack drafts, so only other bricks log a
                    // warning.
                    if (!brick.IsStickerBrick())
                    {
                        LEGOLogger.LogWarning("Could not locate brick draft '{0}' in cache. This should never happen", brick.Design.Id.ToString());
                    }
                }
            }

            return true;
        }

        private IEnumerator PositionBricks(Dictionary<string, Tuple<Brick, int>> uniqueBricks)
        {
            Vector3 nextPosition = Vector3.zero;
            Vector3 startPosition = Vector3.zero;

            float maxWidthOnColumn = minColumnWidth;

            // A brick's height as seen by the tilted camera is size.y * cos + size.z * sin, about
            // 0.857 and 0.515 at 31 degrees. Bricks are sorted by it ascending, grouped by the
            // color of the first part's first surface with that order kept inside each group, and
            // the largest groups come first.
            float cameraAngleSinus = Mathf.Sin(Mathf.Deg2Rad * _cameraAngle);
            float cameraAngleCosinus = Mathf.Cos(Mathf.Deg2Rad * _cameraAngle);

            // order brick by their projected height
            var groups = from pair in _sceneBrickMap
                         orderby pair.Value.GetBrickBounds().size.y * cameraAngleCosinus + pair.Value.GetBrickBounds().size.z * cameraAngleSinus
                         group pair by pair.Value.Brick.Parts[0].Surfaces[0].ColorId into newGroup
                         orderby newGroup.ToList().Count descending
                         select newGroup;

            // keep track of column width
            List<KeyValuePair<Brick, SceneBrick>> list = null;

            // Right edge reached in the current column; it resets with each new column, so at the
            // end it is the last column's edge and sets the scroll range.
            float lastMaxBoundX = 0.0f;
            float columnStartBoundX = 0.0f;

            foreach (var group in groups)
            {
                list = group.ToList();

                foreach (var pair in list)
                {
                    Brick brick = pair.Key;
                    SceneBrick brickElement = pair.Value;

                    if (brickElement == null) continue;

                    // A changed start x means a column break happened, so edge tracking restarts.
                    if (startPosition.x != columnStartBoundX)
                    {
                        columnStartBoundX = startPosition.x;
                        lastMaxBoundX = 0.0f;
                    }
                    Bounds bounds = brickElement.GetBrickBounds();

                    Vector3 lastPosition = brickElement.transform.position;

                    // Places the brick so its bounds' left and top meet the start point. Example
                    // with the brick at the origin: bounds y from -1 to 3 and start y -12 give y =
                    // -12 + 1 - 4 = -15, moving the bounds to -16..-12.
                    nextPosition.x = startPosition.x + brickElement.transform.position.x - bounds.min.x;
                    nextPosition.y = startPosition.y                      - bounds.min.y - bounds.size.y;
                    nextPosition.z = startPosition.z                      - bounds.min.z - bounds.size.z;

                    brickElement.TranslateTo(nextPosition);

                    brickElement.transform.position = nextPosition;

                    bounds = brickElement.GetBrickBounds();

                    // When the brick's bottom, less ySpacer, is on screen below the top of the
                    // scroll bar, the column is full: the start moves right by the widest brick
                    // plus columnSpacer and the brick is replaced at that column's top.
                    if (renderingCamera.GetComponent<Camera>().WorldToScreenPoint(bounds.min - new Vector3(0, ySpacer, 0)).y < scrollBarRect.position.y + scrollBarRect.offsetMax.y)
                    {
                        startPosition.Set(startPosition.x + maxWidthOnColumn + columnSpacer, 0, 0);
                        maxWidthOnColumn = minColumnWidth;

                        // move brick back from the bottom border to its original position
                        brickElement.TranslateTo(lastPosition);

                        bounds = brickElement.GetBrickBounds();

                        // move brick to the top left on the next column
                        nextPosition.x = startPosition.x + brickElement.transform.position.x - bounds.min.x;
                        nextPosition.y = startPosition.y - bounds.min.y - bounds.size.y;
                        nextPosition.z = startPosition.z - bounds.min.z - bounds.size.z;
                        brickElement.TranslateTo(nextPosition);

                        bounds = brickElement.GetBrickBounds();
                    }

                    // Column width tracks the widest brick so the next column clears it.
                    if (bounds.size.x > maxWidthOnColumn)
                    {
                        maxWidthOnColumn = bounds.size.x;
                    }

                    // The label count comes from the tag entry, not from the single SceneBrick
                    // shown for the tag.
                    int brickCount = uniqueBricks[brick.UniqueEOPTag()].Item2;

                    AddElementInfo(brickElement, bounds, brickCount);

                    bounds = brickElement.GetBrickBounds();

                    // Bounds are read again after adding the label. Example: height 4, depth 2,
                    // ySpacer 1 move the start from (0,-12,0) to (0,-17,-2).
                    startPosition -= new Vector3(0, bounds.size.y + ySpacer, bounds.size.z);

                    if (bounds.max.x > lastMaxBoundX)
                    {
                        lastMaxBoundX = bounds.max.x;
                    }
                }

                // at the end of a color group, go to the next column.
                if (list.Count >= colorBrickCountThreshold)
                {
                    // This break uses the same step as an overflow break, even if room remains in
                    // the column.
                    startPosition.Set(startPosition.x + maxWidthOnColumn + columnSpacer, 0, 0);
                    maxWidthOnColumn = minColumnWidth;
                }
            }

            Camera camera = renderingCamera.GetComponent<Camera>();
            // Visible list width is the world distance from the left margin to the viewport
            // centre. Example: width 40 and lastMaxBoundX 100 give Setup 40 and 100 - 40 = 60.
            float startX = camera.ViewportToWorldPoint(new Vector3(margin, 0, 0)).x;
            float endX   = camera.ViewportToWorldPoint(new Vector3(0.5f, 0, 0)).x;

            _listScroller.Setup(endX - startX, lastMaxBoundX - (endX - startX), renderingCamera.transform);

            yield return new WaitForEndOfFrame();
        }

        private ElementInfo AddElementInfo(SceneBrick sceneBrick, Bounds sceneBrickBounds, int count)
        {
            // Parented to the brick with its world position kept, so the label follows the brick's
            // GameObject.
            GameObject elementInfoGo = Instantiate(elementInfoPrefab, sceneBrick.transform, true);
            ElementInfo elementInfo = elementInfoGo.GetComponent<ElementInfo>();

            elementInfo.Set(string.Format("{0}x", count), sceneBrick.Brick.ItemNos);
            elementInfo.transform.position = sceneBrickBounds.min;

            return elementInfo;
        }

        /// <returns>a dictionary with {unique brick id, brick & count}</returns>
        public static Dictionary<string, Tuple<Brick, int>> CountUniqueBricks(List<Brick> bricks)
        {
            Dictionary<string, Tuple<Brick, int>> uniqueBricks = new Dictionary<string, Tuple<Brick, int>>();

            foreach (var brick in bricks)
            {
                string id = brick.UniqueEOPTag();

                // A repeat tag replaces the stored brick with the current one and adds one.
                // Example: three bricks tagged A give (third brick, 3); an empty list gives an
                // empty dictionary.
                if (!uniqueBricks.ContainsKey(id))
                {
                    uniqueBricks[id] = new Tuple<Brick, int>(brick, 1);
                }
                else
                {
                    uniqueBricks[id] = new Tuple<Brick, int>(brick, uniqueBricks[id].Item2 + 1);
                }
            }

            return uniqueBricks;
        }

        public void Dispose()
        {
            DeactivateCameraLightAndBackground();
            renderingCamera.GetComponent<ElementListRenderingCamera>().enabled = false;

            backButton.onClick.RemoveAllListeners();

            // hide UI
            _canvasGroup.alpha = 0;
            _canvasGroup.interactable = false;
            _canvasGroup.blocksRaycasts = false;

            _listScroller.Clear();

            // _bricks is the list passed to SetBricks, so this also empties the caller's list.
            _bricks.Clear();
            _brickDraftMap.Clear();

            foreach (var pair in _sceneBrickMap)
            {
                // Each created SceneBrick object is destroyed before the map itself is cleared.
                GameObjectExtensions.LEGODestroy(pair.Value.gameObject);
            }

            _sceneBrickMap.Clear();
        }


    }

}
