/*
 * Shows one scene brick on its own in a rotatable view. Setup moves the SceneBrick under
 * brickParent, gives it a fixed orientation (and for small stickers a larger scale), sets render
 * layers, and sizes a box collider that starts disabled. Initialize must come after Setup: it
 * records the pivot's starting rotation and listens for fullscreen and small events. While
 * fullscreen, a touch that hits this brick's collider subscribes Rotate to swipes, which turns the
 * pivot. Touch exit unsubscribes and reports the rotation once. CleanUp destroys the scene brick
 * and drops every subscription so the object can be set up again.
 */
using System.Collections;
using System.Collections.Generic;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Model;
using UnityEngine;
using LayerMask = UnityEngine.LayerMask;
using Mathf = UnityEngine.Mathf;
using Object = System.Object;
using Quaternion = UnityEngine.Quaternion;
using RaycastHit = UnityEngine.RaycastHit;
using Renderer = UnityEngine.Renderer;
using Vector3 = UnityEngine.Vector3;

namespace LEGO.DBIX.UI.EOP
{
    public class EopBrick : MonoBehaviour
    {
        #region Public properties

        /// <summary>
        /// Assigned in Setup; most members dereference it, so Setup has to run before anything
        /// else.
        /// </summary>
        public SceneBrick SceneBrick { get; private set; }

        /// <summary>
        /// Cached world bounds, refreshed only by SetCollider and CalculateBounds, not on read.
        /// </summary>
        public Bounds Bounds
        {
            get { return _bounds; }
        }

        public bool IsStickerBrick
        {
            get { return SceneBrick.IsStickerBrick; }
        }
        
        /// <summary>
        /// The counter passed to Setup, stored unchanged.
        /// </summary>
        public int Count { get; private set; }

        #endregion

        #region Private Fields

        /// <summary>
        /// Degrees about local up applied to brickParent for non-sticker bricks in SetRotation.
        /// </summary>
        [SerializeField] private float brickVerticalAngle = 150;
        
        /// <summary>
        /// Carries the user's swipe rotation and is what ResetRotation restores.
        /// </summary>
        [SerializeField] private Transform pivot;
        /// <summary>
        /// Carries the fixed presentation rotation and scale; the SceneBrick becomes its child.
        /// </summary>
        [SerializeField] private Transform brickParent;
        [SerializeField] private BoxCollider boxCollider;
        /// <summary>
        /// Sampled once per axis with the bounds size; its key count is the upper clamp for the
        /// sample point.
        /// </summary>
        [SerializeField] private AnimationCurve colliderMultiplierCurve;
        [SerializeField] private Material stickerEopMaterial;
        
        /// <summary>
        /// Captured in Initialize as the target for ResetRotation.
        /// </summary>
        private Quaternion _initialRotation;
        /// <summary>
        /// Non-null while a reset animation runs, which blocks starting a second one.
        /// </summary>
        private Coroutine _rotationCoroutine;

        private EopCamera _eopCamera;

        /// <summary>
        /// Degrees of rotation per unit of swipe delta.
        /// </summary>
        private const float _orbitSensitivity = 50;

        private Bounds _bounds;

        /// <summary>
        /// Set by Rotate and cleared in the touch-exit handler after the finished message is sent.
        /// </summary>
        private bool _brickIsRotated;

        #endregion

        #region Public methods

        #region Setup and cleanup

        public void Setup(SceneBrick brick, EopCamera camera, int brickCounter)
        {
            _brickIsRotated = false;
            
            // The object may be reused after CleanUp, and SetRotation rotates relatively, so
            // without this reset the rotations would pile up on each Setup.
            pivot.localPosition = Vector3.zero;
            pivot.localRotation = Quaternion.identity;
            brickParent.localPosition = Vector3.zero;
            brickParent.localRotation = Quaternion.identity;

            SceneBrick = brick;
            _eopCamera = camera;

            // brickParent is oriented before the brick is attached, so the offset below is applied
            // inside the rotated frame.
            SetRotation();

            SceneBrick.CalculateBounds(true);
            // Centring this object on the brick makes the pivot, at local zero, turn the brick
            // about its own centre.
            transform.position = SceneBrick.GetBrickBounds().center;

            // The offset is measured in world space but set as a local position under the rotated
            // brickParent. The brick therefore keeps its distance from the centre while
            // brickParent's rotation turns it.
            Vector3 offset = SceneBrick.transform.position - brickParent.position;
            SceneBrick.transform.SetParent(brickParent, false);
            SceneBrick.transform.localPosition = offset;

            // Bounds are in world space, so they are stale after the reparent.
            SceneBrick.CalculateBounds(true);
            
            // EOP and sticker brick have a different data structure. This compensates for that.
            if (SceneBrick.IsStickerBrick)
            {
                AssignStickerEopMaterial(SceneBrick.gameObject);

                // A sticker less than 1.5 units tall is enlarged by half on every axis, for
                // example 1.0 tall becomes 1.5.
                if (SceneBrick.GetBrickBounds().size.y < 1.5f)
                {
                    brickParent.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                    SceneBrick.CalculateBounds(true);
                }
            }
            
            SetLayers();
            // SetCollider recomputes the bounds itself, so the scale change above is reflected in
            // the collider.
            SetCollider();
            
            Count = brickCounter;
        }

        private void SetRotation()
        {
            if (SceneBrick.IsStickerBrick)
            {
                // Calculate the rotation to align the diecut face downwards and the brick facing the lego icon.
                StickerDraft draft = (StickerDraft)SceneBrick.Draft;
                string sheetId = draft.GetStickerSheetId();
                string stickerNumber = draft.StickerNumber;
                float rotation = 0.0f;
                // A stored local rotation is turned 180 degrees. Without one, the application's
                // diecut orientation delta is used as is.
                if (draft.GetLocalRotation(sheetId, stickerNumber, ref rotation))
                {
                    rotation += 180.0f;
                }
                else
                {
                    rotation = DbixApplication.Instance.GetStickerDiecutOrientationDelta(sheetId, stickerNumber);
                }

                // Tilts about local left by the complement of the camera angle, for example 60
                // degrees when CameraAngle is 30.
                brickParent.Rotate(Vector3.left, 90.0f - _eopCamera.CameraAngle);
                // Applied after the tilt in local space, so the spin happens about the already
                // tilted up axis.
                brickParent.Rotate(Vector3.up * rotation, Space.Self);
            }
            else
            {
                brickParent.Rotate(Vector3.up, brickVerticalAngle);
            }
        }

        /// <summary>
        /// The assignments overwrite one another in order: the whole hierarchy first, then renderer
        /// objects, then UI objects and the shell, so later steps win.
        /// </summary>
        private void SetLayers()
        {
            //Set all bricks layers to EOP Layer
            SetLayerRecursively(gameObject, (int)RenderingManager.EOP_LAYER);

            //Set all Opaque renderers to EOP Opaque Layer
            foreach (Renderer renderer in SceneBrick.Renderers)
            {
                // Only the renderer's own object changes, not its children.
                renderer.gameObject.layer = (int)RenderingManager.EOP_OPAQUE_LAYER;
            }

            //Set all transparent renderers to EOP Transparent Layer
            foreach (Renderer renderer in SceneBrick.TransparentRendererList)
            {
                renderer.gameObject.layer = (int)RenderingManager.EOP_TRANSPARENT_LAYER;
            }

            var rectTransforms = GetComponentsInChildren<RectTransform>();
            foreach (RectTransform rectTransform in rectTransforms)
            {
                SetLayerRecursively(rectTransform.gameObject, (int)RenderingManager.EOP_UI_LAYER);
            }

            //Set the shell to EOP_UI_LAYER so they are rendered as quickly as possible for interaction.
            if (SceneBrick.Brick.IsStickerBrick())
            {
                Transform shell = SceneBrick.transform.GetChild(0).Find("Shell");
                // A sticker without a child named Shell keeps the layers set above.
                if (shell != null)
                {
                    shell.gameObject.layer = (int)RenderingManager.EOP_UI_LAYER;
                }
            }
        }

        private void SetCollider()
        {
            SceneBrick.CalculateBounds(true);
            _bounds = SceneBrick.GetBrickBounds();

            // AnimationCurve.length is the number of keys. With 3 keys, an x extent of 5 is
            // sampled at 3.
            float length = colliderMultiplierCurve.length;

            Vector3 multiplier = new Vector3(
                colliderMultiplierCurve.Evaluate(Mathf.Clamp(_bounds.size.x, 0, length)),
                colliderMultiplierCurve.Evaluate(Mathf.Clamp(_bounds.size.y, 0, length)),
                colliderMultiplierCurve.Evaluate(Mathf.Clamp(_bounds.size.z, 0, length)));
            // A component-wise product: if the curve returned 1.5 for an x extent of 2, the
            // collider would be 3 wide on x.
            boxCollider.size = Vector3.Scale(_bounds.size, multiplier);

            boxCollider.gameObject.layer = LayerMask.NameToLayer("EopBoxCollider");

            // The collider starts off; EopBrickGroup.SetColliders switches it on for the whole
            // group.
            EnableCollider(false);
        }

        public void EnableCollider(bool enable)
        {
            boxCollider.enabled = enable;
        }

        public void CalculateBounds()
        {
            SceneBrick.CalculateBounds(true);

            _bounds = SceneBrick.GetBrickBounds();
        }

        #endregion

        #endregion

        #region Gestures

        #region Setup and cleanup

        public void Initialize()
        {
            // Reads SceneBrick, so Setup must already have run.
            CalculateBounds();

            _initialRotation = pivot.rotation;

            // Each call adds another subscription; CleanUp removes one.
            DbixApplication.Instance.DbixUI.EopManager.EOPFullscreenEvent += OnEOPFullscreenEvent;
            DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent += OnEOPSmallEvent;
        }

        private void OnEOPFullscreenEvent()
        {
            // Removing the touch handlers first keeps repeated fullscreen events from stacking
            // duplicate handlers.
            OnEOPSmallEvent();
            InputManager.Instance.AnyTouchEnterRecognized += OnAnyTouchEnter;
            InputManager.Instance.AnyTouchExitRecognized += OnAnyTouchExitRecognized;
        }

        private void OnEOPSmallEvent()
        {
            InputManager.Instance.AnyTouchEnterRecognized -= OnAnyTouchEnter;
            InputManager.Instance.AnyTouchExitRecognized -= OnAnyTouchExitRecognized;
        }
        
        private void OnAnyTouchEnter(InputManager.Zone zone, UnityEngine.Vector2 position)
        {
            // Raycasts against all layers and uses only the nearest hit, so a collider in front
            // hides this brick.
            if (!Physics.Raycast(_eopCamera.Camera.ScreenPointToRay(position), out RaycastHit hit))
            {
                return;
            }

            // Matches when the hit collider sits two levels below this object.
            if (hit.collider.transform.parent.transform.parent.gameObject == gameObject)
            {
                // Removing first means repeated touches never add Rotate twice. Sticker bricks are
                // never subscribed, so swipes do not turn them.
                RegisterGestures(false);
                if (!SceneBrick.Brick.IsStickerBrick())
                {
                    RegisterGestures(true);
                }
            }
        }
        
        private void OnAnyTouchExitRecognized(InputManager.Zone zone, UnityEngine.Vector2 position)
        {
            RegisterGestures(false);
            
            //Send the finished rotating message once
            if (_brickIsRotated)
            {
                _brickIsRotated = false;
                DbixMessageManager.Instance.SendMessage(
                    this, DbixMessages.MessageType.MSB_EOP_BRICK_FINISHED_ROTATING);
            }
        }

        /// <summary>
        /// Deactivating stops the object's coroutines, so the handle is cleared to let a later
        /// ResetRotation start a new one. Setup resets rotations and positions, so only the scales
        /// are restored here.
        /// </summary>
        public void CleanUp()
        {
            SceneBrick.gameObject.LEGODestroy();
            gameObject.SetActive(false);
            _rotationCoroutine = null;

            pivot.localScale = Vector3.one;
            brickParent.localScale = Vector3.one;

            DbixApplication.Instance.DbixUI.EopManager.EOPFullscreenEvent -= OnEOPFullscreenEvent;
            DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent -= OnEOPSmallEvent;
            
            InputManager.Instance.AnyTouchEnterRecognized -= OnAnyTouchEnter;
            InputManager.Instance.AnyTouchExitRecognized -= OnAnyTouchExitRecognized;

            RegisterGestures(false);
        }

        /// <summary>
        /// Each true call adds Rotate once more, so callers remove it first.
        /// </summary>
        private void RegisterGestures(bool register)
        {
            if (register)
            {
                InputManager.Instance.FullscreenSwipeGestureRecognized += Rotate;
            }
            else
            {
                InputManager.Instance.FullscreenSwipeGestureRecognized -= Rotate;
            }
        }

        #endregion

        private void Rotate(InputManager.Zone zone, UnityEngine.Vector3 delta)
        {
            // Swipes outside the EOP zone leave the brick untouched.
            if (!zone.HasFlag(InputManager.Zone.EOP))
            {
                return;
            }

            // Kept so that each axis step can be undone on its own when it tips the brick too far.
            Quaternion pivotRotation = pivot.rotation;

            // Yaw about world up, for example delta.x 0.1 gives -5 degrees.
            pivot.Rotate(Vector3.up, -delta.x * _orbitSensitivity, Space.World);
            // A step is rejected when the pivot's up would end 90 degrees or more from the
            // camera's up. This keeps the brick from being flipped over.
            if (Vector3.Angle(_eopCamera.transform.up, pivot.up) >= 90)
            {
                pivot.rotation = pivotRotation;
            }
            else
            {
                // The accepted yaw becomes the fallback, so a rejected pitch undoes only the
                // pitch.
                pivotRotation = pivot.rotation;
            }

            // Pitch about world right, for example delta.y 0.2 gives 10 degrees.
            pivot.Rotate(Vector3.right, delta.y * _orbitSensitivity, Space.World);
            if (Vector3.Angle(_eopCamera.transform.up, pivot.up) >= 90)
            {
                pivot.rotation = pivotRotation;
            }
            
            //We manually redraw the transparent objects so they don't blink during streaming
            _eopCamera.GetComponent<EopRenderingCamera>().SetDirty(false);
            _brickIsRotated = true;
        }

        #endregion

        #region Public methods

        public void ResetRotation(float duration = 0.4f)
        {
            // Coroutines cannot start on an inactive object, so the rotation is snapped instead.
            if (gameObject.activeInHierarchy)
            {
                // A request made while an animation runs is ignored, even if it has a different
                // duration.
                if (_rotationCoroutine == null)
                {
                    _rotationCoroutine = StartCoroutine(ResetAnimated(duration));
                }
            }
            else
            {
                pivot.rotation = _initialRotation;
            }
        }

        private IEnumerator ResetAnimated(float duration)
        {
            Quaternion startValue = pivot.rotation;
            Quaternion endValue = _initialRotation;

            float elapsedTime = 0;

            // The first frame uses t = 0, and the loop exits before t reaches 1. A duration of
            // zero or less skips the loop and snaps straight to the end value.
            while (elapsedTime < duration)
            {
                pivot.rotation = Quaternion.Lerp(startValue, endValue, elapsedTime / duration);
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            //Make sure it's exactly the endValue
            pivot.rotation = endValue;

            _rotationCoroutine = null;
        }

        #endregion

        #region Private methods

        private void AssignStickerEopMaterial(GameObject newBrickGO)
        {
            //Remove the original material from the opaque material list to save memory.
            Renderer renderer = newBrickGO.GetComponentInChildren<Renderer>();
            // Takes the first Renderer in the hierarchy, the object's own included, and decrements
            // its count by the cleaned material name.
            MaterialReferenceCounter.Decrement(renderer.sharedMaterial.CleanName());

            //Because the previously used 4bit diecut material has an incorrect shader, we need to use a
            //separate material that only sets the diecut texture and doesn't fill the down-arrow with white.
            //It also disables futher passes that render the diecut in black or white into the shape of
            //the arrow if the color index of the color grid isn't recognized.
            Material newMaterial = new Material(stickerEopMaterial.shader)
            {
                mainTexture = renderer.sharedMaterial.mainTexture,
            };

            renderer.material = newMaterial;
        }

        /// <summary>
        /// Depth-first over the whole subtree of obj.
        /// </summary>
        private void SetLayerRecursively(GameObject obj, int layer)
        {
            obj.layer = layer;
            for (int i = 0; i < obj.transform.childCount; ++i)
            {
                SetLayerRecursively(obj.transform.GetChild(i).gameObject, layer);
            }
        }

        /// <summary>
        /// Editor gizmo that recomputes the bounds on every draw and restores the previous gizmo
        /// colour afterwards.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (SceneBrick != null)
            {
                SceneBrick.CalculateBounds(true);
                Color color = Gizmos.color;
                Gizmos.color = Color.black;
                Gizmos.DrawWireCube(SceneBrick.GetBrickBounds().center, SceneBrick.GetBrickBounds().size);
                Gizmos.color = color;
            }
        }

        #endregion
    }
}
