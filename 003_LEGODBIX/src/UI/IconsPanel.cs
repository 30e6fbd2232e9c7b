/*
 * Moves a panel of mode icons so it follows the EOP viewport. The EOP manager gives the viewport
 * as fractions, and they are scaled by the parent canvas's sizeDelta. When the EOP hides, the
 * panel moves to the expanded x, verticalOffset below its anchor. When the EOP shows, it also
 * drops below the viewport's bottom edge. The Toggle methods only show or hide individual icons.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class IconsPanel : MonoBehaviour
    {
        #region Variables

        [SerializeField] private RectTransform parentCanvasRect;
        [SerializeField] private Image rotateIcon;
        [SerializeField] private Image shooterIcon;
        [SerializeField] private Image stickerIcon;
        [SerializeField] private float verticalOffset = 14f;

        #endregion

        #region Functions

        public void Init()
        {
            // Removing before adding means repeated Init calls leave exactly one subscription of
            // each.
            DbixApplication.Instance.DbixUI.EopManager.EOPHideEvent -= EOPHideCallback;
            DbixApplication.Instance.DbixUI.EopManager.EOPShowEvent -= EOPShowCallback;

            DbixApplication.Instance.DbixUI.EopManager.EOPHideEvent += EOPHideCallback;
            DbixApplication.Instance.DbixUI.EopManager.EOPShowEvent += EOPShowCallback;
        }

        public void ToggleRotateIcon(bool state)
        {
            rotateIcon.gameObject.SetActive(state);
        }

        public void ToggleShooterIcon(bool state)
        {
            shooterIcon.gameObject.SetActive(state);
        }

        public void ToggleStickerIcon(bool state)
        {
            stickerIcon.gameObject.SetActive(state);
        }

        #endregion

        #region Private Functions

        private void EOPHideCallback()
        {
            float expandedXViewport = DbixApplication.Instance.DbixUI.EopManager.GetEopViewportXExpanded();
            RectTransform rectTransform = GetComponent<RectTransform>();
            // With a canvas 1000 wide and an expanded x of 0.25, this gives (250, -14).
            rectTransform.anchoredPosition = new Vector2(parentCanvasRect.sizeDelta.x * expandedXViewport, -verticalOffset);
        }

        private void EOPShowCallback()
        {
            float eopViewportHeight = DbixApplication.Instance.DbixUI.EopManager.GetEopViewportTargetHeight();
            float expandedXViewport = DbixApplication.Instance.DbixUI.EopManager.GetEopViewportXExpanded();
            float eopViewportY = DbixApplication.Instance.DbixUI.EopManager.GetEopViewportY();

            RectTransform rectTransform = GetComponent<RectTransform>();
            // Negative y moves the panel down from its anchor. With a canvas of 1000x2000, x 0.25,
            // y 0.1, height 0.3 and an offset of 14, it becomes (250, -(2000 * 0.4 + 14)) = (250,
            // -814).
            rectTransform.anchoredPosition = new Vector2(parentCanvasRect.sizeDelta.x * expandedXViewport, -(parentCanvasRect.sizeDelta.y * (eopViewportY + eopViewportHeight) + verticalOffset));
        }

        private void OnDestroy()
        {
            // Skips unsubscribing when the application instance is no longer available during
            // teardown.
            if (DbixApplication.Instance)
            {
                DbixApplication.Instance.DbixUI.EopManager.EOPHideEvent -= EOPHideCallback;
                DbixApplication.Instance.DbixUI.EopManager.EOPShowEvent -= EOPShowCallback;
            }
        }

        #endregion
    }
}
