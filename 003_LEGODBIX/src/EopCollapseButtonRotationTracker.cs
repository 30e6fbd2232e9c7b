/*
 * Listens for clicks on the EopButtonSizeController on its own GameObject. When the EOP manager is
 * fullscreen and its camera is CollapsedPartial, it asks a second, assigned controller to rotate
 * its image.
 */
using UnityEngine;
using LEGO.DBIX.UI.EOP;

namespace LEGO.DBIX
{
	public class EopCollapseButtonRotationTracker : MonoBehaviour
	{
		[SerializeField] private EopButtonSizeController eopCollapseButtonController;
		
		private EopButtonSizeController _button;

		private void Awake()
		{
			// The controller must sit on the same GameObject, or the next line throws because
			// _button is null.
			_button = GetComponent<EopButtonSizeController>();
			_button.onClick.AddListener(CheckRotation);
		}

		private void CheckRotation()
		{
			EopManager manager = DbixApplication.Instance.DbixUI.EopManager;
			EopCamera eopCamera = manager.EopCamera;

			if (manager.State == EopManager.EopState.FULLSCREEN
				&& eopCamera.CameraState == EopCamera.CameraStates.CollapsedPartial)
			{
				eopCollapseButtonController.RotateImage(true, true);
			}
		}
	}
}
