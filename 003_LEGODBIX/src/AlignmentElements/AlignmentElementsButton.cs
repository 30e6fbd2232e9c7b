/*
 * Alignment indicator button placed over the EOP view. It scales itself to screen height,
 * registers with AlignmentElementsController on Start and unregisters on destroy, and is
 * interactable only between the EopManager's fullscreen and small events. SetPayloadData records
 * the brick and fills the length label.
 */
using LEGO.DBIX.UI.EOP;
using LEGO.ModelSDK.Model;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LEGO.DBIX.AlignmentElements
{
    public class AlignmentElementsButton : MonoBehaviour
    {
        [SerializeField]
        private Vector2 referenceResolution = new Vector2(2048, 1536);

        [SerializeField]
        private Button button;

        [SerializeField]
        private TextMeshProUGUI brickLength;

        [SerializeField]
        private Animator animator;
        
        public EopBrick EopBrick { get; private set; }

        private bool _isActivated;

        public Animator Animator => animator;
        
        private void Start()
        {
            // With the default 1536 reference height, a 1080-pixel-tall screen shrinks the
            // designed size to about 0.70 of itself.
            GetComponent<RectTransform>().sizeDelta *= Screen.height / referenceResolution.y;
            AlignmentElementsController.Instance.Register(this);
        }
        
        private void OnEnable()
        {
            RegisterEvents();
        }

        private void OnDisable()
        {
            UnregisterEvents();
        }

        private void OnDestroy()
        {
            UnregisterEvents();
            RemoveAllListeners();
            // The controller may already be gone during teardown, and unregistering is skipped
            // then.
            if (AlignmentElementsController.Instance != null)
            {
                AlignmentElementsController.Instance.Unregister(this);
            }
        }
        
        private void Activate()
        {
            ToggleActive(true);
        }

        private void Deactivate()
        {
            // Only a button that the fullscreen event activated turns itself off, so repeated
            // small events don't call SetDirty(false) again.
            if (_isActivated)
            {
                ToggleActive(false);
            }
        }

        private void ToggleActive(bool state)
        {
            _isActivated = state;
            SetInteractable(state);
            // Dirty on activation, clean on deactivation; EopUILayerManager repositions elements
            // in LateUpdate only while its rendering camera is dirty.
            DbixApplication.Instance.DbixUI.EopManager.EopRenderingCamera.SetDirty(state);

        }
        
        public void SetInteractable(bool interactable)
        {
            button.interactable = interactable;
            // The button, CanvasGroup interactability and raycast blocking all follow the flag, so
            // an inactive indicator neither reacts nor stops clicks reaching what lies beneath.
            GetComponent<CanvasGroup>().interactable = interactable;
            GetComponent<CanvasGroup>().blocksRaycasts = interactable;
        }
		
        public void AddListener(UnityAction call)
        {
            button.onClick.AddListener(()=>
            {
                // Every wrapped listener clears the dirty flag before the caller's action;
                // RemoveAllListeners drops these wrappers too.
                DbixApplication.Instance.DbixUI.EopManager.EopRenderingCamera.SetDirty(false);
                call();
            });
        }
        
        public void RemoveAllListeners()
        {
            button.onClick.RemoveAllListeners();
        }
        
        private void RegisterEvents()
        {
            DbixApplication.Instance.DbixUI.EopManager.EOPFullscreenEvent += Activate;
            DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent += Deactivate;
        }
        
        private void UnregisterEvents()
        {
            DbixApplication.Instance.DbixUI.EopManager.EOPFullscreenEvent -= Activate;
            DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent -= Deactivate;
        }

        public void SetPayloadData(EopBrick brick, Canvas canvas)
        {
            EopBrick = brick;
            // Set UI text based on the AlignmentBrick data
            AlignmentBrick alignmentBrick = DbixApplication.Instance.AlignmentElements.GetAlignmentConflictBrick(brick.SceneBrick.Brick);
            brickLength.text = alignmentBrick.LegoBrickLength.ToString();
        }
    }
}
