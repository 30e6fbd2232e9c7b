/*
 * Renders the snow camera into a screen-sized texture created in Awake and shows it on a RawImage
 * passed to SetTarget, which must be called before ToggleSnow; OnDestroy releases the texture.
 */
using UnityEngine;
using UnityEngine.UI;
using LEGO.ModelSDK;

namespace LEGO.DBIX {
	[RequireComponent(typeof(Camera))]
	public class SnowController : MonoBehaviour {
		public static SnowController Instance { get; private set; }
		[SerializeField] private ParticleSystem snowSystem;

		private RawImage _snowImage;
		private Camera _snowCamera;
		private RenderTexture _snowRenderTexture;
		
		private void Awake() {
			Instance = this;
			_snowCamera = GetComponent<Camera>();
			CreateRenderTexture();
		}

		private void OnDestroy() {
			if (_snowRenderTexture != null) {
				_snowRenderTexture.Release();
				_snowRenderTexture = null;
			}
		}

		/// <summary>
		/// Binds the same texture as both the camera's output and the image's content, so the image
		/// shows whatever the camera renders.
		/// </summary>
		public void SetTarget(RawImage target) {
			_snowImage = target;
			_snowImage.texture = _snowRenderTexture;
			_snowCamera.targetTexture = _snowRenderTexture;
		}

		/// <summary>
		/// Turns the image and the camera's GameObject on or off together, so the camera stops
		/// rendering while the snow is hidden.
		/// </summary>
		public void ToggleSnow(bool on) {
			_snowImage.gameObject.SetActive(on);
			_snowCamera.gameObject.SetActive(on);
		}

		private void CreateRenderTexture() {
			if (RenderingManager.UseHalfResolution()) {
				_snowRenderTexture = new RenderTexture(Screen.width / 2, Screen.height / 2, 0, RenderTextureFormat.ARGB32);
			} else {
				_snowRenderTexture = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
			}

			_snowRenderTexture.Create();
			_snowRenderTexture.name = "SnowRT";
		}
    }
}
