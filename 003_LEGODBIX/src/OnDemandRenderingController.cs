/*
 * A singleton that lowers rendering after a quiet period and restores the full rate on touch.
 * Touch-start, pan and pinch events call FullFps. Touch-end and gesture-end events restart a
 * coroutine that, after onDemandRenderingTriggerTime seconds, either clears the RenderingManager
 * dirty flag or sets renderFrameInterval to 60; at a 60 fps target that draws about one frame a
 * second. ActivateInput(false) or StartOnDemandRendering(false) blocks the restart until rendering
 * is started again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using LEGO.ModelSDK;

public class OnDemandRenderingController : MonoBehaviour
{
	public static OnDemandRenderingController Instance { get; private set; }

	[SerializeField]
	private float onDemandRenderingTriggerTime = 2.0f;

	private Coroutine _onDemandRenderingCoroutine;
	private bool _dontStart;

	private void Awake()
	{
		// Later instances destroy their own GameObject and leave Instance unchanged.
		if (!Instance)
		{
			Instance = this;
		}
		else
		{
			Destroy(gameObject);
		}
	}

	private void Start()
	{
		LEGO.DBIX.InputManager.Instance.AnyTouchEnterRecognized += OnAnyTouchEnterRecognized;
		LEGO.DBIX.InputManager.Instance.FullscreenPanGestureRecognized += OnAnyTouchEnterRecognized;
		LEGO.DBIX.InputManager.Instance.FullscreenPinchGestureRecognized += OnAnyTouchEnterRecognized;
		LEGO.DBIX.InputManager.Instance.AnyTouchExitRecognized += OnAnyTouchExitRecognized;
		LEGO.DBIX.InputManager.Instance.FullscreenPanGestureEnded += OnAnyTouchExitRecognized;
		LEGO.DBIX.InputManager.Instance.FullscreenPinchGestureEnded += OnAnyTouchExitRecognized;

		Application.targetFrameRate = 60;
		OnDemandRendering.renderFrameInterval = 1;
		
		StartOnDemandRendering();
	}

	/// <summary>
	/// Pan and pinch events pass a float delta. This overload drops it and calls the Vector2
	/// overload.
	/// </summary>
	private void OnAnyTouchEnterRecognized(LEGO.DBIX.InputManager.Zone zone, float delta)
	{
		OnAnyTouchEnterRecognized(zone, Vector2.zero);
	}

	private void OnDestroy()
	{
		LEGO.DBIX.InputManager.Instance.AnyTouchEnterRecognized -= OnAnyTouchEnterRecognized;
		LEGO.DBIX.InputManager.Instance.FullscreenPanGestureRecognized -= OnAnyTouchEnterRecognized;
		LEGO.DBIX.InputManager.Instance.FullscreenPinchGestureRecognized -= OnAnyTouchEnterRecognized;
		LEGO.DBIX.InputManager.Instance.AnyTouchExitRecognized -= OnAnyTouchExitRecognized;
		LEGO.DBIX.InputManager.Instance.FullscreenPanGestureEnded -= OnAnyTouchExitRecognized;
		LEGO.DBIX.InputManager.Instance.FullscreenPinchGestureEnded -= OnAnyTouchExitRecognized;

		// Only the registered instance restores the full frame rate when destroyed.
		if (Instance == this)
		{
			FullFps();
		}
	}

	public void ActivateInput(bool on)
	{
		// This affects only the exit handlers; touches still switch rendering to the full rate.
		_dontStart = !on;
	}

	private void OnAnyTouchExitRecognized(LEGO.DBIX.InputManager.Zone zone)
	{
		OnAnyTouchExitRecognized(zone, Vector2.zero);
	}

	private void OnAnyTouchExitRecognized(LEGO.DBIX.InputManager.Zone zone, Vector2 position)
	{
		if (!_dontStart)
		{
			StartOnDemandRendering();
		}
	}

	private void OnAnyTouchEnterRecognized(LEGO.DBIX.InputManager.Zone zone, Vector2 position)
	{
		FullFps();
	}

	public void StartOnDemandRendering(bool start = true)
	{
		// For the Xmas franchise without dirty rendering, it returns early and leaves any running
		// countdown and the current interval as they are.
		if (LEGO.DBIX.DbixApplication.Instance.IsXmasFranchise())
		{
			if (!RenderingManager.UseDirtyRendering)
			{
				return;
			}
		}

		// Stopping the old coroutine makes each touch end restart the countdown rather than run
		// several countdowns at once.
		if (_onDemandRenderingCoroutine != null)
		{
			StopCoroutine(_onDemandRenderingCoroutine);
		}

		if (start)
		{
			_dontStart = false;
			_onDemandRenderingCoroutine = StartCoroutine(StartOnDemandRenderingCoroutine(onDemandRenderingTriggerTime));
		}
		else
		{
			_dontStart = true;
			FullFps();
		}
	}

	private void FullFps()
	{
		if (_onDemandRenderingCoroutine != null)
		{
			StopCoroutine(_onDemandRenderingCoroutine);
		}

		if (RenderingManager.UseDirtyRendering)
		{
			RenderingManager.SetRenderDirty(true);
		}

		OnDemandRendering.renderFrameInterval = 1;
	}

	private IEnumerator StartOnDemandRenderingCoroutine(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);

		// If DisableRenderingInterval is set when the wait ends, the full rate stays in place.
		if (!RenderingManager.DisableRenderingInterval)
		{
			if (RenderingManager.UseDirtyRendering)
			{
				RenderingManager.SetRenderDirty(false);
				// In dirty mode, frames are held back by the dirty flag, so the interval stays at
				// 1.
				OnDemandRendering.renderFrameInterval = 1;
			}
			else
			{
				OnDemandRendering.renderFrameInterval = 60;
			}
		}
	}
}
