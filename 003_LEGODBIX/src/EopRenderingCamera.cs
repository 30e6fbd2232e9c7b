/*
 * Renders the EOP stage into a persistent screen-sized texture and copies that into the frame,
 * reusing the stored image on frames where a full render is not needed. Init creates the texture
 * once and caches the EopManager button images. RenderWithPipeline decides from the dirty state
 * and the manager's counters whether to redraw. A redraw blits the shader-drawn background and
 * then runs the opaque, transparent and blend passes into the persistent texture. On every frame
 * PrepareBackground pushes colours, viewport and button data to the background material and global
 * shader state.
 */
using LEGO.DBIX.UI.EOP;
using LEGO.ModelSDK;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EopManager = LEGO.DBIX.UI.EOP.EopManager;

namespace LEGO.DBIX
{
    /// <summary>
    /// Version of the oneSKU RenderingCamera that supports the new background effect for EOP.
    /// </summary>
    public class EopRenderingCamera : RenderingCamera
    {
        /// <summary>
        /// Taken from EopManager in Init; its colour tints the passes through SHADER_COLOR, and its
        /// alpha drives the blend pass.
        /// </summary>
        private Image _backgroundImage;
        private IRenderingInstructionBlendAlpha _blendInstruction;
        private IRenderingInstructionOpaqueLiteEop _opaqueInstruction;
        private IRenderingInstructionTransparentEop _transparentInstruction;
        private IRenderingInstructionCopyViewport _copyViewportInstruction;
        private Material _eopBackgroundMaterial;
        private EopManager _cachedEopManager;

        /// <summary>
        /// Button images and canvas groups that PrepareBackground reads on each frame to feed icon
        /// textures, rotations and fades to the background shader.
        /// </summary>
        private Image _buttonCollapseImage;
        private CanvasGroup _buttonCollapseCanvasGroup;
        private Image _buttonZoomImage1;
        private Image _buttonZoomImage2;
        private CanvasGroup _buttonZoomCanvasGroup;

        /// <summary>
        /// Fetched lazily from this GameObject and cached; the lookup repeats for as long as it
        /// returns null.
        /// </summary>
        private EopManager EopManager
        {
            get
            {
                if (_cachedEopManager == null)
                {
                    _cachedEopManager = GetComponent<EopManager>();
                }
                return _cachedEopManager;
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            // Init is called when the instance is created since we have multiple instances that need to be initialized.
            Init();
        }

        /// <summary>
        /// True while dirtyFrames is above zero.
        /// </summary>
        public bool IsLingering()
        {
            return dirtyFrames > 0;
        }

        /// <summary>
        /// Created only once, and later calls keep the existing texture even if the screen size
        /// changes. With half resolution a 1920x1080 screen gives 960x540, and odd sizes round down
        /// through integer division. No depth buffer is allocated.
        /// </summary>
        private void CreateRenderTexture()
        {
            if (PersistentRenderTexture == null)
            {
                if (RenderingManager.UseHalfResolution())
                {
                    PersistentRenderTexture = new RenderTexture(Screen.width / 2, Screen.height / 2, 0, RenderTextureFormat.ARGB32);
                } else
                {
                    PersistentRenderTexture = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
                }
                PersistentRenderTexture.Create();
                PersistentRenderTexture.name = "EopDirtyRT";
            }
        }

        public override void Init()
        {
            base.Init();

            CreateRenderTexture();

            // Requires an EopManager on the same GameObject. The collapse button needs at least
            // one image animator and the zoom button at least two.
            _backgroundImage = GetComponent<EopManager>().GetBackgroundImage();

            refreshInstructions = true;

            _eopBackgroundMaterial = RenderingManager.AssetCache.GetMaterial(Constants.SN_EOP_BACKGROUND);

            _buttonCollapseImage = EopManager.eopCollapseButton.imageAnimators[0].GetComponent<Image>();
            _buttonZoomImage1 = EopManager.eopZoomButton.imageAnimators[0].GetComponent<Image>();
            _buttonZoomImage2 = EopManager.eopZoomButton.imageAnimators[1].GetComponent<Image>();

            _buttonCollapseCanvasGroup = EopManager.eopCollapseButton.GetComponent<CanvasGroup>();
            _buttonZoomCanvasGroup = EopManager.eopZoomButton.GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// Updates the list of bricks that have been added to the EOP stage.
        /// </summary>
        /// <param name="brickList">List of EopBrickGroups, where each group's bricks are in the same position.</param>
        public void UpdateBrickList(List<EopBrickGroup> brickList)
        {
            // The list is reused: it is created on the first call and emptied on later ones, so it
            // holds only the latest brick set.
            if (cameraBricksList == null)
            {
                cameraBricksList = new List<ModelSDK.Model.SceneBrick>();
            }
            else
            {
                cameraBricksList.Clear();
            }

            foreach (EopBrickGroup eopBrickGroup in brickList)
            {
                foreach (EopBrick brick in eopBrickGroup.Bricks)
                {
                    // Groups are flattened, and only bricks whose own GameObject is active are
                    // kept; an empty brickList leaves the list empty.
                    if (brick.gameObject.activeSelf)
                    {
                        cameraBricksList.Add(brick.SceneBrick);
                    }
                }
            }

        }

        protected override void RefreshInstructions(RenderingPipeline2 renderingPipeline)
        {
            _blendInstruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionBlendAlpha)) as IRenderingInstructionBlendAlpha;
            _opaqueInstruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionOpaqueLiteEop)) as IRenderingInstructionOpaqueLiteEop;
            _transparentInstruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionTransparentEop)) as IRenderingInstructionTransparentEop;
            _copyViewportInstruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionCopyViewport)) as IRenderingInstructionCopyViewport;
            refreshInstructions = false;
        }

        public override void RenderWithPipeline(RenderingPipeline2 renderingPipeline, RenderTexture source, RenderTexture destination)
        {
            base.RenderWithPipeline(renderingPipeline, source, destination);

            var light = RenderingManager.fallbackLight;
            Shader.SetGlobalVector(Constants.SHADER_VIEW_SPACE_LIGHT_DIR, new Vector4(light.x, light.y, light.z, 0));
            Shader.SetGlobalColor(Constants.SHADER_COLOR, _backgroundImage.color);

            bool useDirtyRenderTexture = false;
            RenderTexture dirtyRT = null;

            if (PersistentRenderTexture != null)
            {
                dirtyRT = PersistentRenderTexture;

                int dirtyCounter = RenderingManager.GetDirtyCounter();

                // The cached image is reused when the camera is not dirty, or when the manager's
                // dirty counter is 0, 1 or 2. A dirty camera with a counter of 5 or -1 renders
                // fully, while one with a counter of 1 reuses the image.
                if (!IsDirty() || (dirtyCounter >= 0 && dirtyCounter <= 2))
                {
                    useDirtyRenderTexture = true;
                }
            }

            // A forced refresh overrides both conditions and always renders fully.
            if (RenderingManager.ShouldForceEopRefresh())
            {
                useDirtyRenderTexture = false;
            }

            // The opaque instruction's own target is preferred for the background; when it has
            // none, the persistent texture takes its place, so both may be the same texture.
            var currentRT = _opaqueInstruction.GetRenderTexture();
            if(currentRT == null)
            { // when it's the last render instruction currentRT won't be set
                currentRT = dirtyRT;
            }

            // Runs on both branches, so material colours, viewport and button data are refreshed
            // on every frame.
            PrepareBackground(currentRT, dirtyRT);

            if (useDirtyRenderTexture == false)
            {
                // In this situation, we need to generate a new output image in the target
                Graphics.Blit(source, currentRT, _eopBackgroundMaterial, 0);

                // After the background blit, the opaque, transparent and blend passes all draw
                // into the persistent texture rather than destination, which is what lets later
                // frames reuse it.
                _opaqueInstruction.Render(source, dirtyRT, LocalCamera);

                int transparencyLayers = renderingPipeline.GetTransparencyLayers();
                if (_transparentInstruction != null)
                {
                    _transparentInstruction.SetLayers(transparencyLayers);
                    _transparentInstruction.SetRenderStandardObjects(false);
                    _transparentInstruction.Render(source, dirtyRT, LocalCamera);
                }

                if (_blendInstruction != null)
                {
                    // The blend strength follows the background image alpha.
                    _blendInstruction.SetAlpha(_backgroundImage.color.a);
                    _blendInstruction.SetLayers(transparencyLayers);
                    _blendInstruction.Render(source, dirtyRT, LocalCamera);
                }

                // SHADER_COLOR holds the background image colour during the passes and is reset to
                // white on both branches before the copy.
                Shader.SetGlobalColor(Constants.SHADER_COLOR, Color.white);
            }
            else
            {
                // In this situation we want to skip the opaque and transparent render passes and use the persistent
                // render texture, in order to save on draw calls.
                Shader.SetGlobalColor(Constants.SHADER_COLOR, Color.white);
            }

            // Copies the persistent texture into destination using the manager's copy-rect mesh,
            // flipped when MustFlipImage is set.
            if (_copyViewportInstruction != null)
            {
                _copyViewportInstruction.SetCopyMesh(RenderingManager.GetCopyRectMesh());
                _copyViewportInstruction.SetFlipImage(MustFlipImage);
                _copyViewportInstruction.SetSourceTexture(dirtyRT);
                _copyViewportInstruction.Render(source, destination, LocalCamera);
            }

            // In half-resolution mode the camera renders once more straight to the screen with an
            // empty culling mask and no clearing, so no objects are drawn by this call.
            if(RenderingManager.UseHalfResolution())
            {
                LocalCamera.cullingMask = 0;
                LocalCamera.clearFlags = CameraClearFlags.Nothing;
                LocalCamera.targetTexture = null;
                LocalCamera.Render();
            }
        }

        /// <summary>
        /// The button colour is the franchise background colour at 75% brightness with zero alpha,
        /// so (0.8, 0.4, 0.2) becomes (0.6, 0.3, 0.15, 0).
        /// </summary>
        private void PrepareBackground(RenderTexture rt, RenderTexture blendTexture)
        {
            var bgcol = EopManager.FranchiseData.GetEopBackgroundColor();
            bgcol.r *= 0.75f;
            bgcol.g *= 0.75f;
            bgcol.b *= 0.75f;
            bgcol.a = 0.0f;
            var outlineColor = EopManager.FranchiseData.GetEopOutlineColor();
            var thick = EopManager.FranchiseData.GetEopOutlineThickness();
            // The material's background colour comes from EopManager's current value, not from the
            // franchise data.
            _eopBackgroundMaterial.SetColor(Constants.SHADER_BKG_COLOR, EopManager.EopBackgroundCurrentColor);
            _eopBackgroundMaterial.SetColor(Constants.SHADER_OUTLINE_COLOR, outlineColor);
            _eopBackgroundMaterial.SetColor(Constants.SHADER_BUTTON_COLOR, bgcol);


            var viewportSize = LocalCamera.rect;
            // Trims the camera rect to the 0..1 screen range. With x -0.1 and width 0.5 the result
            // is min 0 and width 0.4. With x 0.8 and width 0.5 the result is min 0.8, and the
            // width is clamped to 0.2.
            var viewportMin = Mathf.Clamp01(viewportSize.min.x);
            var viewportMinY = Mathf.Clamp01(viewportSize.min.y);
            float viewportWidth = Mathf.Clamp(viewportSize.width - viewportMin + viewportSize.min.x, 0.0f, 1.0f - viewportMin);
            float viewportHeight = Mathf.Clamp(viewportSize.height - viewportMinY + viewportSize.min.y, 0.0f, 1.0f - viewportMinY);

            Shader.SetGlobalVector(Constants.SHADER_VIEWPORT, new Vector4(viewportMin, viewportMinY, viewportWidth, viewportHeight));
            var buttonCollapseRectTransform = EopManager.eopCollapseButton.transform as RectTransform;

            // Screen-pixel width of the collapse button. In the vector below, y scales it by
            // CurvaturePercent, z is the outline thickness, and w falls back to 1 when the
            // thickness is zero or negative.
            var buttonCollapseSize = GetScreenSize(buttonCollapseRectTransform);
            Shader.SetGlobalVector(Constants.SHADER_EXTRA_DATA,
                new Vector4(buttonCollapseSize,
                           buttonCollapseSize * EopManager.CurvaturePercent,
                           thick,
                           thick > 0 ? thick : 1.0f));

            _eopBackgroundMaterial.SetTexture(Constants.SHADER_ICON_TEX2, _buttonCollapseImage.sprite.texture);
            // Icon rotation in radians from the local z Euler angle; the sin and cos pairs of both
            // buttons are packed into SHADER_SIN_COS at the end.
            var angleC1 = _buttonCollapseImage.transform.localEulerAngles.z * Mathf.Deg2Rad;
            var sinC1 = Mathf.Sin(angleC1);
            var cosC1 = Mathf.Cos(angleC1);
            // The fade is the canvas group alpha, or 0 when the icon is inactive in the hierarchy
            // or IsFourPlusSku is true. The collapse button feeds the slot-2 uniforms and the zoom
            // button the slot-1 uniforms.
            var c1Fade = _buttonCollapseImage.gameObject.activeInHierarchy && DbixApplication.Instance.IsFourPlusSku() == false ? _buttonCollapseCanvasGroup.alpha : 0.0f;
            Shader.SetGlobalFloat(Constants.SHADER_BUTTON2_FADE, c1Fade);

            _eopBackgroundMaterial.SetTexture(Constants.SHADER_ICON_TEX1, _buttonZoomImage1.sprite.texture);
            var angleB1 = _buttonZoomImage1.transform.localEulerAngles.z * Mathf.Deg2Rad;
            var sinB1 = Mathf.Sin(angleB1);
            var cosB1 = Mathf.Cos(angleB1);
            var b1Fade = _buttonZoomImage1.gameObject.activeInHierarchy && DbixApplication.Instance.IsFourPlusSku() == false ? _buttonZoomCanvasGroup.alpha : 0.0f;
            Shader.SetGlobalFloat(Constants.SHADER_BUTTON1_FADE, b1Fade);

            // The order is zoom sin, zoom cos, collapse sin, collapse cos.
            _eopBackgroundMaterial.SetVector(Constants.SHADER_SIN_COS, new Vector4(sinB1, cosB1, sinC1, cosC1));
        }

        /// <summary>
        /// Width in screen pixels. GetWorldCorners returns bottom-left, top-left, top-right,
        /// bottom-right, so corners 0 and 3 span the bottom edge.
        /// </summary>
        private float GetScreenSize(RectTransform rectTransform)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            var min = LocalCamera.WorldToScreenPoint(corners[0]);
            var max = LocalCamera.WorldToScreenPoint(corners[3]);

            return max.x - min.x;
        }
    }
}
