using System;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using UnityEngine;

/// <summary>
/// This class is the base class for all Debug game objects in the sdk.
/// </summary>
public abstract class Tester : MonoBehaviour
{
	
	private static Tester _instance;

	public int FontSize = 50;

	[Header("Shared Settings")] 
	public LEGOLogger.LogCategory LogTarget = LEGOLogger.LogCategory.Info;

	public GameObject loadingScreenGo;
	
	public bool IsSoundEnabled = true;
	public WebBackend Environment;
	public LoadMethod ConfigLoadMethod;
	public LoadMethod ModelLoadMethod;
	public LoadMethod ResourcesLoadMethod;

	public int OverrideMemorySize = 0;
	public string ChosenLocale;
	public bool UseIntegrationHub;

	/// <summary>
	/// Sets the enabled state of the script.
	/// </summary>
	/// <param name="value"></param>
	protected void SetActive(bool value)
	{
		this.enabled = value;
	}

	/// <summary>
	/// Unity's Awake callback
	/// </summary>
	protected virtual void Awake()
	{
		// The first Tester to wake becomes the single instance and survives scene loads; any later
		// one destroys its whole game object, not just this component.
		if (_instance == null)
		{
			_instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	protected void SetAllOrientations(bool state)
	{
		Screen.autorotateToPortrait = state;
		Screen.autorotateToPortraitUpsideDown = state;
		Screen.autorotateToLandscapeRight = state;
		Screen.autorotateToLandscapeLeft = state;
		// Orientation is only switched to auto-rotation when enabling; disabling leaves the
		// current orientation locked as it is.
		if (state)
			Screen.orientation = ScreenOrientation.AutoRotation;
	}

	public void OnFinishRESTRequest(string guid, string success, string result)
	{
		// The three parts are joined with '|' into one message, so guid and success must not
		// contain '|' or the receiver cannot split them back apart.
		RESTHelper.CompleteRESTRequest(guid + "|" + success + "|" + result);
	}

    public virtual void Setup(Action setupDone)
    {
        // The default setup has nothing to prepare and reports completion at once; a null callback
        // is allowed.
        setupDone?.Invoke();
    }

    public virtual void CleanUp()
    { }
}
