/*
 * On tablets, swaps the welcome background for its tablet sprite and sets the fitter to that
 * sprite's width-to-height ratio, so the image keeps its proportions.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
	public class WelcomeScreenModifier : ScreenModifier
	{
		public Image WelcomeBackground;
		public Sprite backgroundSpriteTablet;
		public AspectRatioFitter backgroundAspectRatioFitter;

		protected override void ApplyTabletSetup()
		{
			this.WelcomeBackground.sprite = backgroundSpriteTablet;
			this.backgroundAspectRatioFitter.aspectRatio = this.backgroundSpriteTablet.rect.width / this.backgroundSpriteTablet.rect.height;
		}
	}
}
