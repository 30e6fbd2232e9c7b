/*
 * A screen button tied to one EopBrick, which reports that brick's projected center and size
 * through the EOP camera. On Start it scales itself to the screen height and registers with
 * ConflictingElementsController, and on destroy it unregisters. While enabled, it follows
 * EopManager's fullscreen and small events, becoming interactable only in fullscreen.
 * SetPayloadData must run before BrickCenter or BrickHeight is read, because both use the brick
 * and the canvas it supplies.
 */
namespace LEGO.DBIX.ConflictingElements
{
    using LEGO.DBIX.UI.EOP;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class ConflictingElementsButton : MonoBehaviour
    {
        /// <summary>
        /// Start multiplies the size by Screen.height over this height. For example, a 768-pixel
        /// screen halves a 2048x1536 layout.
        /// </summary>
        [SerializeField] private Vector2 referenceResolution = new Vector2(2048, 1536);
        [SerializeField] private Button    button;
        [SerializeField] private GameObject buttonContainer;
        [SerializeField] private GameObject checkMarkContainer;
        [SerializeField] private Animator   animator;

        private readonly int _animShowCheckmark = Animator.StringToHash("ShowCheckmark");
        
        private Canvas _canvas;
        
        public Vector3 BrickCenter
        {
            get
            {
                // Bounds are recalculated on every read, so a brick that has moved reports its
                // current center.
                Brick.CalculateBounds();
                return GetScreenCoordinates(Brick.Bounds.center);
            }
        }

        public EopBrick   Brick      { get; private set; }

        public float BrickHeight
        {
            get
            {
                Brick.CalculateBounds();
                var min    = GetViewportCoordinates(Brick.Bounds.min);
                var max    = GetViewportCoordinates(Brick.Bounds.max);
                var width  = Mathf.Abs(max.x - min.x);
                var height = Mathf.Abs(max.y - min.y);
                var aspect = (float)Screen.width / Screen.height;

                // With a positive aspect and height, this test reduces to width > height and the
                // assignment to width. So the larger viewport extent is returned: 0.3 wide by 0.2
                // tall gives 0.3.
                if (width * aspect / height > aspect)
                {
                    height = width * aspect / aspect;
                }

                return height;
            }
        }

        /// <summary>
        /// Converts viewport fractions into pixels measured from the canvas center and drops depth.
        /// For example, viewport (0.75, 0.5) on a 2048x1536 canvas gives (512, 0).
        /// </summary>
        private Vector3 GetScreenCoordinates(Vector3 position)
        {
            var pixelRect     = _canvas.pixelRect;
            var viewportPoint = GetViewportCoordinates(position);
            return new Vector3(pixelRect.width * viewportPoint.x - pixelRect.width * 0.5f, pixelRect.height * viewportPoint.y - pixelRect.height * 0.5f, 0f);
        }

        private Vector3 GetViewportCoordinates(Vector3 position)
        {
            return DbixApplication.Instance.DbixUI.EopManager.EopCamera.GetComponent<Camera>().WorldToViewportPoint(position);
        }

        private void Start()
        {
            GetComponent<RectTransform>().sizeDelta *= Screen.height / referenceResolution.y;
            ConflictingElementsController.Instance.Register(this);
        }

        /// <summary>
        /// Each enable resets the visuals to the button shown and the checkmark hidden and
        /// transparent, which undoes HideButton and ShowCheckmark.
        /// </summary>
        private void OnEnable()
        {
            buttonContainer.SetActive(true);
            buttonContainer.GetComponent<CanvasGroup>().alpha = 1;
            checkMarkContainer.SetActive(false);
            checkMarkContainer.GetComponent<CanvasGroup>().alpha = 0;
            RegisterEvents();
        }
        
        private void OnDisable()
        {
            UnregisterEvents();
        }
        
        /// <summary>
        /// Unsubscribing a handler that is already removed does nothing, so repeating the OnDisable
        /// step here is harmless. The controller call is skipped if no instance exists anymore.
        /// </summary>
        private void OnDestroy()
        {
            UnregisterEvents();
            RemoveAllListeners();
            
            if (ConflictingElementsController.Instance != null)
            {
                ConflictingElementsController.Instance.Unregister(this);
            }
        }

        private void Activate() => SetInteractable(true);

        private void Deactivate() => SetInteractable(false);

        /// <summary>
        /// Setting blocksRaycasts to false on all three groups lets clicks pass through to whatever
        /// lies beneath while the view is small.
        /// </summary>
        public void SetInteractable(bool interactable)
        {
            button.interactable = interactable;

            GetComponent<CanvasGroup>().interactable   = interactable;
            GetComponent<CanvasGroup>().blocksRaycasts = interactable;

            buttonContainer.GetComponent<CanvasGroup>().interactable = interactable;
            buttonContainer.GetComponent<CanvasGroup>().blocksRaycasts = interactable;

            checkMarkContainer.GetComponent<CanvasGroup>().interactable = interactable;
            checkMarkContainer.GetComponent<CanvasGroup>().blocksRaycasts = interactable;
        }

        public void AddListener(UnityAction call)
        {
            button.onClick.AddListener(call);
        }

        /// <summary>
        /// Clears every onClick handler, including those added through AddListener.
        /// </summary>
        public void RemoveAllListeners()
        {
            button.onClick.RemoveAllListeners();
        }

        private void RegisterEvents()
        {
            DbixApplication.Instance.DbixUI.EopManager.EOPFullscreenEvent += Activate;
            DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent      += Deactivate;
        }

        private void UnregisterEvents()
        {
            DbixApplication.Instance.DbixUI.EopManager.EOPFullscreenEvent -= Activate;
            DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent      -= Deactivate;
        }

        /// <summary>
        /// Sets the data of this button.
        /// </summary>
        /// <param name="brick">Brick information for the button</param>
        /// <param name="canvas">Canvas for worldview to screen coordinates</param>
        public void SetPayloadData(EopBrick brick, Canvas canvas)
        {
            Brick = brick;
            _canvas = canvas;
        }

        /// <summary>
        /// Hide the button and set its alpha to 0
        /// </summary>
        public void HideButton()
        {
            // The button's alpha is zeroed here, but the checkmark's is not.
            checkMarkContainer.SetActive(false);

            buttonContainer.SetActive(false);
            buttonContainer.GetComponent<CanvasGroup>().alpha = 0;
        }

        /// <summary>
        /// Show a checkmark on screen between the brick and the button
        /// </summary>
        public void ShowCheckmark()
        {
            checkMarkContainer.SetActive(true);
            animator.PulseTrigger(_animShowCheckmark);
        }
    }
}
