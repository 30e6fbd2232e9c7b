using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Script used to grab snapshot with the thumbnail camera
    /// </summary>
    public class SnapshotCamera : MonoBehaviour
    {
        private Camera _camera;

        private void Awake()
        {
            _camera = GetComponent<Camera>();
        }

        /// <summary>
        /// Returns a snapshot of the thumbnail camera.
        /// </summary>
        /// <param name="resWidth">The requested screen width resolution of the snapshot</param>
        /// <param name="resHeight">The requested screen height resolution of the snapshot</param>
        /// <returns>The snapshot</returns>
        public Texture2D TakeSnapshot(int resWidth, int resHeight)
        {
            gameObject.SetActive(true);
            // The 16-bit depth buffer lets the camera sort geometry by depth while it renders.
            var renderTexture = RenderTexture.GetTemporary(resWidth, resHeight, 16, RenderTextureFormat.ARGB32);
            renderTexture.Create();
            // Instead of assigning this cameras target texture to an existing texture, we retrieve a temporary one
            GetComponent<Camera>().targetTexture = renderTexture;
            // produce the image from the camera
            var image = Snapshot(resWidth, resHeight, renderTexture);
            // The pixels are already copied into the Texture2D, so the temporary texture's
            // contents are no longer needed.
            renderTexture.DiscardContents();
            // clean up!
            GetComponent<Camera>().targetTexture = null;
            // return the temporary one, back to the heap
            RenderTexture.ReleaseTemporary(renderTexture);

            return image;
        }

        /// <summary>
        /// Renders one frame by hand and reads it into a new Texture2D; the caller owns the texture
        /// that is returned.
        /// </summary>
        private Texture2D Snapshot(int w, int h, RenderTexture snapshotTex)
        {
            _camera.enabled = true;
            _camera.Render();

            Texture2D snapshot = new Texture2D(w, h, TextureFormat.ARGB32, false);
            // ReadPixels reads from the active RenderTexture, so this must be set before reading
            // and cleared afterwards.
            RenderTexture.active = snapshotTex;
            snapshot.ReadPixels(new Rect(0, 0, w, h), 0, 0, false);
            snapshot.Apply();

            RenderTexture.active = null;
            // The camera is turned off again so it draws only when a snapshot is asked for.
            GetComponent<Camera>().enabled = false;
            return snapshot;
        }
    }
}
