/*
 * On tablets only, as decided by the ScreenModifier base at Start, rebuilds the catalog grid with
 * wider spacing, six elements per column and larger padding, then swaps in a tablet background.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
	public class CatalogScreenModifier : ScreenModifier
	{
		public GridLayoutCellSizeSetter gridLayoutCellSizeSetter;
		public Image Background;
		public Sprite backgroundSpriteTablet;
		public AspectRatioFitter backgroundAspectRatioFitter;

		protected override void ApplyTabletSetup()
		{
			this.gridLayoutCellSizeSetter.spacing = new Vector2(120, 200);
			this.gridLayoutCellSizeSetter.elementsPerColumn = 6;
			this.gridLayoutCellSizeSetter.padding.right = this.gridLayoutCellSizeSetter.padding.left = 300;
			this.gridLayoutCellSizeSetter.padding.top = 100;
			// The values above are only written to the setter; Apply is called once, after all of
			// them are set.
			this.gridLayoutCellSizeSetter.Apply();

			this.Background.sprite = backgroundSpriteTablet;
			// Width over height of the sprite: a 2048 by 1536 sprite gives 1.333, so the fitter
			// keeps the image undistorted.
			this.backgroundAspectRatioFitter.aspectRatio = this.backgroundSpriteTablet.rect.width / this.backgroundSpriteTablet.rect.height;
		}
	}
}
