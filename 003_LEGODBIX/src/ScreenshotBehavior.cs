/*
 * Defines the per-mode steps a snapshot needs: subclasses choose the texture name, camera
 * placement, light, viewport and the opaque and transparent layer masks. Shared helpers reset the
 * camera, switch projection, allocate a screen-sized target texture, fit an orthographic size to
 * bounds and pick a tint from see-through bricks.
 */
using System.Linq;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using static LEGO.ModelSDK.RenderingCamera;
using UnityEngine;

namespace LEGO.DBIX {
	public abstract class ScreenshotBehavior {
		public abstract string TextureName { get; protected set; }

		public virtual bool BlendBackground { get; protected set; } = false;
		public virtual Renderer BackgroundRenderer { get; protected set; } = null;

		public abstract SnapshotRenderingCamera SetupCamera(Transform cameraTransform, Camera screenshotCamera, Transform target, Transform screenshotWidgetTransform, float aspectRatio);
		public abstract void SetupLight(Light lightSource);
		public abstract Rect SetupRect(Camera camera, float cameraAspect);
		public abstract int SetupOpaqueMask();
		public abstract int SetupTransparentMask();

		/// <summary>
		/// Puts the camera back to fixed defaults at the world origin, so the next snapshot does
		/// not inherit the previous one's projection values or placement.
		/// </summary>
		public virtual void ResetCamera(Camera targetCamera) {
			//Reset the settings
			targetCamera.fieldOfView = 17.06101f;
			targetCamera.orthographicSize = 5f;
			targetCamera.nearClipPlane = 0.3f;
			targetCamera.farClipPlane = 1000f;
			targetCamera.clearFlags = CameraClearFlags.SolidColor;
			targetCamera.backgroundColor = new Color(49f, 77f, 121f, 0f);

			//Move the camera to origin
			targetCamera.transform.position = Vector3.zero;
			targetCamera.transform.rotation = Quaternion.identity;
		}

		public virtual void SetCameraMode(Camera snapshotCamera, bool orthographic) {
			snapshotCamera.orthographic = orthographic;
			if (!orthographic) {
				snapshotCamera.fieldOfView = 17.06101f; //Needed if an orthographic camera was used previously
			}
		}

		/// <summary>
		/// Sizes the texture to the screen, halved with integer division when half resolution is on
		/// (1921 wide gives 960), with no depth buffer; the texture is not released here.
		/// </summary>
		public RenderTexture CreateRenderTexture() {
			RenderTexture createdTexture = null;
			if (RenderingManager.UseHalfResolution()) {
				createdTexture = new RenderTexture(Screen.width / 2, Screen.height / 2, 0, RenderTextureFormat.ARGB32);
			} else {
				createdTexture = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
			}

			createdTexture.Create();
			createdTexture.name = TextureName;

			return createdTexture;
		}

		/// <summary>
		/// Returns half the bounds height, enlarged when the bounds are wider than the camera
		/// aspect so the width also fits: 4 by 2 at aspect 1 gives ratio 2 and size 2, while 2 by 4
		/// gives ratio 0.5 and size 2.
		/// </summary>
		protected float CameraSizeFromBounds(Bounds bounds, float cameraAspect) {
			float sizeRatio = bounds.size.x / bounds.size.y / cameraAspect;
			if (sizeRatio.CompareTo(1f) <= 0) {
				return bounds.size.y / 2f;
			} else {
				return bounds.size.y / 2f * sizeRatio;
			}
		}

		/// <summary>
		/// Takes the first renderer of a visible brick whose material alpha is below 0.99 and
		/// returns its RGB with alpha zero, or Color.clear when none qualifies.
		/// </summary>
		protected Color GetTransparentColor(GameObject brickObject) {
			foreach (SceneBrick brick in brickObject.GetComponentsInChildren<SceneBrick>().Where(b => b.IsVisible)) {
				foreach (var renderer in brick.Renderers) {
					Color color = renderer.sharedMaterial.color;
					if (color.a < 0.99f) {
						return new Color(color.r, color.g, color.b, 0f);
					}
				}
			}
			return Color.clear;
		}
	}
}
