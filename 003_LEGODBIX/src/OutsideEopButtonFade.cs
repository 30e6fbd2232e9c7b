/*
 * Sets the assigned Image to black with alpha lerped from minAlpha to maxAlpha by progress.
 * Mathf.Lerp clamps progress to 0..1, so 0.5 gives 0.06 + 0.5 * 0.94 = 0.53 with the defaults.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX
{
	public class OutsideEopButtonFade : MonoBehaviour
	{
		[SerializeField] private Image image;
		[SerializeField] private float minAlpha = 0.06f;
		[SerializeField] private float maxAlpha = 1f;

		public void UpdateAlpha(float progress)
		{
			image.color = new Color(0, 0, 0, Mathf.Lerp(minAlpha, maxAlpha, progress));
		}
	}
}
