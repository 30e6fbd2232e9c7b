/*
 * Renders the step camera's view into a RenderTexture kept across calls and shows it on the
 * RawImage. RenderSnapshot reuses the texture unless rtSize has changed. It turns off the ghost,
 * arrow or outline features selected by the flags for the render, then sets all three back to
 * their earlier states.
 */
using UnityEngine;
using UnityEngine.UI;
using LEGO.ModelSDK;

namespace LEGO.DBIX
{
    public class DbixSnapshooter : MonoBehaviour
    {
        public RawImage rawImage;
        public Rect sourceRect;
        public Vector2Int rtSize;

        public bool disableGhosts;
        public bool disableArrows;
        public bool disableOutline;

        private RenderTexture rt;

        public void RenderSnapshot()
        {
            if (rt != null)
            {
                // A size mismatch releases the old texture and drops the reference, so the null
                // check below builds a new one at rtSize.
                if (rt.width != rtSize.x ||
                    rt.height != rtSize.y)
                {
                    rt.Release();
                    rt = null;
                }
            }

            if (rt == null)
            {
                rt = new RenderTexture(rtSize.x, rtSize.y, 0, RenderTextureFormat.ARGB32);
                rt.Create();
            }

            var dbixRenderingCamera = DbixApplication.Instance.StepCamera.RenderingCamera;

            // Disable ghost rendering
            var ghostsEnabled = dbixRenderingCamera.HasFeature(Features.RenderingGhost);
            var arrowsEnabled = dbixRenderingCamera.HasFeature(Features.RenderingAction);
            var outlineEnabled = dbixRenderingCamera.HasFeature(Features.RenderingOutline);
            // All three states are read before any toggle, so the restore below puts back what was
            // on beforehand rather than simply re-enabling features.
            if (disableGhosts)
            {
                dbixRenderingCamera.ToggleFeature(Features.RenderingGhost, false);
            }
            if (disableArrows)
            {
                dbixRenderingCamera.ToggleFeature(Features.RenderingAction, false);
            }
            if (disableOutline)
            {
                dbixRenderingCamera.ToggleFeature(Features.RenderingOutline, false);
            }

            RenderingManager.RenderSnapshot(dbixRenderingCamera, rt, sourceRect);

            // Enable ghost rendering (if it was on)
            dbixRenderingCamera.ToggleFeature(Features.RenderingGhost, ghostsEnabled);
            dbixRenderingCamera.ToggleFeature(Features.RenderingAction, arrowsEnabled);
            dbixRenderingCamera.ToggleFeature(Features.RenderingOutline, outlineEnabled);

            // The same texture object is reassigned each call unless a resize replaced it.
            rawImage.texture = rt;
        }
    }
}
