using UnityEngine;

/// <summary>
/// Static wrapper around the Android vibrator service. Init must run before the other members on a
/// mobile device, since they use the objects it caches.
/// </summary>
public static class HapticFeedback
{
	public static AndroidJavaClass unityPlayer = null;
	public static AndroidJavaObject currentActivity = null;
	public static AndroidJavaObject vibrator = null;
	public static AndroidJavaObject context = null;
	public static AndroidJavaClass vibrationEffect = null;
	private static bool initialized;

	public static int AndroidVersion
	{
		get
		{
			int androidVersion = 0;

			if(Application.platform == RuntimePlatform.Android)
			{
				string androidNumber = SystemInfo.operatingSystem;
				int indexLoc = androidNumber.IndexOf("API-");

				// Reads the two characters after "API-" in the OS string, so "API-30" gives 30.
				// Off Android it stays 0.
				androidVersion = int.Parse((androidNumber.Substring(indexLoc+4,2)).ToString());
			}

			return androidVersion;
		}
	}

	public static void Init()
	{
		// Runs at most once. Later calls return without touching the cached objects.
		if (initialized)
			return;
		if (Application.platform == RuntimePlatform.Android)
		{
			unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			vibrator = currentActivity.Call<AndroidJavaObject>("getSystemService", "vibrator");
			context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");

			// VibrationEffect exists only from API 26, so the Vibrate overloads take the same
			// version check before using it.
			if (AndroidVersion >= 26)
				vibrationEffect = new AndroidJavaClass("android.os.VibrationEffect");
		}
		initialized = true;
	}

	public static void VibrateWeak()
	{
		if (Application.isMobilePlatform && HasVibrator())
			Vibrate(50);
	}

	static void VibrateStrong()
	{
		if (Application.isMobilePlatform && HasVibrator())
			Vibrate(100);
	}

	public static void Vibrate3TimesWeak()
	{
		if (Application.isMobilePlatform && HasVibrator())
			Vibrate(new long[] { 0, 50, 50, 50 }, -1);
	}

	public static void Vibrate(long milliseconds)
	{
        if (Application.isMobilePlatform && HasVibrator())
        {
            if (AndroidVersion >= 26)
			{
				// -1 is Android's default amplitude for a one-shot effect.
				AndroidJavaObject createdOneShot = vibrationEffect.CallStatic<AndroidJavaObject>("createOneShot", milliseconds, -1);
				vibrator.Call("vibrate", createdOneShot);
			}
			else
				vibrator.Call("vibrate", milliseconds);
		}
	}

	public static void Vibrate(long[] pattern, int repeat)
	{
		if (Application.isMobilePlatform && HasVibrator())
		{
			if (AndroidVersion >= 26)
			{
				AndroidJavaObject createdWaveform = vibrationEffect.CallStatic<AndroidJavaObject>("createWaveform", pattern, repeat);
				vibrator.Call("vibrate", createdWaveform);
			}
			else
				vibrator.Call("vibrate", pattern, repeat);
		}
	}

	public static void Cancel()
	{
		if (Application.isMobilePlatform && HasVibrator())
			vibrator.Call("cancel");
	}

	/// <summary>
	/// Fetches the vibrator service from the application context on every call, not the cached
	/// vibrator.
	/// </summary>
	public static bool HasVibrator()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			AndroidJavaClass contextClass = new AndroidJavaClass("android.content.Context");
			string vibratorKeyword = contextClass.GetStatic<string>("VIBRATOR_SERVICE");
			AndroidJavaObject vibratorObj = context.Call<AndroidJavaObject>("getSystemService", vibratorKeyword);
			bool hasVibrator = vibratorObj.Call<bool>("hasVibrator");

			if (hasVibrator)
				return true;
			else
				return false;
		}
		else
			return false;		
	}

	public static void Vibrate()
	{
		if (Application.isMobilePlatform && HasVibrator())
			Handheld.Vibrate();
	}
}
