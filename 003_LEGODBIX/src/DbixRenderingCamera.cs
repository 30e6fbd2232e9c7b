/*
 * Renders assembly steps: it highlights the bricks a step adds with a pulsing outline whose hue is
 * picked away from the model's own colors, and it places shadows on the last step. Setup gathers
 * colors and the shadow reference brick and may start a timer for on-demand rendering. Apply and
 * Revert move step bricks into and out of selection layers, and Update drives the pulse that
 * GetOutlineColor blends by. RenderWithPipeline draws in one of four ways: directly with the Unity
 * camera, a default-layer fallback, a single ODR pass, or the full pass sequence. ClearWithTexture
 * and the fallback paths rely on the background texture and clear material that Init sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using I2.Loc;
using LEGO.DBIX.UI;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Rect = UnityEngine.Rect;

namespace LEGO.DBIX
{
	public class DbixRenderingCamera : RenderingCamera
	{
		/// <summary>
		/// Holds the last outline thickness from CalculateZoomThickness, or -1 when the farthest
		/// brick depth is not positive.
		/// </summary>
		[SerializeField]
		private float thickness = 1;
		/// <summary>
		/// When true the outline is the screen length of unitThickness world units at the farthest
		/// brick depth; when false it is rescaled to pixelThickness pixels at the reference height.
		/// </summary>
		[SerializeField]
		public bool useThicknessUnits = true;
		[SerializeField]
		private float unitThickness = 0.02f;
		[SerializeField]
		private float pixelThickness = 3;
		[SerializeField]
		private Vector2 referenceResolution = new Vector2(1920, 1080);
		/// <summary>
		/// Only read in Start, where it is scaled into _baseLine.
		/// </summary>
		[SerializeField]
		[Range(1, 8)]
		private float BaseThickness = 1;
		
		/// <summary>
		/// Upper bound of the pulse; Awake starts the pulse at this value.
		/// </summary>
		[SerializeField]
		[Range(0f, 1f)]
		protected float MaxIntensity = 1;
		/// <summary>
		/// Intensity change per second; at 1.5 and a MaxIntensity of 1, one sweep takes about 0.67
		/// s.
		/// </summary>
		[SerializeField]
		[Range(0f, 4f)]
		protected float _pulseSpeed = 1.5f;

		public UnityEngine.Camera UICamera => uiCamera;
		[SerializeField]
		private UnityEngine.Camera uiCamera;
		
		[SerializeField]
		private bool includeUI;
		public bool IncludeUI
		{
			get { return includeUI; }
			set { includeUI = value; }
		}
		
		[SerializeField]
		private bool testUI;

		/// <summary>
		/// Direction of the pulse, +1 or -1, flipped at each bound.
		/// </summary>
		private float _sign = 1;
		
		/// <summary>
		/// Bricks highlighted in the current step, in order: bricks with transparent renderers
		/// first, then opaque ones, then sub-build bricks when flashing. Revert empties it; Apply
		/// only appends.
		/// </summary>
		private List<SceneBrick> _glowableObjects = new List<SceneBrick>();
		[SerializeField]
		private float absoluteYaw = 60;
		[SerializeField]
		private float relativePitch = 30;

		/// <summary>
		/// Hue used when no model color is saturated enough; replaced in Awake by ComputeGrayHue.
		/// </summary>
		private float _grayGlowHue = 0.33f;

		protected class ColorData
		{
			public ColorData(Color _c)
			{
				color = _c;
				float h, s, v;
				Color.RGBToHSV(color, out h, out s, out v);
				hue = h;
				sat = s;
				lum = GetLuma(color);
			}

			/// <summary>
			/// Weighted RGB sum, so pure green gives 0.72 and pure red 0.21; the weights add to 1,
			/// so white gives 1.
			/// </summary>
			public static float GetLuma(Color color)
			{
				return color.r * 0.21f + color.g * 0.72f + color.b * 0.07f;
			}

			/// <summary>
			/// Full saturation, with l used as the HSV value rather than as luma.
			/// </summary>
			public static Color MakeColor(float h, float l)
			{
				return Color.HSVToRGB(h, 1, l);
			}

			public Color color;
			public float hue;
			public float lum;
			public float sat;
		}

		private Color _glowColor = Color.green;
		private Color _glowColor2 = Color.gray;
		protected bool _flashing = true;

		/// <summary>
		/// Distinct material colors of the model, rebuilt by Setup before GetBestHue reads it.
		/// </summary>
		private List<ColorData> _colorList;

		private bool _Outline = true;

		private float _intensity;

		private float _screenRatioFactor;
		private float _baseLine;

		[SerializeField]
		private bool useCameraClearColor;
		
		/// <summary>
		/// ToList returns a new list, so callers get a copy rather than the internal selection
		/// list.
		/// </summary>
		protected override List<SceneBrick> GetSelectedBricks()
		{
			return _glowableObjects.Cast<SceneBrick>().ToList();
		}

		private StepCamera _stepCam;
		private bool _isLastStep;

		#region Rendering instructions
		
		private IRenderingInstructionArrows _arrowsInstruction;
		private IRenderingInstructionBlend _blendInstruction;
		private IRenderingInstructionOpaque _opaqueInstruction;
		private IRenderingInstructionOutline _outlineInstruction;
		private IRenderingInstructionShadow _shadowInstruction;
		private IRenderingInstructionTransparentStep _transparentInstruction;

		private IRenderingInstructionOpaqueGhost _ghostOpaqueInstruction;
		private IRenderingInstructionTransparentGhost _ghostTransparentInstruction;
		private IRenderingInstructionBlendAlphaGhost _ghostBlendInstruction;
		private IRenderingInstructionODR _odrInstruction;
		/// <summary>
		/// One pixel in UV units, taken from the screen size when Setup runs.
		/// </summary>
		private Vector2 _texelSize;

		/// <summary>
		/// Brick chosen by ComputeShadowPosition in Setup and passed back to it each time
		/// EnableShadows runs.
		/// </summary>
		private SceneBrick _shadowRefBrick;

		#endregion

		/// <summary>
		/// Handle of the running CoEnableODR. Apply, Revert, CleanUp and DisableODRCoroutine stop
		/// it.
		/// </summary>
		private Coroutine _odrStartCoroutine;
		/// <summary>
		/// Set when DisableODRCoroutine finds no timer running, so the next Setup does not start
		/// one; OnEnable resets it.
		/// </summary>
		private bool _dontUseODRCoroutine;

		#region Initialization

		/// <summary>
		/// Disabled until Init, so Update does not pulse the outline before a step camera exists.
		/// </summary>
		protected override void Awake()
		{
			_intensity = MaxIntensity;
			ComputeGrayHue();
			enabled = false;
			_blitMaterial = new Material(Shader.Find(Constants.SN_BLIT_RECT));
			base.Awake();
		}

		private void Start()
		{
			_screenRatioFactor = Screen.width / (Constants.BASE_WIDTH_FOR_OUTLINE);
			_baseLine = BaseThickness * _screenRatioFactor;
			OnDemandRenderingController.Instance?.StartOnDemandRendering(false);
		}

		/// <summary>
		/// Scans whole-degree hues for the first one, checked one degree ahead, whose saturated
		/// color has luma above 0.5. For red-to-yellow hues r=1 and g=h/60: at 24° luma is 0.498,
		/// at 25° it is 0.51, so i is 24 and the hue is 24/360 ≈ 0.067. If none passes, 0.33 stays.
		/// </summary>
		protected void ComputeGrayHue()
		{
			for (int i = 0; i < 360; i++)
			{
				if (ColorData.GetLuma(Color.HSVToRGB((i + 1) / 360.0f, 1, 1)) > 0.5f)
				{
					_grayGlowHue = i / 360.0f;
					return;
				}
			}
		}

		/// <summary>
		/// Triangle wave between 0 and MaxIntensity; an overshoot is clamped to the bound and the
		/// direction reversed. At 1.5 per second and 60 fps each frame moves about 0.025.
		/// </summary>
		private void Update()
		{
			_intensity += _pulseSpeed * Time.deltaTime * _sign;

			if (_intensity > MaxIntensity || _intensity < 0)
			{
				_intensity = _intensity > MaxIntensity ? MaxIntensity : 0;
				_sign = -_sign;
			}
		}
		
		/// <summary>
		/// Enables the component so Update starts pulsing. The CleanUp subscription here is removed
		/// again in CleanUp, so each Init adds at most one handler. A CameraBackground on the same
		/// object is required.
		/// </summary>
		public void Init(StepCamera stepCamera)
		{
			base.Init();

			_isLastStep = false;

			enabled = true;

			_stepCam = stepCamera;
			DbixApplication.Instance.ExitPlayerEvent += CleanUp;

			ToggleFeature(Features.OUTLINE);
			ToggleFeature(Features.ARROWS);

			backgroundTexture = GetComponent<CameraBackground>().BackgroundTexture;
			_texClearMaterial = new Material(RenderingManager.AssetCache.GetShader(Constants.SN_TEX_CLEAR));
		}
		
		/// <summary>
		/// Read by the next Apply and ComputeGlowColors; when off, both glow endpoints are equal,
		/// so the outline stops pulsing.
		/// </summary>
		public void ToggleFlashing(bool on)
		{
			_flashing = on;
		}

		public void ToggleOutline(bool on)
		{
			_Outline = on;
			ToggleFeature(Features.OUTLINE, on);
		}

		private Material _blitMaterial;
		private Material _texClearMaterial;

		#endregion

		#region Rendering related methods

		/// <summary>
		/// Stencils and layers must be restored before the list is cleared, because
		/// SetSelectionLayers walks _glowableObjects.
		/// </summary>
		public void Revert(StepTransition stepTransition)
		{
			if (_odrStartCoroutine != null)
			{
				StopCoroutine(_odrStartCoroutine);
				_odrStartCoroutine = null;
			}
			foreach (var mBrick in _glowableObjects)
				mBrick.ToggleSelectionStencil(false);
			
			SetSelectionLayers(RenderingManager.OPAQUE_LAYER, RenderingManager.TRANSPARENT_LAYER);

			_glowableObjects.Clear();
			ToggleFeature(Features.OUTLINE, false);
			
			RenderingManager.SetShadowDirty();
		}
		
		public void Apply(StepTransition stepTransition)
		{
			var newBricks = stepTransition.to.EopBricks.ToList();
			var subBuildBricks = stepTransition.to.BricksInSubBuilds.ToList();
			var multiBricks = stepTransition.to.BricksInMultiBuilds.ToList();

			if (_odrStartCoroutine != null)
			{
				StopCoroutine(_odrStartCoroutine);
				_odrStartCoroutine = null;
			}
			
			// Multi-build bricks are merged into the sub-build list and share its selection mark
			// and flashing rule.
			subBuildBricks.AddRange(multiBricks);
			// Steps with DontShowEop leave the selection, layers and thickness as they are.
			if (stepTransition.to.DontShowEop)
				return;

			
			var opaqueObjects = new List<SceneBrick>();
			
			for (var i = 0; i < newBricks.Count; ++i)
			{
				var newBrick = newBricks[i];
				if (newBrick.TransparentRendererList.Count > 0)
					_glowableObjects.Add(newBrick);
				else
					opaqueObjects.Add(newBrick);
			}
			
			_glowableObjects.AddRange(opaqueObjects);

			// The i-th of n bricks gets the mark (i+1)/(n+2). With n=3 the marks are 0.2, 0.4 and
			// 0.6, and sub-build bricks below get (n+1)/(n+2)=0.8, because the count is read
			// before they are appended.
			for (int i = 0; i < _glowableObjects.Count; i++)
				_glowableObjects[i].ToggleSelectionMark(true, (i + 1.0f) / (_glowableObjects.Count + 2));
			
			if (_flashing)
			{
				foreach (var sceneBrick in subBuildBricks)
					sceneBrick.ToggleSelectionMark(true, (_glowableObjects.Count + 1.0f) / (_glowableObjects.Count + 2));
				
				_glowableObjects.AddRange(subBuildBricks);				
			}
			
			// && binds tighter than ||: the outline is on when there are bricks and outlining is
			// allowed, or when flashing with sub-build bricks.
			ToggleFeature(Features.OUTLINE, _glowableObjects.Count > 0 && _Outline || _flashing && subBuildBricks.Count > 0);
			
			
			// Runs after the list is final, so sub-build bricks also move to the selection layers.
			SetSelectionLayers(RenderingManager.OPAQUE_SELECTION_LAYER, RenderingManager.TRANSPARENT_SELECTION_LAYER);
			
			_isLastStep = stepTransition.to.IsLast;

			// Shadows stay off during the step; ToggleVisible or CoShowShadows turn them on for
			// the last step.
			RenderingManager.ToggleShadows(false);

			// Compute zoom thickness
			if (_glowableObjects != null && _glowableObjects.Count > 0)
			{
				// _refDistance is the depth against which CalculateZoomThickness later rescales
				// the thickness.
				_refDistance = GetMaxDistance();
				var distance = GetThicknessForDistance(_refDistance);
				_thicknessAdjustment = pixelThickness / distance;
			}

		}

		public void ApplyPerBrick(SceneBrick brick)
		{
		}
		
		public void RevertPerBrick(SceneBrick brick)
		{
		}
		#endregion

		public void ActivateShadows()
		{
			StartCoroutine(CoShowShadows());
		}

		/// <summary>
		/// Light direction is a unit vector: absoluteYaw sets the downward tilt and the camera's y
		/// rotation plus relativePitch sets the heading. At 60° the vector has y = -0.866 and a
		/// horizontal length of 0.5.
		/// </summary>
		private void EnableShadows()
		{
			var shadowBounds = _stepCam.BoundsTracker.ComputeVisibleBricksBounds();
			var camPitch = LocalCamera.transform.eulerAngles.y + relativePitch;

			var sYaw = Mathf.Sin(Mathf.Deg2Rad * absoluteYaw);
			var cYaw = Mathf.Cos(Mathf.Deg2Rad * absoluteYaw);

			var sPitch = Mathf.Sin(Mathf.Deg2Rad * camPitch);
			var cPitch = Mathf.Cos(Mathf.Deg2Rad * camPitch);

			var shadowDir = new Vector3(cYaw * sPitch, -sYaw, cYaw * cPitch);

			var shadowPlaneHeight = _stepCam.BoundsTracker.RefineShadowPlaneHeight(RenderingManager.ShadowPlaneY);
			
			RenderingManager.SetShadows(shadowBounds, shadowDir, shadowPlaneHeight);

			RenderingManager.ComputeShadowPosition(new List<SceneBrick>() { _shadowRefBrick });
		}

		protected void SetSelectionLayers(int opaqueLayer, int transparentLayer)
		{
			foreach (var brick in _glowableObjects)
			{
				foreach (var r in brick.Renderers)
					r.gameObject.layer = opaqueLayer;
				
				foreach (var r in brick.TransparentRendererList)
					r.gameObject.layer = transparentLayer;
			}
		}

		/// <summary>
		/// Projects the eight box corners, with bits 1, 2 and 4 of i choosing max on x, y and z.
		/// For example, i=5 gives (1,0,1). It returns the largest screen z, which is the depth from
		/// the camera.
		/// </summary>
		private float GetBrickDistance(Bounds bounds)
		{
			var min = bounds.min;
			var size = bounds.size;
			var between = Vector3.zero;
			var max = 0.0f;
			
			for (var i = 0; i < 8; ++i)
			{
				between.Set(((i & 1) == 1) ? 1 : 0, ((i & 2) == 2) ? 1 : 0, ((i & 4) == 4) ? 1 : 0);
				var pt = min + Vector3.Scale(size, between);
				pt = LocalCamera.WorldToScreenPoint(pt);
				max = Mathf.Max(max, pt.z);
			}

			return max;
		}

		/// <summary>
		/// With no selection it returns the far plane minus one; otherwise it returns the deepest
		/// corner of any selected brick.
		/// </summary>
		private float GetMaxDistance()
		{
			var result = LocalCamera.farClipPlane - 1;
			if (_glowableObjects != null && _glowableObjects.Count > 0)
			{
				result = 0.0f;
				for (var i = 0; i < _glowableObjects.Count; i++)
					result = Mathf.Max(GetBrickDistance(_glowableObjects[i].GetBrickBounds()), result);
			}
			
			return result;
		}
		
		/// <summary>
		/// Screen-space length of unitThickness world units along the camera's right axis at the
		/// given depth ahead of it; greater depth gives a shorter length.
		/// </summary>
		private float GetThicknessForDistance(float distance)
		{
			var thicknessPoint = transform.position + transform.forward * distance + transform.right * unitThickness;
			thicknessPoint = LocalCamera.WorldToScreenPoint(thicknessPoint);
			var basePoint = transform.position + transform.forward * distance;
			basePoint = LocalCamera.WorldToScreenPoint(basePoint);
			return Vector3.Distance(thicknessPoint,  basePoint);
		}
		
		
		private float _refDistance;

		private float _thicknessAdjustment = 1;
		/// <summary>
		/// When useThicknessUnits is off, thickness = proj(dist) × pixelThickness × Screen.height /
		/// (proj(refDist) × 1080). At the reference depth on a 1080-high screen with pixelThickness
		/// 3 this gives 3 px, and on a 2160-high screen 6 px. Apply's value of _thicknessAdjustment
		/// is overwritten here.
		/// </summary>
		protected float CalculateZoomThickness()
		{
			var dist = GetMaxDistance();
			if (dist > 0)
			{
				var newDistance = GetThicknessForDistance(_refDistance);
				_thicknessAdjustment = useThicknessUnits ? 1 : pixelThickness * Screen.height / (newDistance * referenceResolution.y);

				thickness = GetThicknessForDistance(dist) * _thicknessAdjustment;
			}
			else
			{
				thickness = -1;
			}
			return thickness;
		}

		/// <summary>
		/// Removes the handler Init added, then drops the selection, shadows and any pending ODR
		/// timer.
		/// </summary>
		public override void CleanUp()
		{
			DbixApplication.Instance.ExitPlayerEvent -= CleanUp;
			base.CleanUp();

			_glowableObjects.Clear();
			RenderingManager.ToggleShadows(false);
			
			if (_odrStartCoroutine != null)
			{
				StopCoroutine(_odrStartCoroutine);
				_odrStartCoroutine = null;
			}
		}

		/// <summary>
		/// Hidden means bypassing the pipeline with a 0.3 near plane. Becoming visible restores a
		/// near plane of 1 and, on the last step, recomputes shadows at once.
		/// </summary>
		public void ToggleVisible(bool visible)
		{
			BypassRenderingPipeline = !visible;
			LocalCamera.nearClipPlane = visible ? 1f : 0.3f;
			if (visible)
			{
				if (_isLastStep)
				{
					
					RenderingManager.SetShadowDirty(false);
					EnableShadows();
				}
				RenderingManager.ToggleShadows(_isLastStep);

			}
		}

		/// <summary>
		/// After the half-second wait the shadows are skipped if the view was hidden meanwhile.
		/// </summary>
		private IEnumerator CoShowShadows()
		{
			yield return new WaitForSeconds(0.5f);
			if (!BypassRenderingPipeline)
			{
				RenderingManager.SetShadowDirty(false);
				EnableShadows();
				RenderingManager.ToggleShadows(_isLastStep);
			}
		}

		/// <summary>
		/// Returns the middle of the widest empty arc on the hue circle. For hues 0.1, 0.3 and 0.8
		/// the gaps are 0.2, 0.5 and 0.3, which gives 0.3+0.25=0.55. For hues 0.6 and 0.7 the wrap
		/// gap is 0.9, so 0.7+0.45=1.15, which wraps to 0.15.
		/// </summary>
		protected float GetBestHue()
		{
			if (_colorList.Count == 0)
				return 0.33f;

			var huesList = new List<float>();

			foreach (var c in _colorList)
			{
				// Near-gray colors are left out because their hue says little about how they look.
				if (c.sat > 0.1f)
					huesList.Add(c.hue);
			}

			if (huesList.Count == 0)
				return _grayGlowHue;

			huesList.Sort((x, y) => x.CompareTo(y));

			var gapSizes = new float[huesList.Count];

			for (var i = 0; i < huesList.Count; ++i)
			{
				var current = huesList[i];
				// The last gap wraps around to the first hue plus one turn, so the gaps always sum
				// to 1.
				var next = (i == huesList.Count - 1) ? huesList[0] + 1 : huesList[i + 1];
				gapSizes[i] = next - current;
			}

			// Get the biggest gap
			var maxGapIndex = -1;
			var maxGap = 0.0f;
			for (var i = 0; i < gapSizes.Length; ++i)
			{
				// Because the gaps sum to 1, at least one is positive and maxGapIndex is always
				// set. Ties keep the first gap.
				if (!(gapSizes[i] > maxGap))
					continue;

				maxGap = gapSizes[i];
				maxGapIndex = i;
			}

			var sum = huesList[maxGapIndex] + gapSizes[maxGapIndex] * 0.5f;
			return sum - Mathf.Floor(sum);
		}

		
		
		
		protected override void OnEnable()
		{
			base.OnEnable();
			_dontUseODRCoroutine = false;
		}

		#region Utility Methods

		/// <summary>
		/// Colors are computed before SetBricks. The refreshInstructions flag is cleared again by
		/// RefreshInstructions after it fetches the passes. The ODR timer starts only when visible
		/// and not opted out.
		/// </summary>
		public void Setup(List<SceneBrick> bricksList)
		{
			_colorList = new List<ColorData>();
			ComputeGlowColors(bricksList);
			SetBricks(bricksList);
			refreshInstructions = true;
			_texelSize = new Vector2(1f / Screen.width, 1f / Screen.height);

			_shadowRefBrick = RenderingManager.ComputeShadowPosition(bricksList);
			if (!BypassRenderingPipeline && !_dontUseODRCoroutine)
				_odrStartCoroutine = StartCoroutine(CoEnableODR());
		}

		/// <summary>
		/// A running timer is stopped without setting the flag; only when none is running is the
		/// next Setup told to skip it.
		/// </summary>
		public void DisableODRCoroutine()
		{
			if (_odrStartCoroutine != null)
			{
				StopCoroutine(_odrStartCoroutine);
				_odrStartCoroutine = null;
			}
			else
			{
				_dontUseODRCoroutine = true;
			}
		}

		/// <summary>
		/// Keeps continuous rendering with input active for 10 seconds, then hands over to
		/// on-demand rendering and clears its own handle.
		/// </summary>
		private IEnumerator CoEnableODR()
		{
			OnDemandRenderingController.Instance?.StartOnDemandRendering(false);
			OnDemandRenderingController.Instance?.ActivateInput(true);

			yield return new WaitForSeconds(10f);
			OnDemandRenderingController.Instance?.StartOnDemandRendering();
			_odrStartCoroutine = null;
		}
		
		/// <summary>
		/// Collects the distinct material colors of every renderer; bricks without renderers are
		/// skipped. Both glow colors share the chosen hue, at HSV value 1 and 0.5.
		/// </summary>
		private void ComputeGlowColors(List<SceneBrick> brickList)
		{
			ClearColors();
			for (var i = 0; i < brickList.Count; ++i)
			{
				if (brickList[i].Renderers == null)
					continue;
				
				foreach (var r in brickList[i].Renderers)
					AddColor(r.sharedMaterial.color);
			}

			var glowHue = GetBestHue();
			_glowColor = ColorData.MakeColor(glowHue, 1);
			_glowColor = AdjustColor(_glowColor);

			_glowColor2 = ColorData.MakeColor(glowHue, 0.5f);
			if (!_flashing)
				_glowColor2 = _glowColor;
		}

		/// <summary>
		/// Creates the list only when it is missing and leaves an existing list's contents in
		/// place.
		/// </summary>
		protected void ClearColors()
		{
			if (_colorList == null)
				_colorList = new List<ColorData>();
		}

		/// <summary>
		/// Euclidean RGBA distance, so colors that differ by tiny float noise count as one.
		/// </summary>
		public bool CompareColors(Color c1, Color c2)
		{
			return Vector4.Distance(c1, c2) < 0.001;
		}

		protected void AddColor(Color c)
		{
			var index = _colorList.FindIndex(x => CompareColors(x.color, c));
			if (index < 0)
				_colorList.Add(new ColorData(c));
		}

		/// <summary>
		/// Raises dark colors to pure green's luma of 0.72 by blending toward white. White's luma
		/// is 1, so the result's luma is exactly the minimum. Pure blue (0.07) blends by 0.65/0.93
		/// ≈ 0.70.
		/// </summary>
		protected Color AdjustColor(Color c)
		{
			var data1 = new ColorData(c);
			var data2 = new ColorData(Color.green);
			var min = data2.lum;

			if (data1.lum < min)
			{
				var val = (min - data1.lum) / (1 - data1.lum);
				return Vector4.Lerp(c, Color.white, val);
			}

			return c;
		}

		#endregion

		/// <summary>
		/// Each pass is fetched by interface type; the as-cast leaves a field null when the
		/// pipeline has no such pass, and rendering checks for that.
		/// </summary>
		protected override void RefreshInstructions(RenderingPipeline2 renderingPipeline)
		{
			RenderingInstruction instruction;
			
			instruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionArrows));
			_arrowsInstruction = instruction as IRenderingInstructionArrows;
			
			instruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionBlend));
			_blendInstruction = instruction as IRenderingInstructionBlend;

			instruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionOpaque));
			_opaqueInstruction = instruction as IRenderingInstructionOpaque;

			instruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionOutline));
			_outlineInstruction = instruction as IRenderingInstructionOutline;

			instruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionShadow));
			_shadowInstruction = instruction as IRenderingInstructionShadow;

			instruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionTransparentStep));
			_transparentInstruction = instruction as IRenderingInstructionTransparentStep;

			instruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionOpaqueGhost));
			_ghostOpaqueInstruction = instruction as IRenderingInstructionOpaqueGhost;

			instruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionTransparentGhost));
			_ghostTransparentInstruction = instruction as IRenderingInstructionTransparentGhost;

			instruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionBlendAlphaGhost));
			_ghostBlendInstruction = instruction as IRenderingInstructionBlendAlphaGhost;
			
			instruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionODR));
			_odrInstruction = instruction as IRenderingInstructionODR;
			
			refreshInstructions = false;
		}

		public bool ShouldGhostArrows()
		{
			return RenderingManager.GhostArrows; 
		}		

		public override bool UseCameraData()
		{
			return useCameraClearColor;
		}

		/// <summary>
		/// Outside the low-tier, hidden and no-opaque cases, it reports updates only while an
		/// outline is showing, whose pulse changes every frame.
		/// </summary>
		public override bool HasODRUpdates()
		{
			if (RenderingManager.IsLowTierDevice() || BypassRenderingPipeline || _opaqueInstruction == null)
				return base.HasODRUpdates(); 
			
			return _glowableObjects.Count > 0 && HasFeature(Features.OUTLINE) && _outlineInstruction != null;			
		}

		#region Rendering Pipeline

		/// <summary>
		/// Fills the target from backgroundTexture tinted with the background and overlay colors.
		/// </summary>
		private void ClearWithTexture(RenderTexture destination)
		{
			_texClearMaterial.SetColor(Constants.SHADER_BKG_COLOR, backgroundColor);
			_texClearMaterial.SetColor(Constants.SHADER_COLOR, overlayColor);
			Graphics.Blit(backgroundTexture, destination, _texClearMaterial);
		}

		public override void RenderWithPipeline(RenderingPipeline2 renderingPipeline, RenderTexture source, RenderTexture destination)
		{
			// Bypass draws straight with the Unity camera using a fixed layer mask.
			if (BypassRenderingPipeline)
			{
				SetCurrentLight();
				LocalCamera.targetTexture = destination;
				LocalCamera.cullingMask = 
					(1 << RenderingManager.DEFAULT_LAYER) | 
					(1 << RenderingManager.BACKGROUND_LAYER) | 
					(1 << RenderingManager.TRANSPARENT_LAYER) |
					(1 << RenderingManager.GHOST_LAYER) | 
					(1 << RenderingManager.INVISIBLE_LAYER) | 
					(1 << RenderingManager.GHOST_TRANSPARENT_LAYER);
				ClearWithTexture(destination);
				LocalCamera.clearFlags = CameraClearFlags.Color;
				LocalCamera.Render();
			}
			else
			{
				setFallbackLLight = true;
				base.RenderWithPipeline(renderingPipeline, source, destination);
				// Without an opaque pass, only the default layer is drawn over the cleared
				// background.
				if (_opaqueInstruction == null)
				{
					LocalCamera.targetTexture = destination;
					LocalCamera.cullingMask = (1 << RenderingManager.DEFAULT_LAYER);
					ClearWithTexture(destination);
					LocalCamera.clearFlags = CameraClearFlags.Color;
					LocalCamera.Render();
				}
				else if (_odrInstruction != null && !RenderingManager.IsDirtyRendering())
				{
					_odrInstruction.EnableGhosts(HasFeature(Features.GHOSTS) && _ghostOpaqueInstruction != null);
					var col = GetOutlineColor();
					// Shifts the hue half a turn, so 0.8 becomes 1.3 and wraps to 0.3.
					if (RenderingManager.OdrOutlineColor)
					{
						Color.RGBToHSV(col, out var h, out var s, out var v);
						h = h + 0.5f;
						h -= Mathf.Floor(h);
						col = Color.HSVToRGB(h, s, v);
					}
					_odrInstruction.SetOutlineColor(col);
					_odrInstruction.SetOutlineThickness(CalculateZoomThickness());
					_odrInstruction.SetTexelSize(_texelSize);
					_odrInstruction.Render(source, destination, LocalCamera);
				}
				else
				{
					// Order: opaque with background, arrows, outline, transparent, blend, ghosts,
					// shadows, then an optional UI pass.
					_opaqueInstruction.SetBackgroundData(backgroundTexture, backgroundColor, overlayColor);
					_opaqueInstruction.SetClearDepthTexture(false);
					_opaqueInstruction.SetUseCameraData(UseCameraData());
					_opaqueInstruction.SetRenderShadows(RenderingManager.ReadyToRenderShadows);
					_opaqueInstruction.Render(source, destination, LocalCamera);
					var isInTransition = RenderingManager.IsInTransition;
					// Outlines and non-ghost arrows are suppressed while a transition runs.
					var shouldOutline =  _glowableObjects.Count > 0 && HasFeature(Features.OUTLINE) && !isInTransition;
					
					
					// Arrows are drawn here only when they are not drawn by the ghost pass.
					if (HasFeature(Features.ARROWS) && !ShouldGhostArrows() && !isInTransition)
						_arrowsInstruction?.Render(source, destination, LocalCamera);
					
					// draw outline
					if (shouldOutline && _outlineInstruction != null)
						_outlineInstruction.Render(source, destination, LocalCamera);
			
					var mask = renderingPipeline.GetTransparencyLayers();
					if (_transparentInstruction != null) {
						_transparentInstruction.SetLayers(mask);
						_transparentInstruction.SetRenderStandardObjects(false);
						_transparentInstruction.Render(source, destination, LocalCamera);
					}
				
					if (_blendInstruction != null)
					{
						_blendInstruction.SetGhost(HasFeature(Features.GHOSTS));
						_blendInstruction.SetOutline(shouldOutline);
						_blendInstruction.SetOutlineColor(GetOutlineColor());
						_blendInstruction.SetOutlineThickness(CalculateZoomThickness());
						_blendInstruction.SetTexelSize(_texelSize);
						_blendInstruction.SetLayers(mask);
						_blendInstruction.CacheOutput(RenderingManager.GetDirtyCounter() == 1);
						_blendInstruction.Render(source, destination, LocalCamera);
					}
			
					if (HasFeature(Features.GHOSTS) && _ghostOpaqueInstruction != null)
					{
						_ghostOpaqueInstruction?.IncludeArrows(HasFeature(Features.ARROWS) && ShouldGhostArrows() && !isInTransition);
						// The ghost pass gets the overlay color with alpha 0.
						_ghostOpaqueInstruction?.SetBackgroundData(backgroundTexture, backgroundColor, new Color(overlayColor.r, overlayColor.g, overlayColor.b, 0));
						_ghostOpaqueInstruction?.Render(source, destination, LocalCamera);

						if (_ghostTransparentInstruction != null) {
							_ghostTransparentInstruction.SetLayers(mask);
							_ghostTransparentInstruction.SetRenderStandardObjects(false);
							_ghostTransparentInstruction.Render(source, destination, LocalCamera);
						}
				
						if (_ghostBlendInstruction != null)
						{
							_ghostBlendInstruction.SetAlpha(RenderingManager.GhostAlpha);
							_ghostBlendInstruction.SetLayers(mask);
							_ghostBlendInstruction.Render(source, destination, LocalCamera);
						}
					}

					if (_shadowInstruction != null)
					{
						_shadowInstruction.SetRenderShadows(RenderingManager.ReadyToRenderShadows);
						_shadowInstruction.Render(source, destination, LocalCamera);
					}

					
					if (testUI)
						RenderUI(destination);					
				}
			}
		}
		
		/// <summary>
		/// Renders into the frame with a depth-only clear so the UI lies over the scene, then
		/// restores the UI camera's own target.
		/// </summary>
		private void RenderUI(RenderTexture rt)
		{
			if (UICamera != null)
			{
				var originaltargetTexture = UICamera.targetTexture;
				UICamera.targetTexture = rt;
				UICamera.clearFlags = CameraClearFlags.Depth;
				UICamera.Render();
				UICamera.targetTexture = originaltargetTexture;
			}
		}	
		
		/// <summary>
		/// Renders a full frame into the snapshot texture, adds the UI if asked, and copies the
		/// sourceRect region through a global vector packed as (min.x, min.y, max.x, max.y).
		/// </summary>
		public override void RenderSnapshot(
			RenderingPipeline2 renderingPipeline,
			RenderTexture targetTexture,
			Rect sourceRect,
			int opaqueMask,
			int transparentMask,
			bool blendBackground = false,
			Renderer background = null)
		{
			RenderTexture rt = renderingPipeline.GetRenderTextureSet().GetSnapshotRT();
			RenderWithPipeline(renderingPipeline, null, rt);
			
			if (IncludeUI)
				RenderUI(rt);
			
			Vector2 min = sourceRect.min;
			Vector2 max = sourceRect.max;
			Vector4 rect = new Vector4(min.x, min.y, max.x, max.y); 
			Shader.SetGlobalVector(Constants.SHADER_RECT, rect);

			Graphics.Blit(rt, targetTexture, _blitMaterial);
		}

		/// <summary>
		/// Lerp clamps its factor, so with a MaxIntensity below 1 the pulse never fully reaches
		/// _glowColor2.
		/// </summary>
		public override Color GetOutlineColor()
		{
			return Color.Lerp(_glowColor, _glowColor2, _intensity);
		}

		public override void PrepareShadows()
		{
			EnableShadows(); 
		}

		/// <summary>
		/// The light direction points toward the shadow camera and is moved to view space as a
		/// direction, so translation is ignored. The projection parameters pack near, far and
		/// 1/far.
		/// </summary>
		public override void SetCurrentLight()
		{
			if (RenderingManager.RenderShadows)
			{
				var shadowCamera = RenderingManager.ShadowCamera;
				var dir = -shadowCamera.transform.forward;
				var eyeDir = LocalCamera.worldToCameraMatrix.MultiplyVector(dir);
				Shader.SetGlobalVector(Constants.SHADER_VIEW_SPACE_LIGHT_DIR, new Vector4(eyeDir.x, eyeDir.y, eyeDir.z, 0));
				Shader.SetGlobalVector(Constants.SHADER_SHADOW_PROJ_PARAMS, new Vector4(1, shadowCamera.nearClipPlane, shadowCamera.farClipPlane, 1.0f / shadowCamera.farClipPlane));
				var projection = shadowCamera.projectionMatrix;
				Shader.SetGlobalMatrix(Constants.SHADER_SHADOW_PROJ, projection);
				Shader.SetGlobalMatrix(Constants.SHADER_SHADOW_VIEW, shadowCamera.worldToCameraMatrix);
			}
			else
			{
				base.SetCurrentLight();
			}
		}
		
		#endregion Rendering Pipeline
	}
}
