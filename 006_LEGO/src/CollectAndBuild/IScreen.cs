namespace LEGO.CollectAndBuild.ScreenManagement
{
	/// <summary>
	/// A screen that tells when its show or hide animation has finished.
	/// </summary>
	public interface IScreen
	{
		event System.Action<IScreen> OnShowComplete;
		event System.Action<IScreen> OnHideComplete;
	}
}
