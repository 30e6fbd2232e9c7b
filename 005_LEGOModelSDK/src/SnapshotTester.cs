/*
 * TestSnapshot renders the opaque and transparent layers into a RenderTexture of size rtSize and
 * shows it on rawImage. It uses a ModelSnapshotRenderingCamera on the same GameObject and adds a
 * disabled one when none exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.ModelSDK
{
	public class SnapshotTester : MonoBehaviour
	{
		public Vector2Int rtSize;
		public Vector4 viewport;
		public RawImage rawImage;
		RenderTexture renderTexture;
		public void TestSnapshot()
		{
			// The texture is only recreated when it is missing or its size has changed; for
			// example, going from 256x256 to 512x256 releases the old texture and creates a new
			// one.
			if (renderTexture == null || renderTexture.width != rtSize.x || renderTexture.height != rtSize.y)
			{
				if (renderTexture != null)
				{
					renderTexture.Release();
				}
				renderTexture = new RenderTexture(rtSize.x, rtSize.y, 0, RenderTextureFormat.ARGB32);
				renderTexture.Create();
			}
			rawImage.texture = renderTexture;
			
			ModelSnapshotRenderingCamera snapshotCamera = GetComponent<ModelSnapshotRenderingCamera>();
			if (snapshotCamera == null)
				{
				snapshotCamera = gameObject.AddComponent<ModelSnapshotRenderingCamera>();
				snapshotCamera.enabled = false;
			}

			// viewport holds xMin, yMin, xMax, yMax in x, y, z, w; for example (0,0,1,1) gives the
			// full unit rect.
			Rect viewportRect = Rect.MinMaxRect(viewport.x,viewport.y,viewport.z,viewport.w);
			// Each mask has one bit set, at the layer index from RenderingManager.
			int opaqueLayerMask = (1 << RenderingManager.OPAQUE_LAYER);
			int transparentLayerMask = (1 << RenderingManager.TRANSPARENT_LAYER);
			RenderingManager.RenderSnapshot(snapshotCamera, renderTexture, viewportRect,
				opaqueLayerMask, transparentLayerMask);
		}
	}
}
