/*
 * Keeps one camera pose per pay-attention view and moves the shared step camera between them when
 * the view toggles switch; both poses start as the step's saved camera data.
 */
using UnityEngine;

namespace LEGO.DBIX.EditMode
{
    public class WidgetCameraTransform : PayAttentionModes
    {
        private Transform _stepCameraTransform;
        
        public Vector3 MainViewCameraPosition { get; private set; }
        public Quaternion MainViewCameraRotation { get; private set; }
        
        public Vector3 WidgetViewCameraPosition { get; private set; }
        public Quaternion WidgetViewCameraRotation { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            _stepCameraTransform = DbixApplication.Instance.StepCamera.transform;
        }

        public void Init(StepInfo step)
        {
            MainViewCameraPosition = step.CameraData.position;
            MainViewCameraRotation = step.CameraData.rotation;
            WidgetViewCameraPosition = step.CameraData.position;
            WidgetViewCameraRotation = step.CameraData.rotation;
        }

        /// <summary>
        /// The widget view was active until now, so the camera's current pose is saved as the
        /// widget pose before the main pose is restored.
        /// </summary>
        protected override void OnMainViewButton(bool on)
        {
            if (on)
            {
                //Just in case the user doesn't move, set the WidgetViewCameraPosition to the current position.
                WidgetViewCameraPosition = _stepCameraTransform.position;
                WidgetViewCameraRotation = _stepCameraTransform.rotation;

                _stepCameraTransform.position = MainViewCameraPosition;
                _stepCameraTransform.rotation = MainViewCameraRotation;
            }
        }

        /// <summary>
        /// Restores the pose saved the last time the main view was entered, or the step's initial
        /// pose if that has not happened.
        /// </summary>
        protected override void OnWidgetViewButton(bool on)
        {
            if (on)
            {
                _stepCameraTransform.position = WidgetViewCameraPosition;
                _stepCameraTransform.rotation = WidgetViewCameraRotation;
            }
        }
    }
}
