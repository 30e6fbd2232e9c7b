/*
 * Six buttons snap the step camera to fixed axis-aligned orientations. Start connects each button
 * to a static callback. Each callback passes an Euler angle to PositionCamera. PositionCamera
 * starts from the current step's camera data and orbits the camera around the point
 * FocusPointDistance in front of it. SetInteractable turns all six buttons on or off together.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.EditMode
{
    public class CameraPredefinedPositions : MonoBehaviour
    {
        [UnityEngine.Header("References")]
        [SerializeField]
        private Button frontView;

        [SerializeField]
        private Button backView;

        [SerializeField]
        private Button topView;

        [SerializeField]
        private Button bottomView;

        [SerializeField]
        private Button leftView;

        [SerializeField]
        private Button rightView;

        private void Start()
        {
            frontView.onClick.AddListener(FrontViewCallback);
            backView.onClick.AddListener(BackViewCallback);
            topView.onClick.AddListener(TopViewCallback);
            bottomView.onClick.AddListener(BottomViewCallback);
            leftView.onClick.AddListener(LeftViewCallback);
            rightView.onClick.AddListener(RightViewCallback);
        }

        /// <summary>
        /// RemoveAllListeners removes every runtime listener on these buttons, including any that
        /// other scripts added.
        /// </summary>
        private void OnDestroy()
        {
            frontView.onClick.RemoveAllListeners();
            backView.onClick.RemoveAllListeners();
            topView.onClick.RemoveAllListeners();
            bottomView.onClick.RemoveAllListeners();
            leftView.onClick.RemoveAllListeners();
            rightView.onClick.RemoveAllListeners();
        }

        public void SetInteractable(bool on)
        {
            frontView.interactable = on;
            backView.interactable = on;
            topView.interactable = on;
            bottomView.interactable = on;
            leftView.interactable = on;
            rightView.interactable = on;
        }

        private static void FrontViewCallback()
        {
            PositionCamera(new Vector3(0, 0, 0));
        }

        private static void BackViewCallback()
        {
            PositionCamera(new Vector3(0, 180, 0));
        }

        /// <summary>
        /// A pitch of 90 degrees points the forward axis straight down, so the camera ends up above
        /// the focus point.
        /// </summary>
        private static void TopViewCallback()
        {
            PositionCamera(new Vector3(90, 0, 0));
        }

        private static void BottomViewCallback()
        {
            // A pitch of -90 points forward straight up, so the camera sits below the point. The
            // 180 yaw makes screen-up lie along world +Z, as it does in the top view.
            PositionCamera(new Vector3(-90, 180, 0));
        }

        private static void LeftViewCallback()
        {
            PositionCamera(new Vector3(0, -90, 0));
        }

        private static void RightViewCallback()
        {
            PositionCamera(new Vector3(0, 90, 0));
        }

        /// <summary>
        /// The orbit starts from the pose that StepCamera.Position produces for the current step's
        /// CameraData, not from wherever the camera was before.
        /// </summary>
        private static void PositionCamera(Vector3 euler)
        {
            var stepInfo = DbixApplication.Instance.Player.CurrentStepInfo;
            var stepCamera = DbixApplication.Instance.StepCamera;
            stepCamera.Position(stepInfo.CameraData);

            var trn = stepCamera.transform;
            // Moving forward by FocusPointDistance puts the camera on its focus point. The
            // rotation is set there, and the camera then moves back along the new forward. The
            // rotation must come between the two moves. Example: with distance 10 and euler
            // (0,180,0), the camera ends 10 units on the +Z side of the point, facing -Z.
            trn.position += trn.forward * stepCamera.FocusPointDistance;
            trn.rotation = Quaternion.Euler(euler);
            trn.position -= trn.forward * stepCamera.FocusPointDistance;
        }
    }
}
