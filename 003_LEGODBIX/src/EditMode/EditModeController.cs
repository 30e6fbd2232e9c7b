/*
 * Runs edit mode, which is offered only when the application is in edit mode: an edit button opens
 * a feature menu and an exit button, and each feature's button starts that feature's
 * ContentCreator. Enter sets the static InEditMode flag, broadcasts an enter message, switches off
 * the camera's AR feature and removes double tap after saving the gesture mask. Starting a feature
 * hides the menu and step panels, waits one frame, then launches the creator with Exit subscribed
 * to its close event. Exit undoes all of this, closes the creator, and broadcasts an exit message
 * before clearing the flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LEGO.DBIX.UI;
using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace LEGO.DBIX.EditMode
{
    [Serializable]
    public class FeatureStepInfo
    {
        public string title;
        public string description;
    }

    [Serializable]
    public class Feature
    {
        public Button           buttonInFeaturesMenu;
        public ContentCreator   contentCreator;
    }

    public class EditModeController : MonoBehaviour
    {
        [Header("Features")]
        [SerializeField] private List<Feature>      features;

        [Header("References")]
        [SerializeField] private CanvasGroup        editButtonCanvasGroup;
        [SerializeField] private Button             editButton;
        [SerializeField] private GameObject         featureMenu;
        [SerializeField] private Button             exitButton;
        [SerializeField] private GameObject         featuresRoot;

        /// <summary>
        /// Every group here is hidden together while a feature is being designed and shown again in
        /// Exit.
        /// </summary>
        [SerializeField] private List<CanvasGroupSO> stepPanelCanvasGroupsSO;

        /// <summary>
        /// Static so other code can read it without a reference; it is true from Enter until the
        /// last line of Exit.
        /// </summary>
        public static bool InEditMode;

        /// <summary>
        /// The gesture mask as it was at Enter, written back whole in Exit.
        /// </summary>
        private StepCamera.Gestures _stepCameraActiveGestures;
        private ContentCreator _contentCreator;

        private void Awake()
        {
            if (DbixApplication.Instance.EditMode)
            {
                editButtonCanvasGroup.alpha = 1.0f;
                editButtonCanvasGroup.interactable = true;
                editButtonCanvasGroup.blocksRaycasts = true;
                editButtonCanvasGroup.gameObject.SetActive(true);

                AddButtonsListeners();

                foreach (var feature in features)
                {
                    // Clearing first means each click starts exactly one StartDesign coroutine for
                    // its own feature.
                    feature.buttonInFeaturesMenu.onClick.RemoveAllListeners();
                    feature.buttonInFeaturesMenu.onClick.AddListener(() => StartCoroutine(StartDesign(feature)));
                }
            }
            else
            {
                ShowCanvasGroup(editButtonCanvasGroup, false);
                editButtonCanvasGroup.gameObject.SetActive(false);
            }

            // In either mode the menu, feature root and exit button start hidden; outside edit
            // mode nothing in this class shows them again.
            ShowFeaturesMenu(false);
            ShowFeaturesRoot(false);
            ShowExitButton(false);
        }

        private void OnDestroy()
        {
            RemoveButtonsListeners();

            foreach (var feature in features)
            {
                feature.buttonInFeaturesMenu.onClick.RemoveAllListeners();
            }
        }

        private void AddButtonsListeners()
        {
            editButton.onClick.AddListener(EditButtonCallback);
            exitButton.onClick.AddListener(ExitButtonCallback);
        }

        private void RemoveButtonsListeners()
        {
            editButton.onClick.RemoveAllListeners();
            exitButton.onClick.RemoveAllListeners();
        }

        private void EditButtonCallback()
        {
            Enter();
        }

        private void Enter()
        {
            InEditMode = true;

            DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_EDIT_MODE_ENTER);

            DbixApplication.Instance.StepCamera.RenderingCamera.ToggleFeature(Features.Ar, false);

            StepCamera stepCamera = DbixApplication.Instance.StepCamera;
            _stepCameraActiveGestures = stepCamera.ActiveGestures;
            // The bit is toggled off with XOR only when it is set, because XOR on a clear bit
            // would turn double tap on.
            if ((stepCamera.ActiveGestures & StepCamera.Gestures.DOUBLE_TAP) == StepCamera.Gestures.DOUBLE_TAP)
                stepCamera.ActiveGestures ^= StepCamera.Gestures.DOUBLE_TAP;

            ShowFeaturesMenu(true);
            ShowExitButton(true);
            ShowFeaturesRoot(false);
        }

        private void ExitButtonCallback()
        {
            Exit();
        }

        private void Exit()
        {
            // Unsubscribing before Close runs keeps a creator that raises ProcessClosed from Close
            // from re-entering Exit.
            if (_contentCreator)
                _contentCreator.ProcessClosedEvent -= ExitButtonCallback;

            DbixApplication.Instance.StepCamera.ActiveGestures = _stepCameraActiveGestures;
            DbixApplication.Instance.StepCamera.Position(DbixApplication.Instance.Player.CurrentStepInfo);
            DbixApplication.Instance.StepCamera.RenderingCamera.ToggleFeature(Features.Ar, true);

            ShowFeaturesMenu(false);
            ShowExitButton(false);
            ShowFeaturesRoot(false);
            ShowStepPanelUI(true);

            if (_contentCreator != null)
            {
                _contentCreator.Close();
                _contentCreator = null;
            }

            DbixMessageManager.Instance.SendMessage(this, DbixMessages.MessageType.MSG_EDIT_MODE_EXIT);

            InEditMode = false;
        }

        private void ShowFeaturesMenu(bool show)
        {
            featureMenu.SetActive(show);
        }

        private void ShowExitButton(bool show)
        {
            exitButton.gameObject.SetActive(show);
        }

        private void ShowFeaturesRoot(bool show)
        {
            featuresRoot.SetActive(show);
        }

        private IEnumerator StartDesign(Feature feature)
        {
            ShowFeaturesMenu(false);
            ShowFeaturesRoot(true);
            ShowStepPanelUI(false);

            // Launch runs on the next frame, after the menu and step panels have been hidden.
            yield return null;

            _contentCreator = feature.contentCreator;
            // Removing before adding keeps a single subscription when the same feature is started
            // more than once.
            _contentCreator.ProcessClosedEvent -= ExitButtonCallback;
            _contentCreator.ProcessClosedEvent += ExitButtonCallback;
            _contentCreator.Launch();
        }

        private void ShowStepPanelUI(bool show)
        {
            foreach (var canvasGroupSO in stepPanelCanvasGroupsSO)
            {
                ShowCanvasGroup(canvasGroupSO.canvasGroup, show);
            }

            // The prev/next input zone is locked exactly while the step panels are hidden, so it
            // can't act behind the feature UI.
            if (show)
            {
                InputManager.Instance.UnlockZones(InputManager.Zone.PREVNEXT);
            }
            else
            {
                InputManager.Instance.LockZones(InputManager.Zone.PREVNEXT);
            }
        }

        private static void ShowCanvasGroup(CanvasGroup canvasGroup, bool show)
        {
            // All three flags move together so a hidden group neither shows nor catches clicks.
            canvasGroup.alpha = show ? 1 : 0;
            canvasGroup.interactable = show;
            canvasGroup.blocksRaycasts = show;
        }

        public static bool IsPointerOrTouchOverGameObject()
        {
            // A touch that began this frame is checked by its finger id, and any other case,
            // including a touch in a later phase, falls back to the parameterless check, which
            // tests the mouse pointer.
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    return EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId);
                }
            }

            return EventSystem.current.IsPointerOverGameObject();
        }
    }
}
