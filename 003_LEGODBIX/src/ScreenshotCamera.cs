/*
 * Drives one off-screen snapshot: the ScreenshotBehavior given to SetBehaviour supplies the light,
 * target texture, camera placement, viewport and layer masks. RenderingManager then draws into the
 * texture, and the camera is reset and disabled again. SetBehaviour must run before TakeSnapshot.
 */
using LEGO.ModelSDK;
using static LEGO.ModelSDK.RenderingCamera;
using UnityEngine;

namespace LEGO.DBIX{
	public class ScreenshotCamera : MonoBehaviour
	{
		public static ScreenshotCamera Instance;

		[SerializeField] private Camera cameraSource;
		public Light LightSource => lightSource;
		[SerializeField] private Light lightSource;

		private Shader _adjustAlphaShader;
		private ScreenshotBehavior _behaviour;

		/// <summary>
		/// The camera starts disabled so it renders only while a snapshot is being taken.
		/// </summary>
		private void Awake() {
			Instance = this;
			_adjustAlphaShader = Shader.Find(Constants.SN_ADJUST_ALPHA);
			cameraSource.enabled = false;
		}

		public Camera GetCamera() {
			return cameraSource;
		}

		public void SetBehaviour(ScreenshotBehavior behaviour) {
			_behaviour = behaviour;
		}

		/// <summary>
		/// onPositioned runs after the behaviour has placed the camera and before rendering, so
		/// callers can adjust the scene for the final view; background data, when given, overrides
		/// the camera's background before the render.
		/// </summary>
		public RenderTexture TakeSnapshot(Transform cameraTransform, Transform targetTransform, float cameraAspect, BackgroundData backgroundData, System.Action onPositioned = null) {
			cameraSource.enabled = true;

			_behaviour.SetupLight(LightSource);
			RenderTexture snapshot = _behaviour.CreateRenderTexture();
			var behaviourCamera = _behaviour.SetupCamera(cameraTransform, cameraSource, targetTransform, transform, cameraAspect);
			behaviourCamera.enabled = true;
			Rect viewportRect = _behaviour.SetupRect(cameraSource, cameraAspect);
			int layerOpaque = _behaviour.SetupOpaqueMask();
			int layerTransparent = _behaviour.SetupTransparentMask();

			onPositioned?.Invoke();

			if (backgroundData != null) {
				behaviourCamera.backgroundTexture = backgroundData.backgroundTexture;
				behaviourCamera.backgroundColor = backgroundData.backgroundColor;
				behaviourCamera.overlayColor = backgroundData.overlayColor;
			}

			RenderingManager.RenderSnapshot(behaviourCamera, snapshot, viewportRect, layerOpaque, layerTransparent, _behaviour.BlendBackground, _behaviour.BackgroundRenderer);

			// Resetting after rendering makes later snapshots start from the default field of
			// view, clip planes and origin.
			_behaviour.ResetCamera(cameraSource);
			cameraSource.enabled = false;
			behaviourCamera.enabled = false;

			return snapshot;
		}
	}
}
