/*
 * Computes per-step camera framing data (pose, look-at target, field of view, projection and zoom
 * limit) for instruction steps by moving a scratch Unity camera around and measuring how bricks
 * and fitting boxes project onto the screen. Compute chooses between ComputeV1, which frames brick
 * bounding boxes and refines the distance iteratively, and ComputeV2, which starts from the view's
 * stored camera and slides it until a fitting corner sits just above the bottom step panel. After
 * per-step data exist, FixDistances fills in missing focus distances and AdjustDataForRangeFitting
 * averages runs of compatible consecutive steps into one shared camera. Most methods overwrite the
 * scratch camera's transform, field of view and orthographic flag, so calls must not interleave
 * with other users of that camera. Cleanup destroys the helper GameObject made in the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using LEGO.Base;
using LEGO.DBIX.UI;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX
{
    /// <summary>
    /// Holds the scratch camera, a helper transform and per-device screen measurements that are
    /// computed once in the constructor and reused by every Compute call.
    /// </summary>
    class StepCameraProcessor
    {
        /// <summary>
        /// Range that ComputeV1 clamps the fitted camera distance to.
        /// </summary>
        const float MIN_FITTING_DISTANCE = 40;
        const float MAX_FITTING_DISTANCE = 1000;
        /// <summary>
        /// Physical screen diagonal range, in inches, that is mapped onto 0..1 to choose between a
        /// tight and a wide fitting box.
        /// </summary>
        const float MIN_DEVICE_SCREEN_SIZE = 4;      // in
        const float MAX_DEVICE_SCREEN_SIZE = 15;     // in
        /// <summary>
        /// Reference aspect ratio (1.5) used by GetFoV when converting a stored horizontal field of
        /// view to a vertical one.
        /// </summary>
        const float LDD_ASPECT_RATIO = 3f / 2f;
        /// <summary>
        /// Fitting boxes that ComputeV1 overwrites on each call and then copies into the returned
        /// data.
        /// </summary>
        LEGO.DBILib.Box _visibleFitting;
        LEGO.DBILib.Box _inbricksFitting;
        LEGO.DBILib.Box _subbuildFitting;
        LEGO.DBILib.Box _rangeFitting;
        LEGO.DBILib.Box _actualFitting;
        /// <summary>
        /// Diagonal in inches as reported by Utils, and its clamped 0..1 position within the device
        /// range above.
        /// </summary>
        float _deviceScreenSize = 0;
        float _screenAspectRation = LDD_ASPECT_RATIO;
        float _deviceScreenSizeNormalized = 0;
        /// <summary>
        /// Helper transform that ComputeV2 uses as a temporary parent to re-express the camera pose
        /// relative to the model transformation.
        /// </summary>
        Transform _dummyTransform;
        Camera _computeCamera;
        /// <summary>
        /// Height in screen pixels, measured from the bottom edge, that is covered by the step
        /// panel slider; framing keeps content above it.
        /// </summary>
        float _bottomOffset = 0;
        bool _oldVersion = false;

        /// <summary>
        /// ComputeBottomOffset reads the application's step panel UI, so that UI must exist before
        /// this processor is constructed.
        /// </summary>
        public StepCameraProcessor(Camera camera, bool oldVersion)
        {
            _oldVersion = oldVersion;
            _deviceScreenSize = Utils.GetPhysicalScreenDiagonalSize();
            // Clamp01 keeps the value in 0..1; in ComputeV1 0 keeps the step's own fitting box and
            // 1 uses the full visible-bricks box.
            _deviceScreenSizeNormalized = Mathf.Clamp01(Utils.Remap(_deviceScreenSize,
                MIN_DEVICE_SCREEN_SIZE,
                MAX_DEVICE_SCREEN_SIZE, 0, 1));
            _computeCamera = camera;
            _screenAspectRation = DeviceUtils.GetAspectRatio();
            // The GameObject created here lives until Cleanup is called.
            _dummyTransform = new GameObject("Dummy").transform;
            _bottomOffset = ComputeBottomOffset();
        }

        public StepCameraData Compute(StepInfo stepInfo, LEGO.DBILib.View view)
        {
            // Takes the box-fitting path when the old behaviour is requested or when neither the
            // view's sub-build fitting nor its range fitting has a diagonal longer than 0.1.
            if (_oldVersion || (!HasValidFittings(stepInfo, view)))
            {
                return ComputeV1(stepInfo, view);
            }

            return ComputeV2(stepInfo, view);
        }

        /// <summary>
        /// Frames the step from brick bounds: picks a fitting box, lerps it toward the visible box
        /// by screen size, aims the camera at its centre, then lets AdjustForFitting pull the
        /// camera back or forward until the box fills the space above the bottom panel.
        /// </summary>
        private StepCameraData ComputeV1(StepInfo stepInfo, LEGO.DBILib.View view)
        {
            StepCameraData stepCameraData = new StepCameraData();
            List<SceneBrick> inBricks = new List<SceneBrick>(stepInfo.EopBricks);
            List<SceneBrick> visibleBricks = stepInfo.ActiveBricks;
            List<SceneBrick> subBuildBricks = new List<SceneBrick>(stepInfo.SubBuildBricks);

            // GetBox on an empty list yields a zero-size box at the origin, which the
            // degenerate-box check below catches.
            _inbricksFitting = GetBox(inBricks);
            _visibleFitting = GetBox(visibleBricks);
            _subbuildFitting = GetBox(subBuildBricks);

            Matrix4x4 modelTransform = stepInfo.ModelTransformation.ToTRSMatrix4x4();
            Matrix4x4 invertSceneTransform = modelTransform.inverse;

            // Removes the model's rotation from the stored camera rotation so the result is in
            // model space, then turns 180 degrees about the up axis.
            UnityEngine.Quaternion rotation = invertSceneTransform.rotation * stepInfo.Camera.Transformation.Rotation.UnityValue.ToUnityQuaternion() * UnityEngine.Quaternion.AngleAxis(180, UnityEngine.Vector3.up); // 180 angle change to see head of plane    
            if (stepInfo.IsLast)
            {
                // On the last step the z Euler angle (roll) is zeroed, so the final overview is
                // level.
                rotation.eulerAngles = Vector3.Scale(rotation.eulerAngles, new Vector3(1, 1, 0));
            }

            // Uses the in-bricks box unless it is degenerate (corners closer than 0.00001) or
            // there are no in-bricks; then the sub-build box if the step has sub-builds, otherwise
            // the visible box.
            LEGO.DBILib.Box fitting = _inbricksFitting;
            if (System.Numerics.Vector3.Distance(fitting.Max.UnityValue, fitting.Min.UnityValue) < 0.00001f ||
                stepInfo.EopBricks.Count == 0)
            {
                if(stepInfo.SubBuilds.Count > 0)
                {
                    fitting = _subbuildFitting;
                }
                else
                {
                    fitting = _visibleFitting;
                }
            }
            if (stepInfo.IsLast)
            {
                // The last step always frames every visible brick, overriding the choice above.
                fitting = _visibleFitting;
            }
            LEGO.DBILib.Box maxfitting = _visibleFitting;
            // Example: with a normalized screen size of 0.5 each corner lies halfway between the
            // chosen box and the visible box, so larger screens show more context.
            _actualFitting = BoxLerp(fitting, maxfitting, _deviceScreenSizeNormalized);

            stepCameraData.target = 0.5f * (_actualFitting.Min.UnityValue + _actualFitting.Max.UnityValue).ToUnityVector3();

            _computeCamera.fieldOfView = GetFoV(stepInfo.Camera);

            Transform tempCamTransform = _computeCamera.transform;
            tempCamTransform.rotation = rotation;

            // Places the camera at the step's stored distance behind the box centre so
            // AdjustForFitting starts from a sensible projection.
            UnityEngine.Vector3 targetPosition = stepCameraData.target - tempCamTransform.forward * stepInfo.Camera.Distance;

            tempCamTransform.position = targetPosition;
            // AdjustForFitting moves the camera transform sideways and along its axis and returns
            // the refined distance; the camera position it leaves behind is read back next.
            float distance = AdjustForFitting(_actualFitting, stepInfo.Camera.Distance, _bottomOffset);

            targetPosition = tempCamTransform.position;
            // The target is rebuilt from the adjusted camera position because AdjustForFitting
            // also shifted the camera sideways.
            stepCameraData.target = targetPosition + rotation * UnityEngine.Vector3.forward * distance;

            // Example: a fitted distance of 25 becomes 40 and the camera is moved back along the
            // same line while the target stays fixed.
            distance = Mathf.Clamp(distance, MIN_FITTING_DISTANCE, MAX_FITTING_DISTANCE);
            stepCameraData.position = stepCameraData.target - rotation * UnityEngine.Vector3.forward * distance;

            stepCameraData.stepName = stepInfo.Name;
            stepCameraData.rotation = rotation;
            stepCameraData.fov = _computeCamera.fieldOfView;
            stepCameraData.orthographic = view.Camera.Orthographic;
            // For orthographic views the scratch camera is switched to orthographic only long
            // enough to build the projection, then switched back so later perspective calculations
            // are unaffected.
            if (view.Camera.Orthographic)
            {
                bool didAlignment = DbixApplication.Instance.DbixAppConfig.EnableElementAlignment;
                Bounds targetBounds = GetBounds(stepInfo.ActiveBricks);
                // When element alignment is both enabled in config and validated for this step the
                // full height is used; otherwise the height is scaled to leave room for the panel,
                // e.g. 1000 px tall with a 200 px offset gives 1.25.
                float screenScale = view.Step.AlignmentValidation && didAlignment ? 1 : (Screen.height / (Screen.height - _bottomOffset));
                _computeCamera.orthographic = view.Camera.Orthographic;
                stepCameraData.projectionMatrix = ComputeProjection(targetBounds, stepCameraData, view.Camera.ScaleFactor ?? 1, screenScale);
                if (view.Step.AlignmentValidation && didAlignment)
                {
                    stepCameraData.target = targetBounds.center;
                }
                else
                {
                    var up = _computeCamera.transform.up;
                    var size = targetBounds.ToCameraSpaceSize(_computeCamera);
                    // Moves the target down along the camera's up axis so the model appears higher
                    // on screen, clearing the bottom panel and leaving the minimum vertical
                    // margin.
                    stepCameraData.target = targetBounds.center - up * (size.y * 0.5f * ((_bottomOffset / Screen.height)) + _computeCamera.orthographicSize * Constants.ORTHO_MIN_VERTICAL_SPACE);
                }
                // Keeps the clamped distance from above so the orthographic camera sits on the
                // same line of sight as before.
                stepCameraData.position = stepCameraData.target - rotation * UnityEngine.Vector3.forward * distance;
                _computeCamera.orthographic = false;
            }
            else
            {
                stepCameraData.projectionMatrix = _computeCamera.projectionMatrix;
                stepCameraData.orthographicSize = _computeCamera.orthographicSize;
            }

            List<SceneBrick> sceneBricks = stepInfo.GetSceneBricks(BrickTypeRequest.All);
            // Uses all scene bricks of the step as the rotation point source, falling back to the
            // active bricks when that list is empty.
            stepCameraData.rotationPoint = ComputeRotationPoint(sceneBricks, stepInfo.ActiveBricks);


            stepCameraData.emt = stepInfo.MainView.ModelTransformation.ToTRSMatrix4x4().inverse;
            stepCameraData.Reset();

            // Zoom-out limit is twice the clamped framing distance.
            stepCameraData.maxZoomOutDistance = 2 * distance;

            // The fitting boxes are copied into the result so later passes can inspect what was
            // framed.
            stepCameraData.inbricksFitting = _inbricksFitting;
            stepCameraData.visibleFitting = _visibleFitting;
            stepCameraData.subbuildFitting = _subbuildFitting;
            stepCameraData.actualFitting = _actualFitting;

            stepCameraData.inBricks = sceneBricks;

            return stepCameraData;
        }

        /// <summary>
        /// Starts from the view's stored camera pose in scene space, moves the camera along the
        /// line through a fitting corner until the opposite corner lands just above the bottom
        /// panel, then re-expresses the pose relative to the model.
        /// </summary>
        private StepCameraData ComputeV2(StepInfo stepInfo, LEGO.DBILib.View view)
        {
            StepCameraData stepCameraData = new StepCameraData();
            Transform tempCamTransform = _computeCamera.transform;
            // Same 180 degree turn about up as in ComputeV1, but without removing the model
            // rotation yet; that happens through the dummy parent further down.
            Quaternion rotation = view.Camera.Transformation.Rotation.UnityValue.ToUnityQuaternion() * Quaternion.AngleAxis(180, Vector3.up); // 180 angle change to see head of plane    
            Vector3 position = view.Camera.Transformation.Position.UnityValue.ToUnityVector3();
            
            tempCamTransform.position = position;
            tempCamTransform.rotation = rotation;

            _computeCamera.fieldOfView = GetFoV(view.Camera);

            float distance = view.Camera.Distance;
            // The original look-at point, kept fixed while the camera is moved, so the final
            // distance can be measured against it.
            Vector3 targetPosition = position + rotation * UnityEngine.Vector3.forward * distance;            
            stepCameraData.maxZoomOutDistance = 2 * distance;
            float screenScale = Screen.height / (Screen.height - _bottomOffset);

            Vector3 point1 = view.SubBuildElementsCameraFitting.Max.UnityValue.ToUnityVector3();
            Vector3 point2 = view.SubBuildElementsCameraFitting.Min.UnityValue.ToUnityVector3();

            Vector3 point3 = view.CameraRangeFitting.Max.UnityValue.ToUnityVector3();
            Vector3 point4 = view.CameraRangeFitting.Min.UnityValue.ToUnityVector3();

            stepCameraData.subbuildFitting = view.SubBuildElementsCameraFitting;
            stepCameraData.rangeFitting = view.CameraRangeFitting;
            stepCameraData.visibleFitting = view.VisibleElementsCameraFitting;
            stepCameraData.actualFitting = _subbuildFitting;
            // Prefers the range fitting's corners over the sub-build fitting's when the range box
            // has a diagonal longer than 0.1.
            if (Vector3.Distance(point3, point4) > 0.1f)
            {
                point1 = point3;
                point2 = point4;
                _actualFitting = _rangeFitting;
            }

            // Try to avoid rotating
            Vector3 p1 = tempCamTransform.InverseTransformPoint(point1);            
            // Zeroing the camera-space x of point1 puts it in the camera's vertical plane, so
            // moving along the line from point1 to the camera changes height and depth but not the
            // sideways position.
            p1.x = 0;
            point1 = tempCamTransform.TransformPoint(p1);
            Vector3 p0 = tempCamTransform.position;
            // Camera positions are parameterized as point1 + (original position - point1) * dp,
            // where dp = 1 is the stored pose and larger values are farther from point1; the first
            // guess uses screenScale, e.g. 1.25.
            float dp1 = screenScale;
            float dp0 = 1.0f;

            tempCamTransform.position = point1 + (p0 - point1) * dp1;
            Vector3 s2 = _computeCamera.WorldToScreenPoint(point2);
            // The search ends when point2 projects within 3 pixels above the bottom offset, or
            // after 100 iterations.
            float deltaY = 3;
            int iter = 100;
            while (iter-- > 0)
            {
                // Point2 is still under the panel: dp0 keeps the last too-small factor and dp1
                // doubles its excess over 1, e.g. 1.25, 1.5, 2, until the corner rises above the
                // offset.
                if (s2.y < _bottomOffset)
                {
                    dp0 = dp1;
                    dp1 = 1 + 2 * (dp1 - 1);
                    tempCamTransform.position = point1 + (p0 - point1) * dp1;
                    s2 = _computeCamera.WorldToScreenPoint(point2);
                } else if (s2.y - _bottomOffset > deltaY)
                {
                    float dpMid = (dp0 + dp1) / 2;
                    tempCamTransform.position = point1 + (p0 - point1) * dpMid;
                    Vector3 sMid = _computeCamera.WorldToScreenPoint(point2);
                    if (sMid.y - _bottomOffset > deltaY)
                    {
                        dp1 = dpMid;
                        s2 = sMid;
                    } else if (sMid.y < _bottomOffset)
                    {
                        dp0 = dpMid;
                    } else
                    {
                        break;
                    }
                } else
                {
                    break;
                }
            }

            // Distance is measured to the original look-at point, so the target stays where the
            // stored camera was aimed.
            distance = Vector3.Distance(targetPosition, tempCamTransform.position);

            // Parenting the camera to a dummy at the model's rotation and position (scale ignored)
            // while keeping world pose, then resetting the dummy to identity, leaves the camera
            // with the inverse of that transform applied.
            Matrix4x4 modelTransform = view.ModelTransformation.ToTRSMatrix4x4();
            _dummyTransform.rotation = modelTransform.rotation;
            _dummyTransform.position = modelTransform.MultiplyPoint3x4(Vector3.zero);
            tempCamTransform.SetParent(_dummyTransform, true);
            _dummyTransform.rotation = UnityEngine.Quaternion.identity;
            _dummyTransform.position = UnityEngine.Vector3.zero;
            tempCamTransform.SetParent(null, true);
            stepCameraData.position = tempCamTransform.position;
            // Target is rebuilt along the re-expressed forward direction at the searched distance.
            targetPosition = tempCamTransform.position + tempCamTransform.forward * distance;
            stepCameraData.target = targetPosition;
            stepCameraData.fov = _computeCamera.fieldOfView;
            stepCameraData.rotation = tempCamTransform.rotation;

            stepCameraData.stepName = view.Step.Name;
            stepCameraData.orthographic = view.Camera.Orthographic;
            if (view.Camera.Orthographic)
            {
                bool didAlignment = DbixApplication.Instance.DbixAppConfig.EnableElementAlignment;
                Bounds targetBounds = GetBounds(stepInfo.ActiveBricks);
                // Same orthographic handling as ComputeV1; the camera is switched back to
                // perspective afterwards.
                float scale = view.Step.AlignmentValidation && didAlignment ? 1 : screenScale;
                _computeCamera.orthographic = view.Camera.Orthographic;
                stepCameraData.projectionMatrix = ComputeProjection(targetBounds, stepCameraData, view.Camera.ScaleFactor ?? 1, scale);
                if (view.Step.AlignmentValidation && didAlignment)
                {
                    stepCameraData.target = targetBounds.center;
                }
                else
                {
                    var up = _computeCamera.transform.up;
                    var size = targetBounds.ToCameraSpaceSize(_computeCamera);
                    stepCameraData.target = targetBounds.center - up * (size.y * 0.5f * (_bottomOffset / Screen.height) + _computeCamera.orthographicSize * Constants.ORTHO_MIN_VERTICAL_SPACE);
                }

                // Uses the searched distance along the re-expressed forward direction.
                stepCameraData.position = stepCameraData.target - tempCamTransform.forward * distance;
                _computeCamera.orthographic = false;
            }
            else
            {
                stepCameraData.projectionMatrix = _computeCamera.projectionMatrix;
                stepCameraData.orthographicSize = _computeCamera.orthographicSize;
            }

            List<SceneBrick> sceneBricks = stepInfo.GetSceneBricks(BrickTypeRequest.All);
            // Falls back to ghostable bricks when the step has no active bricks.
            stepCameraData.rotationPoint = ComputeRotationPoint(sceneBricks, stepInfo.ActiveBricks.Count > 0 ? stepInfo.ActiveBricks : stepInfo.GhostableBricks);

            stepCameraData.emt = view.ModelTransformation.ToTRSMatrix4x4().inverse;
            stepCameraData.Reset();
            stepCameraData.inBricks = sceneBricks;
            return stepCameraData;
        }

        /// <summary>
        /// Converts the stored horizontal field of view to a vertical one for the narrower of the
        /// screen and the 1.5 reference aspect; e.g. a 4:3 screen passes 1.3233, a 16:9 screen
        /// passes 1.5.
        /// </summary>
        private float GetFoV(LEGO.DBILib.CameraInfo cameraInfo)
        {
            float fov;
            if(_screenAspectRation < LDD_ASPECT_RATIO)
            {
                fov = LEGO.DBILib.CameraInfo.GetVerticalFieldOfView(cameraInfo.HorizontalFieldOfView, _screenAspectRation - 0.01f);
            }
            else
            {
                fov = LEGO.DBILib.CameraInfo.GetVerticalFieldOfView(cameraInfo.HorizontalFieldOfView, LDD_ASPECT_RATIO);
            }
            
            return fov;
        }

        /// <summary>
        /// Volume-weighted average of brick bounds centres; e.g. volume 1 at x = 0 and volume 3 at
        /// x = 4 gives x = 3. If total volume is near zero the plain average of centres is used,
        /// and an empty list gives NaN components from dividing by a count of zero.
        /// </summary>
        private Vector3 ComputeCenterOfMass(List<SceneBrick> brickList)
        {
            Vector3 com = Vector3.zero;
            Vector3 baseCom = Vector3.zero;
            float totalMass = 0;
            foreach (var b in brickList)
            {
                // Bounds are recalculated before reading so each brick's current placement is
                // used.
                b.CalculateBounds(true);
                Bounds bounds = b.GetBrickBounds();
                float mass = bounds.size.x * bounds.size.y * bounds.size.z;
                totalMass += mass;
                com += mass * bounds.center;
                baseCom += bounds.center;
            }
            if (!(Mathf.Abs(totalMass) < 0.00001))
            {
                return com / totalMass;
            }

            return baseCom / brickList.Count();
        }

        /// <summary>
        /// Prefers the full step brick list; a null or empty list falls back to the given active
        /// bricks.
        /// </summary>
        private Vector3 ComputeRotationPoint(List<SceneBrick> stepBricks, List<SceneBrick> activeBricks)
        {
            if (stepBricks == null || stepBricks.Count == 0)
            {
                return ComputeCenterOfMass(activeBricks);
            }

            return ComputeCenterOfMass(stepBricks);
        }

        /// <summary>
        /// Scales the tangent of the half angle by val2 / val1; e.g. 90 degrees with a ratio of 0.5
        /// gives 2 * atan(0.5), about 53.13 degrees.
        /// </summary>
        private float ConvertFoV(float fov, float val1, float val2)
        {
            float radfov = fov * Mathf.Deg2Rad;
            float ratio = val2 / val1;
            return Mathf.Rad2Deg * (2.0f * Mathf.Atan(Mathf.Tan(radfov / 2.0f) * ratio));
        }

        private float HorizontalToVerticalFoV(float hFoV)
        {
            return ConvertFoV(hFoV, UnityEngine.Screen.width, UnityEngine.Screen.height);
        }

        private float VerticalToHorizontalFoV(float vFoV)
        {
            return ConvertFoV(vFoV, UnityEngine.Screen.height, UnityEngine.Screen.width);
        }

        /// <summary>
        /// Component-wise lerp of both corners; amount 0 returns the first box and 1 the second.
        /// </summary>
        private LEGO.DBILib.Box BoxLerp(LEGO.DBILib.Box minFittings, LEGO.DBILib.Box maxFittings, float amount)
        {
            System.Numerics.Vector3 min = System.Numerics.Vector3.Lerp(minFittings.Min.Value, maxFittings.Min.Value, amount);
            System.Numerics.Vector3 max = System.Numerics.Vector3.Lerp(minFittings.Max.Value, maxFittings.Max.Value, amount);

            return new LEGO.DBILib.Box(min, max);
        }

        /// <summary>
        /// Negates x on both corners, so the returned box's Min.x is greater than or equal to its
        /// Max.x; centres, diagonals and lerps between such boxes are still consistent with each
        /// other.
        /// </summary>
        private LEGO.DBILib.Box GetBox(List<SceneBrick> brickList)
        {
            var b = GetBounds(brickList);
            var min = b.min;
            var max = b.max;
            return new LEGO.DBILib.Box(-min.x, min.y, min.z, -max.x, max.y, max.z);
        }

        /// <summary>
        /// Union of all brick bounds, recalculated first; starting from the first brick's bounds
        /// keeps the origin out of the union. A null or empty list yields a default Bounds with
        /// zero centre and size.
        /// </summary>
        public static Bounds GetBounds(List<SceneBrick> brickList)
        {
            Bounds bounds = new Bounds();
            if (brickList != null && brickList.Count > 0)
            {
                brickList[0].CalculateBounds(true);
                bounds = brickList[0].GetBrickBounds();
                for (var index = 1; index < brickList.Count; index++)
                {
                    brickList[index].CalculateBounds(true);
                    bounds.Encapsulate(brickList[index].GetBrickBounds());
                }
            }
            return bounds;
        }

        /// <summary>
        /// True if either the range fitting or the sub-build fitting has a diagonal longer than
        /// 0.1; Compute uses false to fall back to ComputeV1.
        /// </summary>
        private bool HasValidFittings(StepInfo stepInfo, LEGO.DBILib.View view)
        {
            Vector3 point1 = view.SubBuildElementsCameraFitting.Max.UnityValue.ToUnityVector3();
            Vector3 point2 = view.SubBuildElementsCameraFitting.Min.UnityValue.ToUnityVector3();

            Vector3 point3 = view.CameraRangeFitting.Max.UnityValue.ToUnityVector3();
            Vector3 point4 = view.CameraRangeFitting.Min.UnityValue.ToUnityVector3();

            return Vector3.Distance(point3, point4) > 0.1f || Vector3.Distance(point1, point2) > 0.1f;
        }

        /// <summary>
        /// Runs 10 refinement passes: project the box's 8 corners, recentre the camera sideways on
        /// their screen-space centre, then scale the distance by the larger ratio of projected size
        /// to available width or height (height minus yOffset).
        /// </summary>
        private float AdjustForFitting(LEGO.DBILib.Box fitting, float refDistance, float yOffset)
        {
            float distance = refDistance;
            Transform temCameraTransform = _computeCamera.transform;

            Vector3 min = fitting.Min.UnityValue.ToUnityVector3();
            Vector3 max = fitting.Max.UnityValue.ToUnityVector3();

            Vector3[] pp = new Vector3[8];
            pp[0].Set(min.x, min.y, min.z);
            pp[1].Set(min.x, min.y, max.z);
            pp[2].Set(min.x, max.y, min.z);
            pp[3].Set(min.x, max.y, max.z);
            pp[4].Set(max.x, min.y, min.z);
            pp[5].Set(max.x, min.y, max.z);
            pp[6].Set(max.x, max.y, min.z);
            pp[7].Set(max.x, max.y, max.z);
            Bounds bound;

            // Example: a box projecting 1200 px wide on a 1000 px screen with a height ratio of
            // 0.5 gives scale 1.2, so distance 100 moves the camera back by 20 and becomes 120.
            for (int i = 0; i < 10; ++i)
            {
                bound = GetProjectedBounds(pp);
                float singleScale = Screen.width;
                float doubleScale = (Screen.height - yOffset);

                float scaleX = bound.size.x / singleScale;
                float scaleY = bound.size.y / doubleScale;

                // The screen-space centre keeps the averaged projected depth as z, so it maps back
                // to a world point at that depth, and its camera-space x and y are the sideways
                // shift needed.
                Vector3 offset = _computeCamera.ScreenToWorldPoint(bound.center);
                Vector3 relativeOffset = temCameraTransform.InverseTransformPoint(offset);
                temCameraTransform.position += (relativeOffset.x * temCameraTransform.right + relativeOffset.y * temCameraTransform.up);
                float scale = Mathf.Max(scaleX, scaleY);
                float dist = distance * (scale - 1);
                temCameraTransform.position -= temCameraTransform.forward * dist;
                distance *= scale;
            }

            return distance;
        }

        /// <summary>
        /// Screen-space bounds of the points, including depth in z, starting from the first point
        /// so the screen origin is not included.
        /// </summary>
        private Bounds GetProjectedBounds(Vector3[] p)
        {
            Vector3 s = _computeCamera.WorldToScreenPoint(p[0]);
            Bounds b = new Bounds(s, Vector3.zero);
            for (var i = 1; i < p.Length; ++i)
            {
                b.Encapsulate(_computeCamera.WorldToScreenPoint(p[i]));
            }
            return b;
        }

        /// <summary>
        /// Compute's second path uses the dummy transform, so Compute must not run after this.
        /// </summary>
        public void Cleanup()
        {
            Object.Destroy(_dummyTransform.gameObject);
        }

        /// <summary>
        /// Converts the top edge of the step panel slider into screen pixels from the bottom of the
        /// screen, so framing can keep content above it.
        /// </summary>
        private float ComputeBottomOffset()
        {
            StepPanelUI stepPanelUI = DbixApplication.Instance.DbixUI.StepPanelUI;
            CanvasScaler canvasScaler = stepPanelUI.canvasScaler;
            var screenRatio = (float)Screen.height / (float)Screen.width;
            // Canvas height in reference units, blended by matchWidthOrHeight between the
            // width-matched height and the reference height; e.g. reference 1920x1080, screen
            // ratio 0.45 and match 0.5 give lerp(864, 1080, 0.5) = 972.
            float screenHeight = Mathf.Lerp(canvasScaler.referenceResolution.x * screenRatio,
                canvasScaler.referenceResolution.y, canvasScaler.matchWidthOrHeight);
            RectTransform rect = stepPanelUI.SliderRectTransform;
            Vector3[] stepCorners = new Vector3[4];
            rect.GetWorldCorners(stepCorners);
            RectTransform rectMain = canvasScaler.GetComponent<RectTransform>();
            Vector3[] fullScreenCorners = new Vector3[4];
            rectMain.GetWorldCorners(fullScreenCorners);

            // Both sets of corners are brought into the root canvas's local space so their y
            // values are directly comparable.
            for (int i = 0; i < 4; ++i)
            {
                stepCorners[i] = rectMain.InverseTransformPoint(stepCorners[i]);
                fullScreenCorners[i] = rectMain.InverseTransformPoint(fullScreenCorners[i]);
            }
            // Corner 1 is the slider's top-left and corner 0 the canvas's bottom-left; e.g. 194.4
            // canvas units on a 1080 px screen with height 972 gives 216 px.
            return (stepCorners[1].y - fullScreenCorners[0].y) * Screen.height / screenHeight;
        }

        /// <summary>
        /// True as soon as any entry's range fitting has a diagonal longer than 0.1.
        /// </summary>
        private bool HasValidRangeFittings(Dictionary<string, StepCameraData> stepsCameraData)
        {
            foreach(KeyValuePair<string, StepCameraData> item in stepsCameraData)
            {
                LEGO.DBILib.Box rangeFitting = item.Value.rangeFitting;
                var computedSize = (rangeFitting.Max.UnityValue - rangeFitting.Min.UnityValue).Length();
                if(computedSize > 0.1f)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts entries whose range fitting diagonal exceeds 0.1 and reports whether there is at
        /// least one; an empty list gives false.
        /// </summary>
        private bool HasValidRangeFittings(List<StepCameraData> stepsCameraData)
        {
            var n = stepsCameraData.Aggregate(0, (n, next) =>
            {
                LEGO.DBILib.Box rangeFitting = next.rangeFitting;
                var computedSize = (rangeFitting.Max.UnityValue - rangeFitting.Min.UnityValue).Length();
                return computedSize > 0.1f ? n + 1 : n;
            });
            return n > 0;
        }

        /// <summary>
        /// Mutates each step's camera data in place: a focus distance under 0.1 is replaced by the
        /// target's depth along the look direction, or the rotation point's depth if that is also
        /// under 0.1, and the zoom limit is reset to twice it.
        /// </summary>
        public void FixDistances(List<StepInfo> steps)
        {
            foreach (StepCameraData cd in steps.Select(x => x.CameraData).ToList())
            {
                Vector3 lookDir = cd.rotation * Vector3.forward;
                if (cd.focusPointDistance < 0.1f)
                {
                    cd.focusPointDistance = Vector3.Dot(cd.target - cd.position, lookDir);
                    if (cd.focusPointDistance < 0.1f)
                    {
                        cd.focusPointDistance = Vector3.Dot(cd.rotationPoint - cd.position, lookDir);
                    }
                    cd.maxZoomOutDistance = 2 * cd.focusPointDistance;
                }

                // A target within 0.1 of the camera is pushed out along the look direction by the
                // focus distance so the camera never looks at its own position.
                if (Vector3.Distance(cd.position, cd.target) < 0.1f)
                {
                    cd.target = cd.position + lookDir * cd.focusPointDistance;
                }
            }
        }

        /// <summary>
        /// Does nothing if any step already has a valid range fitting; otherwise greedily groups
        /// consecutive mergeable steps and gives each group of two or more one averaged camera.
        /// </summary>
        public void AdjustDataForRangeFitting(List<StepInfo> steps, bool testVisibility, int extraViewIndex = -1)
        {
            List<StepCameraData> dataList = steps.Select(x => x.CameraData).ToList();
            if(extraViewIndex >= 0)
            {
                // With an extra view index, steps having that many extra views contribute that
                // view's data and the rest contribute their main camera data.
                dataList = steps.Select(x => {
                    return x.ExtraViews.Count > extraViewIndex ? x.AllViews[x.ExtraViews[extraViewIndex].View] : x.CameraData;
                }).ToList();
            }
            if (HasValidRangeFittings(dataList))
            {
                LEGOLogger.LogInfo("Valid range fitting found");
                return;
            }
            LEGOLogger.LogInfo("Simulating range fitting");

            int n = steps.Count;
            int i = 0, j=0;
            while (i < n)
            {
                j = i + 1;
                // Extends the run from i while each neighbouring pair can merge and, if requested,
                // the averaged camera over i..j still shows every in-brick.
                for (j = i + 1; j < n; ++j)
                {
                    if (!CanMerge(steps[j - 1], dataList[j - 1], steps[j], dataList[j]) ||
                        (testVisibility && !TestVisibility(steps, dataList, i, j)))
                    {
                        break;
                    }
                }
                // Example: if steps 0, 1 and 2 merge but 2 and 3 do not, entries 0 to 2 are
                // averaged and scanning resumes at 3.
                if (j > i + 1)
                {
                    MergeData(dataList, i, j - i, extraViewIndex);
                }

                // j is always greater than i, so the scan always advances.
                i = j;
            }
        }

        /// <summary>
        /// Builds the camera MergeData would produce for entries j through k inclusive, places the
        /// scratch camera there, and fails if any in-brick of those entries falls outside the
        /// viewport.
        /// </summary>
        private bool TestVisibility(List<StepInfo> steps, List<StepCameraData> dataList, int j, int k)
        {
            Vector3 avgTarget = Vector3.zero;
            Vector3 avgFocusPoint = Vector3.zero;
            Vector3 avgRotAxis = Vector3.zero;
            float avgRotAngle = 0;
            float avgFov = 0;
            float avgFdist = 0;

            int n = k - j + 1;
            for (int i = j; i <= k; ++i)
            {
                avgTarget += dataList[i].target;
                avgFocusPoint += dataList[i].rotationPoint;
                dataList[i].rotation.ToAngleAxis(out float _angle, out Vector3 _axis);
                avgRotAxis += _axis;
                avgRotAngle += _angle;
                avgFov += dataList[i].fov;
                avgFdist += dataList[i].focusPointDistance;
            }

            avgTarget /= n;
            avgFocusPoint /= n;
            // CanMerge only admits neighbours whose rotations compare equal, so the averaged axis
            // and angle reproduce that shared rotation.
            avgRotAxis = (avgRotAxis / n).normalized;
            avgRotAngle /= n;
            avgFov /= n;
            avgFdist /= n;
            Quaternion rot = Quaternion.AngleAxis(avgRotAngle, avgRotAxis);
            Vector3 pos = avgTarget - rot * Vector3.forward * avgFdist;

            Transform tr = _computeCamera.transform;
            tr.position = pos;
            tr.rotation = rot;
            _computeCamera.fieldOfView = avgFov;

            for (int i = j; i <= k; ++i)
            {
                int nb = dataList[i].inBricks.Count;
                for (int jj = 0; jj < nb; ++jj)
                {
                    if(!TestVisibility(dataList[i].inBricks[jj]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Projects the 8 box corners into the viewport and fails if any lies outside 0..1 in x or
        /// y; depth is not tested.
        /// </summary>
        private bool IsInsideFrustum(Bounds bounds)
        {
            Vector3 sz = bounds.size;
            float w = sz.x, h = sz.y, d = sz.z;
            Vector3[] points = new Vector3[]
            {
                bounds.min,
                bounds.min + new Vector3(w, 0, 0),
                bounds.min + new Vector3(0, h, 0),
                bounds.min + new Vector3(w, h, 0),
                bounds.min + new Vector3(0, 0, d),
                bounds.min + new Vector3(w, 0, d),
                bounds.min + new Vector3(0, h, d),
                bounds.max
            };

            for(int i = 0; i < 8; ++i)
            {
                Vector3 v = _computeCamera.WorldToViewportPoint(points[i]);
                if (v.x < 0 || v.x > 1 || v.y < 0 || v.y > 1)
                {
                    return false;
                }
            }

            return true;
        }

        private bool TestVisibility(SceneBrick sceneBrick)
        {
            Bounds bounds = sceneBrick.GetBrickBounds();
            // A near-zero cached size is treated as bounds not yet computed and triggers a
            // recalculation.
            if (bounds.size.sqrMagnitude < 0.01f)
            {
                sceneBrick.CalculateBounds(true);
                bounds = sceneBrick.GetBrickBounds();
            }

            return IsInsideFrustum(bounds);
        }

        /// <summary>
        /// Two neighbouring steps merge only if neither is orthographic, they share a parent, their
        /// rotations are equal under Unity's tolerant quaternion comparison, and the second has
        /// in-bricks for the visibility test.
        /// </summary>
        private bool CanMerge(StepInfo steps1, StepCameraData data1, StepInfo steps2, StepCameraData data2)
        {
            if (steps1.IsOrthographic || steps2.IsOrthographic)
            {
                return false;
            }

            // Only merge if the steps and consecutive, i.e. have the same parent
            if (steps1.Parent != steps2.Parent)
            {
                return false;
            }

            // Can only merge if rotations have the same rotation
            if (data1.rotation != data2.rotation)
            {
                return false;
            }

            if (data2.inBricks == null || data2.inBricks.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Averages entries j to j+n-1 and writes the shared camera back; with an extra view index
        /// only entries flagged as extra views are overwritten, leaving substituted main-view data
        /// untouched.
        /// </summary>
        private void MergeData(List<StepCameraData> dataList, int j, int n, int extraViewsIndex = -1)
        {
            Vector3 avgTarget = Vector3.zero;
            Vector3 avgFocusPoint = Vector3.zero;
            Vector3 avgRotAxis = Vector3.zero;
            float avgRotAngle = 0;
            float avgFov = 0;
            float avgFdist = 0;

            for (int i = j; i < j + n; ++i)
            {
                avgTarget += dataList[i].target;
                avgFocusPoint += dataList[i].rotationPoint;
                dataList[i].rotation.ToAngleAxis(out float _angle, out Vector3 _axis);
                avgRotAxis += _axis;
                avgRotAngle += _angle;
                avgFov += dataList[i].fov;
                avgFdist += dataList[i].focusPointDistance;
            }

            avgTarget /= n;
            avgFocusPoint /= n;
            avgRotAxis = (avgRotAxis / n).normalized;
            avgRotAngle /= n;
            avgFov /= n;
            avgFdist /= n;
            Quaternion rot = Quaternion.AngleAxis(avgRotAngle, avgRotAxis);
            // The shared camera sits at the averaged focus distance behind the averaged target
            // along the averaged rotation.
            Vector3 pos = avgTarget - rot * Vector3.forward * avgFdist;

            for (int i = j; i < j + n; ++i)
            {
                if (extraViewsIndex < 0 || dataList[i].isExtraView)
                {
                    dataList[i].target = avgTarget;
                    dataList[i].rotationPoint = avgFocusPoint;
                    dataList[i].rotation = rot;
                    dataList[i].fov = avgFov;
                    dataList[i].focusPointDistance = avgFdist;
                    dataList[i].position = pos;
                }
            }
        }

        /// <summary>
        /// Sizes an orthographic camera so the target's camera-space size fits inside the screen
        /// minus the checkmark margin horizontally and minus the panel share and vertical margin
        /// vertically.
        /// </summary>
        Matrix4x4 ComputeProjectionNoDPI(Bounds targetBounds, StepCameraData cameraData, float screenScale = 1)
        {
            cameraData.oneToOne = false;
            cameraData.framed = false;
            Vector2 size = targetBounds.ToCameraSpaceSize(_computeCamera);
            _computeCamera.orthographicSize = size.y;
            float fullHeight = _computeCamera.orthographicSize * 2;
            float fullWidth = fullHeight * DeviceUtils.GetAspectRatio();
            float percWidth = 1 - Constants.ORTHO_MIN_HORIZONTAL_SPACE_FOR_CHECKMARK;
            float percHeight = 1 / screenScale - Constants.ORTHO_MIN_VERTICAL_SPACE;
            float dw = fullWidth * percWidth;
            float dh = fullHeight * percHeight;

            // If the object overflows, sizes by height when the free area is relatively wider than
            // the object, else by width; e.g. height 10 and percHeight 0.8 gives orthographic size
            // 6.25, so the object fills 80 percent of the 12.5 full height.
            if (size.x > dw || size.y > dh)
            {
                float sw = dw / dh;
                float mw = size.x / size.y;
                if (sw >= mw)
                {
                    _computeCamera.orthographicSize = size.y / 2f / percHeight;
                }
                else
                {
                    float scale = mw / sw;
                    _computeCamera.orthographicSize = size.y / 2f * scale / percWidth;
                }
            }
            cameraData.orthographicSize = _computeCamera.orthographicSize;
            return _computeCamera.projectionMatrix;

        }


        /// <summary>
        /// Treats the target's camera-space size times modelScale as centimetres on the physical
        /// screen, reserves frame margins when it fits within the allowed share of the height,
        /// shrinks it and clears oneToOne when it overflows, then divides by modelScale.
        /// </summary>
        Matrix4x4 ComputeProjectionDPI(Bounds targetBounds, StepCameraData cameraData, float modelScale = 1, float screenScale = 1)
        {
            Vector2 size = DeviceUtils.GetScreenSizeInCm(DeviceUtils.GetDpi());

            float fullWidth = size.x;
            float fullHeight = size.y;

            cameraData.oneToOne = Mathf.Approximately(modelScale, 1);
            _computeCamera.orthographicSize = fullHeight / 2;
            Vector2 objSize = targetBounds.ToCameraSpaceSize(_computeCamera);
            float percWidth = 1;
            float percHeight = 1 / screenScale;
            Vector2 cm = objSize * modelScale;
            if (cm.y <= Constants.ORTHO_MAX_PERCENTAGE_OF_SCREEN_HEIGHT_FOR_FRAME * fullHeight)
            {
                percWidth -= Constants.ORTHO_FRAME_HORIZONTAL_SIZE + Constants.ORTHO_MIN_HORIZONTAL_SPACE;
                percHeight -= Constants.ORTHO_FRAME_VERTICAL_SIZE + Constants.ORTHO_MIN_VERTICAL_SPACE;
                cameraData.framed = true;
            }
            else
            {
                percWidth -= Constants.ORTHO_MIN_HORIZONTAL_SPACE_FOR_CHECKMARK;
                percHeight -= Constants.ORTHO_MIN_VERTICAL_SPACE;
                cameraData.framed = false;
            }

            float dw = fullWidth * percWidth;
            float dh = fullHeight * percHeight;
            if (cm.x > dw || cm.y > dh)
            {
                float sw = dw / dh;
                float mw = cm.x / cm.y;
                if (sw >= mw)
                {
                    _computeCamera.orthographicSize = cm.y / 2f / percHeight;
                }
                else
                {
                    float scale = mw / sw;
                    _computeCamera.orthographicSize = cm.y / 2f * scale / percWidth;
                }
                cameraData.oneToOne = false;
            }
            //Scale for real size
            _computeCamera.orthographicSize /= modelScale;
            cameraData.orthographicSize = _computeCamera.orthographicSize;
            return _computeCamera.projectionMatrix;
        }

        /// <summary>
        /// Delegates to ComputeProjectionNoDPI with screenScale only; the modelScale argument does
        /// not influence the result here.
        /// </summary>
        protected Matrix4x4 ComputeProjection(Bounds targetBounds, StepCameraData cameraData, float modelScale = 1, float screenScale = 1)
        {
            return ComputeProjectionNoDPI(targetBounds, cameraData, screenScale: screenScale);
        }
    }
}
