/*
 * Positions and fades a camera-facing backdrop with a frame, two status icons and a checkmark in
 * front of an orthographic step camera. Show fits the backdrop to the camera view. It scales the
 * frame to the step's brick bounds plus optional framing margins, puts the icons in the top-left
 * corner and the checkmark left of the bounds centre, then starts a fade-in that calls the
 * caller's callback when it ends. Hide stops any running fade, restores full opacity and
 * deactivates the object, so the next Show starts from a known state.
 */
using System.Collections;
using LEGO.Base;
using LEGO.ModelSDK;
using UnityEngine;

namespace LEGO.DBIX
{
    public class AlignmentBackground : MonoBehaviour
    {
        /// <summary>
        /// Distance pulled back from the camera's far clip plane when placing the backdrop, so the
        /// quad sits behind the scene without being clipped.
        /// </summary>
        [SerializeField] private float farClipOffset = 100f;
        [SerializeField] private Camera stepCamera;
        [SerializeField] private Renderer background;
        [SerializeField] private Renderer frame;
        [SerializeField] private Renderer eyeIcon;
        [SerializeField] private Renderer oneToOneIcon;
        [SerializeField] private Renderer crossedOneToOneIcon;
        [SerializeField] private Renderer checkmark;
        
        /// <summary>
        /// Handle of the running fade, null when none runs; Fade clears it when finished and Hide
        /// stops it early, in which case onComplete never fires.
        /// </summary>
        private Coroutine _fadeCoroutine;

        public void Awake()
        {
            float aspect = DeviceUtils.GetAspectRatio();
            
            // Height is multiplied by the aspect ratio from DeviceUtils, e.g. a ratio of 2 gives a
            // scale of (0.06, 0.12, 1); the same formula is used for the checkmark in
            // UpdateCheckmark.
            eyeIcon.transform.localScale = new Vector3(0.06f, 0.06f * aspect, 1);
            oneToOneIcon.transform.localScale = new Vector3(0.06f, 0.06f * aspect, 1);
            crossedOneToOneIcon.transform.localScale = new Vector3(0.06f, 0.06f * aspect, 1);
        }

        public void Show(StepInfo stepInfo, System.Action onComplete)
        {
            // Calculate values for orthographic camera
            float cameraHeight = stepCamera.orthographicSize * 2;
            // Orthographic view size in world units, e.g. orthographicSize 5 and aspect 1.5 give a
            // 10 by 15 view.
            float cameraWidth = cameraHeight * stepCamera.aspect;
            
            // Calculate Camera Space bounds
            var bounds = StepCameraProcessor.GetBounds(stepInfo.Parent.GetSceneBricks(0, stepInfo.Index));
            // Bounds cover every scene brick from index 0 up to this step's index, converted into
            // a width and height as seen by the step camera.
            Vector2 cameraSpaceSize = bounds.ToCameraSpaceSize(stepCamera);
            Vector3 offset = Vector3.zero;
            var orthographicBoundsCenter = bounds.center;
            // Framed steps scale the frame to the bounds plus margins as a fraction of the view,
            // clamped to 0..1; for example, a view 15 wide, bounds 6 wide and a horizontal margin
            // of 1.5 give an x scale of 0.5.
            if (stepInfo.CameraData.framed)
            {
                var framingSize = new Vector2(Constants.ORTHO_FRAME_HORIZONTAL_SIZE * cameraWidth, Constants.ORTHO_FRAME_VERTICAL_SIZE * cameraHeight);
                var sizeWithFraming = cameraSpaceSize + framingSize;
            
                // Calculate offset from center of Camera Space (moved to left side)
                offset = new Vector3(
                    Mathf.Clamp01(sizeWithFraming.x / cameraWidth),
                    Mathf.Clamp01(sizeWithFraming.y / cameraHeight),
                    1);

                // Checkmark moves left of the bounds centre by half the bounds width plus a
                // quarter of the horizontal margin.
                orthographicBoundsCenter.x -= ((cameraSpaceSize.x / 2) + (framingSize.x / 4));
            }
            else
            {

                // Without framing, offset stays zero, so UpdateFrame scales the frame to nothing;
                // the checkmark shifts by half the bounds width plus a quarter of the free width,
                // e.g. view 15 and bounds 6 give 3 + 2.25 = 5.25.
                orthographicBoundsCenter.x -= ((cameraSpaceSize.x / 2) + ((cameraWidth - cameraSpaceSize.x) / 4));
            }

            // Calculate position of icons
            float iconOffsetX = 0.0078125f * cameraWidth * 2f;
            // Icon inset and spacing scale with the view, e.g. a view width of 15 gives
            // iconOffsetX 0.234 and iconSpacing about 0.183.
            float iconOffsetY = 0.0078125f * cameraHeight * stepCamera.aspect * 2f;
            float iconSpacing = 0.012207031f * cameraWidth;
            
            gameObject.SetActive(true);

            // The backdrop transform is set first because UpdateFrame and UpdateIcons read
            // world-space lossyScale, which includes parent scale when those renderers are
            // children of this object.
            UpdateTransform();

            UpdateFrame(offset);

            UpdateIcons(stepInfo.CameraData.oneToOne, iconOffsetX, iconOffsetY, iconSpacing);

            UpdateCheckmark(orthographicBoundsCenter);
            
            // Fade-in starts from alpha 0, so every renderer is invisible on the first frame after
            // Show.
            _fadeCoroutine = StartCoroutine(Fade(true, onComplete));
        }

        public void Hide()
        {
            if (_fadeCoroutine != null)
            {
                StopCoroutine(_fadeCoroutine);
                _fadeCoroutine = null;
            }
            
            // Opacity is reset to 1 so a fade cut short does not leave renderers half transparent.
            SetAlpha(1);

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Fades all renderers between alpha 0 and 1 over the configured duration, one step per
        /// frame. Smoothstep easing is used, e.g. at a quarter of the time t becomes 0.15625. Time
        /// is advanced after the yield, so the first frame shows startAlpha. The last write sets
        /// endAlpha exactly.
        /// </summary>
        private IEnumerator Fade(bool fadeIn, System.Action onComplete = null)
        {
            float time = 0f;
            float len = Constants.ORTHO_FADE_ANIMATION_DURATION;
            float startAlpha, endAlpha;
            
            startAlpha = fadeIn ? 0.0f : 1.0f;
            endAlpha = 1.0f - startAlpha;

            Color startColor = background.material.color;
            Color endColor = frame.material.color;
         
            while (time < len)
            {
                float t = time / len;
                // Anim Ease-in and Ease-out
                t = t * t * (3.0f - 2.0f * t);
                SetColor(new Color(1, 1, 1, Mathf.Lerp(startAlpha, endAlpha, t)));
                yield return null;
                time += Time.deltaTime;
            }
            
            SetColor(new Color(1, 1, 1, endAlpha));
            // The handle is cleared before the callback so the callback can call Show or Hide
            // again.
            _fadeCoroutine = null;
            onComplete?.Invoke();
        }
        
        /// <summary>
        /// Renderer.material gives each renderer its own material instance, so these writes affect
        /// only these renderers; the colour is white with only alpha varying.
        /// </summary>
        private void SetAlpha(float value)
        {
            Color colorValue = new Color(1f, 1f, 1f, value);
            background.material.color = colorValue;
            frame.material.color = colorValue;
            eyeIcon.material.color = colorValue;
            oneToOneIcon.material.color = colorValue;
            crossedOneToOneIcon.material.color = colorValue;
            checkmark.material.color = colorValue;
        }
        
        private void SetColor(Color colorValue)
        {
            background.material.color = colorValue;
            frame.material.color = colorValue;
            eyeIcon.material.color = colorValue;
            oneToOneIcon.material.color = colorValue;
            crossedOneToOneIcon.material.color = colorValue;
            checkmark.material.color = colorValue;
        }

        private void UpdateFrame(Vector3 size)
        {
            frame.transform.localScale = size;

            // _Params passes the frame's world scale to the shader, along with two fixed values,
            // so the frame's look follows its final size.
            frame.material.SetVector("_Params", new Vector4(frame.transform.lossyScale.x, frame.transform.lossyScale.y, 0.2f, 0.005f));
        }

        private void UpdateIcons(bool oneToOne, float offsetX, float offsetY, float spacing)
        {
            var aspectRatio = DeviceUtils.GetAspectRatio();
            
            var frameZPos = eyeIcon.transform.localPosition.z;
            float iconWidth = eyeIcon.transform.lossyScale.x;
            float iconHeight = eyeIcon.transform.lossyScale.y;

            // Top-left corner in camera-local space: left edge plus inset plus half an icon width,
            // top edge minus inset minus half an icon height, at depth 5.
            var iconsPos = new Vector3(
                -stepCamera.orthographicSize * aspectRatio + offsetX + iconWidth / 2, 
                (stepCamera.orthographicSize) - offsetY - iconHeight / 2, 
                5f);
            
            eyeIcon.transform.position = stepCamera.transform.TransformPoint(iconsPos);
            // Local z is restored after the world placement, so the icon keeps its original depth
            // relative to its parent.
            var position = eyeIcon.transform.localPosition;
            position.z = frameZPos;
            eyeIcon.transform.localPosition = position;
            
            var oneToOnePos = iconsPos + new Vector3(spacing + iconWidth, 0, 0);
            // Only one of the two 1:1 icons is active at a time; it sits one icon width plus the
            // spacing to the right of the eye icon.
            if (oneToOne)
            {
                crossedOneToOneIcon.gameObject.SetActive(false);
                oneToOneIcon.transform.position = stepCamera.transform.TransformPoint(oneToOnePos);
                var oneToOnePosition = oneToOneIcon.transform.localPosition;
                oneToOnePosition.z = frameZPos;
                oneToOneIcon.transform.localPosition = oneToOnePosition;
                oneToOneIcon.gameObject.SetActive(true);
            }
            else
            {
                oneToOneIcon.gameObject.SetActive(false);
                crossedOneToOneIcon.transform.position = stepCamera.transform.TransformPoint(oneToOnePos);
                var crossedOneToOneIconPosition = crossedOneToOneIcon.transform.localPosition;
                crossedOneToOneIconPosition.z = frameZPos;
                crossedOneToOneIcon.transform.localPosition = crossedOneToOneIconPosition;
                crossedOneToOneIcon.gameObject.SetActive(true);
            }
        }

        private void UpdateCheckmark(Vector3 position)
        {
            // Checkmark scale is recalculated on every Show from the current aspect ratio before
            // it is placed at the shifted bounds centre.
            checkmark.transform.localScale = new Vector3(0.06f, 0.06f * DeviceUtils.GetAspectRatio(), 1);
            checkmark.transform.position = position;
        }

        /// <summary>
        /// Places the backdrop farClipOffset in front of the far plane, facing the same way as the
        /// camera, and sizes it to the orthographic view.
        /// </summary>
        private void UpdateTransform()
        {
            float dist = stepCamera.farClipPlane - farClipOffset;
            Vector3 offsetValue = new Vector3(0, 0, 0.001f);
            
            transform.position = stepCamera.transform.position + stepCamera.transform.forward * dist + offsetValue;

            //transform is square
            float height = stepCamera.orthographicSize * 2;
            // Width uses the screen's pixel ratio rather than the camera's aspect, so the two must
            // match for the quad to fill the view.
            float width = (float)Screen.width / (float)Screen.height * height;

            transform.localScale = new Vector3(width, height, 1);
            transform.rotation = stepCamera.transform.rotation;
        }
    }
}
