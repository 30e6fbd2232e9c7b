/*
 * Lets an editor place circular focus areas on the 3D step, with a separate list and radius for
 * the main view and the widget view. Each tap is raycast from the step camera. When either
 * FocusConfigManager is in create mode, the tap adds a circle at the hit point to the view
 * selected by mainViewToggle; otherwise it moves the selected circle there. Init rebuilds circles
 * from a step's saved pay-attention data and only appends, so Cleanup must run between steps.
 * MainViewConfig and WidgetViewConfig turn the lists back into saved form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using LEGO.DBIX.MiscStepsData;
using LEGO.DBIX.PayAttention;
using UnityEngine;

namespace LEGO.DBIX.EditMode
{
    public class FocusManager : FeaturePanel
    {
        [SerializeField] private ToggleC              focusToggle;
        [SerializeField] private FocusConfigManager   mainViewFocus;
        [SerializeField] private FocusConfigManager   widgetViewFocus;
        [SerializeField] private GameObject           focusAreaPrefab;
        [SerializeField] private GameObject           focusAreaCircleContainer;
        [SerializeField] private GameObject           mainViewFocusAreaCircleUIContainer;
        [SerializeField] private GameObject           widgetViewFocusAreaCircleUIContainer;
        [SerializeField] private GameObject           focusAreaCircleUIButtonPrefab;
        /// <summary>
        /// The circle that taps move. It is null when nothing is selected, and it is cleared on
        /// deselect, on delete and on a view change.
        /// </summary>
        private                  PayAttentionFocusAreaCircle _currentFocusArea;
        /// <summary>
        /// Circles are kept in creation order, and GetFocusConfig writes their positions in this
        /// same order.
        /// </summary>
        private readonly         List<PayAttentionFocusAreaCircle> _mainViewFocusAreas   = new List<PayAttentionFocusAreaCircle>();
        private readonly         List<PayAttentionFocusAreaCircle> _widgetViewFocusAreas = new List<PayAttentionFocusAreaCircle>();
        /// <summary>
        /// A circle's RectTransform width and height are twice this value, so 64 gives 128 by 128.
        /// </summary>
        private                  int _mainViewFocusRadius = 64;
        private                  int _widgetViewFocusRadius = 64;
        public PayAttentionFocusConfig MainViewConfig => GetFocusConfig(_mainViewFocusAreas, _mainViewFocusRadius);
        public PayAttentionFocusConfig WidgetViewConfig => GetFocusConfig(_widgetViewFocusAreas, _widgetViewFocusRadius);
        private bool IsMainView => mainViewToggle.IsOn;

        protected override void Awake()
        {
            base.Awake();
            focusToggle.onValueChanged.AddListener(OnFocusButton);
            mainViewFocus.FocusRadiusChangedEvent += MainViewFocusRadiusChangedCallback;
            widgetViewFocus.FocusRadiusChangedEvent += WidgetViewFocusRadiusChangedCallback;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            focusToggle.onValueChanged.RemoveListener(OnFocusButton);
            mainViewFocus.FocusRadiusChangedEvent -= MainViewFocusRadiusChangedCallback;
            widgetViewFocus.FocusRadiusChangedEvent -= WidgetViewFocusRadiusChangedCallback;
        }

        private void MainViewFocusRadiusChangedCallback(int radius)
        {
            _mainViewFocusRadius = radius;
            // The new radius applies to circles already placed in that view, not only to later
            // ones.
            ChangeFocusAreaRadius(_mainViewFocusAreas, _mainViewFocusRadius);
        }

        private void WidgetViewFocusRadiusChangedCallback(int radius)
        {
            _widgetViewFocusRadius = radius;
            ChangeFocusAreaRadius(_widgetViewFocusAreas, _widgetViewFocusRadius);
        }

        private static void ChangeFocusAreaRadius(IEnumerable<PayAttentionFocusAreaCircle> focusAreas, int radius)
        {
            foreach (var focusArea in focusAreas)
                focusArea.GetComponent<RectTransform>().sizeDelta = Vector2.one * (radius * 2);
        }

        public void Init(StepInfo step)
        {
            // Starts with the panel hidden, the widget view's config hidden and the main view
            // selected.
            containerUI.SetActive(false);
            widgetViewFocus.gameObject.SetActive(false);
            mainViewToggle.ToggleOn(true);

            if (step.MiscData?.payAttention != null)
            {
                var config = step.MiscData.payAttention;
                // Radii are read before the circles are rebuilt, so CreateFocusArea sizes them
                // with the saved values.
                _mainViewFocusRadius = config.mainViewFocusAreas.focusAreaRadius;
                _widgetViewFocusRadius = config.widgetViewFocusAreas.focusAreaRadius;
                AddPreviousFocusAreas(config.mainViewFocusAreas, true);
                AddPreviousFocusAreas(config.widgetViewFocusAreas, false);
                // Saved widget circles are created as well but stay hidden until the widget view
                // is chosen.
                ShowFocusAreas(_mainViewFocusAreas, _widgetViewFocusAreas);
            }
        }

        private void AddPreviousFocusAreas(PayAttentionFocusConfig viewFocusAreas, bool isMainView)
        {
            foreach (var position in viewFocusAreas.focusArea)
                CreateFocusArea(position, isMainView);
        }

        public void Cleanup()
        {
            DeleteFocusAreas(_mainViewFocusAreas);
            DeleteFocusAreas(_widgetViewFocusAreas);
        }

        /// <summary>
        /// Destroys each circle object, then empties the list so that no destroyed reference stays
        /// in it.
        /// </summary>
        private static void DeleteFocusAreas(ICollection<PayAttentionFocusAreaCircle> focusAreas)
        {
            foreach (var focusArea in focusAreas)
                Destroy(focusArea.gameObject);
            focusAreas.Clear();
        }

        private void OnAnyTouchEnter(InputManager.Zone zone, Vector2 position)
        {
            if (mainViewFocus.IsCreateModeEnabled || widgetViewFocus.IsCreateModeEnabled)
            {
                var cam = DbixApplication.Instance.StepCamera.Camera;
                // A tap that hits no collider does nothing and leaves create mode on, so the next
                // tap can try again.
                if (!Physics.Raycast(cam.ScreenPointToRay(position), out var hit))
                   return;
                
                CreateCurrentFocusArea(hit.point);
                // Both create modes are switched off so that one tap places exactly one circle.
                mainViewFocus.DisableCreateMode();
                widgetViewFocus.DisableCreateMode();
            }
            else if (!EditModeController.IsPointerOrTouchOverGameObject() && _currentFocusArea != null)
            {
                // Reached only when the pointer is off the UI and a circle is selected, so tapping
                // panel controls never moves the circle.
                var cam = DbixApplication.Instance.StepCamera.Camera;
                if (!Physics.Raycast(cam.ScreenPointToRay(position), out var hit))
                    return;

                _currentFocusArea.GetComponent<PayAttentionUIWorldPosition>().
                    SetPositionAndCamera(hit.point, cam);
            }
        }

        private void CreateCurrentFocusArea(Vector3 position)
        {
            // The new circle becomes the selected one, so the next tap moves it. The view's button
            // list is then scrolled to its last entry.
            _currentFocusArea = CreateFocusArea(position, IsMainView);
            (IsMainView ? mainViewFocusAreaCircleUIContainer : widgetViewFocusAreaCircleUIContainer)
            .GetComponent<AutoContentScroller>().GotoLast();
        }

        private PayAttentionFocusAreaCircle CreateFocusArea(Vector3 position, bool isMainView)
        {
            var focusAreas = isMainView ? _mainViewFocusAreas : _widgetViewFocusAreas;
            var focusAreaCircleUiContainer = isMainView ? mainViewFocusAreaCircleUIContainer : widgetViewFocusAreaCircleUIContainer;
            var radius = isMainView ? _mainViewFocusRadius : _widgetViewFocusRadius;

            var newFocusAreaObject = Instantiate(focusAreaPrefab, focusAreaCircleContainer.transform);
            // The suffix is the list count before adding, so the first circle is FocusAreaCircle0.
            // After a delete, a later circle can reuse a number.
            newFocusAreaObject.name = "FocusAreaCircle" + focusAreas.Count;

            var newFocusRectTransform = newFocusAreaObject.GetComponent<RectTransform>();
            newFocusRectTransform.sizeDelta = Vector2.one * (radius * 2);

            var mainCamera = DbixApplication.Instance.StepCamera.Camera;
            // The prefab must already carry the RectTransform and the PayAttentionUIWorldPosition
            // read here.
            var focusAreaCircle = newFocusAreaObject.AddComponent<PayAttentionFocusAreaCircle>();
            focusAreaCircle.Init(focusAreaCircleUiContainer, focusAreaCircleUIButtonPrefab);
            focusAreaCircle.GetComponent<PayAttentionUIWorldPosition>().SetPositionAndCamera(position, mainCamera);
            
            // These subscriptions let the circle's UI button select or delete it through this
            // manager.
            focusAreaCircle.FocusButtonClickedEvent += FocusAreaButtonCallback;
            focusAreaCircle.FocusCircleDeleteClickedEvent += FocusAreaButtonDeleteCallback;

            focusAreas.Add(focusAreaCircle);
            return focusAreaCircle;
        }

        private void FocusAreaButtonDeleteCallback(PayAttentionCircleButton button, PayAttentionFocusAreaCircle focusArea)
        {
            // The selection is cleared whichever circle is deleted.
            _currentFocusArea = null;
            // The main list is checked first. Otherwise removal from the widget list is tried,
            // which does nothing if the circle is in neither list.
            if (_mainViewFocusAreas.IndexOf(focusArea) > -1)
                _mainViewFocusAreas.Remove(focusArea);
            else
                _widgetViewFocusAreas.Remove(focusArea);
            
            Destroy(button.gameObject);
            Destroy(focusArea.gameObject);
        }

        private void FocusAreaButtonCallback(PayAttentionFocusAreaCircle focusAreaUI, bool on)
        {
            // An on makes this circle the selected one. An off deselects only when it comes from
            // the selected circle, so an off from an older circle leaves a newer selection in
            // place.
            if(on)
                _currentFocusArea = focusAreaUI;
            else if (_currentFocusArea == focusAreaUI)
                ResetFocusManagerState();
        }

        private static void ShowFocusAreas(List<PayAttentionFocusAreaCircle> activateList,
            List<PayAttentionFocusAreaCircle> deactivateList)
        {
            ToggleFocusAreasList(activateList, true);
            ToggleFocusAreasList(deactivateList, false);
        }

        private static void ToggleFocusAreasList(List<PayAttentionFocusAreaCircle> list, bool on)
        {
            foreach (var focusArea in list)
                focusArea.gameObject.SetActive(on);
        }

        /// <summary>
        /// Taps are listened to only while this panel is enabled.
        /// </summary>
        public void OnEnable() => InputManager.Instance.AnyTouchEnterRecognized += OnAnyTouchEnter;

        public void OnDisable() => InputManager.Instance.AnyTouchEnterRecognized -= OnAnyTouchEnter;

        private void OnFocusButton(bool on)
        {
            // Hiding the panel also deselects, so no circle stays selected while the panel is
            // closed.
            containerUI.gameObject.SetActive(on);
            if (!on)
                ResetFocusManagerState();
        }

        [UsedImplicitly]
        public void ResetFocusManagerState()
        {
            if(_currentFocusArea != null)
                _currentFocusArea.DeselectFocusArea();
            _currentFocusArea = null;
        }

        protected override void OnMainViewButton(bool on)
        {
            // Turning the main view on swaps which circles are shown and drops the selection.
            // Turning it off only hides the main view's config, whose OnDisable then ends its
            // create mode.
            if (on)
            {
                ShowFocusAreas(true);
                ResetFocusManagerState();
            }

            mainViewFocus.gameObject.SetActive(on);
        }

        protected override void OnWidgetViewButton(bool on)
        {
            if (on)
            {
                ShowFocusAreas(false);
                ResetFocusManagerState();
            }

            widgetViewFocus.gameObject.SetActive(on);
        }

        public void ShowFocusAreas(bool isMainView)
        {
            if (isMainView)
                ShowFocusAreas(_mainViewFocusAreas, _widgetViewFocusAreas);
            else
                ShowFocusAreas(_widgetViewFocusAreas, _mainViewFocusAreas);
        }

        private static PayAttentionFocusConfig GetFocusConfig(List<PayAttentionFocusAreaCircle> focusAreaCircles,
                                                              int focusRadius)
        {
            // Builds a fresh config on every read, holding the radius and each circle's current
            // world position in list order.
            var newFocusConfig = new PayAttentionFocusConfig() { focusAreaRadius = focusRadius };
            foreach (var focusAreaCircle in focusAreaCircles)
                newFocusConfig.focusArea.Add(focusAreaCircle.GetComponent<PayAttentionUIWorldPosition>().Position);
            return newFocusConfig;
        }

        /// <summary>
        /// Returns a new list each call, so changing it does not change _widgetViewFocusAreas.
        /// </summary>
        public List<GameObject> GetWidgetFocusAreaCircles() => _widgetViewFocusAreas.Select(t => t.gameObject).ToList();
    }
}
