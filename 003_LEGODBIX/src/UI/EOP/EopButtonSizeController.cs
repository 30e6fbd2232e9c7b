/*
 * A button that toggles its image animators between a rotated and an unrotated state on each
 * click, and sets its own scale from a progress value. The first animator always gets the trigger
 * for the current state and an optional second one the opposite. Only those two are used. OnEnable
 * replays the current state immediately, so re-enabled animators show the right pose. UpdateSize
 * hands progress and expandedScale to Remap and mirrors Y when flipY is set.
 */
using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI.EOP
{
    public class EopButtonSizeController : Button
    {
        [SerializeField] public float expandedScale = 2.0f;

        [SerializeField] public bool flipY;

        [SerializeField] public System.Collections.Generic.List<Animator> imageAnimators;

        /// <summary>
        /// Trigger hashes are computed once per instance instead of on every trigger call.
        /// </summary>
        private readonly int ANIM_ROTATE = Animator.StringToHash("Rotate");
        private readonly int ANIM_ROTATEBACK = Animator.StringToHash("RotateBack");
        private readonly int ANIM_ROTATE_IMMEDIATELY = Animator.StringToHash("RotateImmediately");
        private readonly int ANIM_ROTATE_BACK_IMMEDIATELY = Animator.StringToHash("RotateBackImmediately");
        private RectTransform _rectTransform;

        private bool _rotated;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Awake runs before the first OnEnable, so _rotated is false here and the unrotated
            // pose is applied without animation.
            SetTrigger(true);
        }

        protected override void Awake()
        {
            base.Awake();

            _rectTransform = GetComponent<RectTransform>();
            // Progress 0 passes the low end of the range to Remap.
            UpdateSize(0.0f);

            onClick.AddListener(RotateImage);
        }

        private void RotateImage()
        {
            // A click always animates rather than snapping.
            RotateImage(!_rotated, false);
        }

        public void RotateImage(bool rotated, bool immediately = false)
        {
            // An unchanged state fires no triggers, so repeated calls do not restart animations.
            if (_rotated == rotated)
            {
                return;
            }

            _rotated = rotated;
            SetTrigger(immediately);
        }

        /// <summary>
        /// Needs at least one entry in imageAnimators; any entries after the second are ignored.
        /// </summary>
        private void SetTrigger(bool immediately)
        {
            if (_rotated)
            {
                if (immediately)
                {
                    imageAnimators[0].SetTrigger(ANIM_ROTATE_IMMEDIATELY);
                    if (imageAnimators.Count > 1)
                    {
                        imageAnimators[1].SetTrigger(ANIM_ROTATE_BACK_IMMEDIATELY);
                    }
                }
                else
                {
                    imageAnimators[0].SetTrigger(ANIM_ROTATE);
                    if (imageAnimators.Count > 1)
                    {
                        imageAnimators[1].SetTrigger(ANIM_ROTATEBACK);
                    }
                }
            }
            else
            {
                if (immediately)
                {
                    imageAnimators[0].SetTrigger(ANIM_ROTATE_BACK_IMMEDIATELY);
                    if (imageAnimators.Count > 1)
                    {
                        imageAnimators[1].SetTrigger(ANIM_ROTATE_IMMEDIATELY);
                    }
                }
                else
                {
                    imageAnimators[0].SetTrigger(ANIM_ROTATEBACK);
                    if (imageAnimators.Count > 1)
                    {
                        imageAnimators[1].SetTrigger(ANIM_ROTATE);
                    }
                }
            }
        }

        public void UpdateSize(float progress)
        {
            // Remap is given progress with ranges 0 to 1 and 1 to expandedScale. The result is
            // used on every axis, with Y negated when flipY is set.
            float scale = LEGO.ModelSDK.Utils.Remap(progress, 0.0f, 1.0f, 1.0f, expandedScale);
            _rectTransform.localScale = new Vector3(scale, flipY ? -scale : scale, scale);
        }
    }
}
