/*
 * One copy in the multibuild grid: SetBuildImage gives the child Image the shared snapshot sprite,
 * sizes the root and the child to the crop, doubles the child's scale in half-resolution mode and
 * offsets the first child by the crop's centre offset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX 
{
	public class MultiBuildImage : MonoBehaviour
	{
		[SerializeField] private Image brickImage;

		public void SetBuildImage(Sprite sprite, Rect spritePosInfo)
		{
			brickImage.sprite = sprite;
			GetComponent<RectTransform>().sizeDelta = new Vector2(spritePosInfo.width, spritePosInfo.height);
			brickImage.GetComponent<RectTransform>().sizeDelta = GetComponent<RectTransform>().sizeDelta;
			if (ModelSDK.RenderingManager.UseHalfResolution())
			{
				brickImage.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
            }
			transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector2(spritePosInfo.x, spritePosInfo.y);
		}

		public Image GetUIImage() { return brickImage; }
	}
}
