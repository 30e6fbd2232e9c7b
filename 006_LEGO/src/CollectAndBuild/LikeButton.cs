namespace LEGO.CollectAndBuild
{
	public class LikeButton : HighlightableButton
	{
		/// <summary>
		/// Left empty so the button stays clickable while active and Toggle can switch it back off.
		/// </summary>
		protected override void EnableOrDisableButton(bool active)
		{
			// Empty from purpose. LikeButton can't be disabled.
		}

		public void Toggle()
		{
			this.Activate(!this.active);
		}

	}
}
