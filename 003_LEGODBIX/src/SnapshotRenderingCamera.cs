/*
 * Renders an offscreen snapshot through three pipeline passes and crops the result into a caller's
 * texture. RenderSnapshot stores the layer masks, background renderer and blend flag in fields. It
 * then calls RenderWithPipeline with a null source and destination, so the passes write into their
 * own targets. GetSourceRT picks the last available pass output, and a blit driven by SHADER_RECT
 * copies the requested rectangle into targetTexture.
 */
using LEGO.ModelSDK;
using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Version of the RenderingCamera for snapshots in DBIX.
    /// </summary>
    public class SnapshotRenderingCamera : RenderingCamera
    {
        /// <summary>
        /// Defaults that apply until the first RenderSnapshot; afterwards they keep the last masks
        /// passed in, including for any later direct RenderWithPipeline call.
        /// </summary>
        private int _opaqueMask = 1 << RenderingManager.OPAQUE_LAYER;
        private int _transparentMask = 1 << RenderingManager.TRANSPARENT_LAYER;

        private IRenderingInstructionBlendAlphaSnapshot _blendInstruction;
        private IRenderingInstructionOpaqueSnapshot _opaqueInstruction;
        private IRenderingInstructionTransparentSnapshot _transparentInstruction;
        private Material _blitMaterial;
        private Renderer _background;
        /// <summary>
        /// The background renderer and blend flag likewise persist from the last RenderSnapshot.
        /// </summary>
        private bool _blendBackground;

        protected override void Awake()
        {
            base.Awake();
            // Init is called when the instance is created since we have multiple instances that need to be initialized.
            Init();
            refreshInstructions = true;
            _blitMaterial = RenderingManager.AssetCache.GetMaterial(Constants.SN_BLIT_RECT);
        }

        protected override void RefreshInstructions(RenderingPipeline2 renderingPipeline)
        {
            _blendInstruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionBlendAlphaSnapshot)) as IRenderingInstructionBlendAlphaSnapshot;
            _opaqueInstruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionOpaqueSnapshot)) as IRenderingInstructionOpaqueSnapshot;
            _transparentInstruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionTransparentSnapshot)) as IRenderingInstructionTransparentSnapshot;
            refreshInstructions = false;
        }

        public override void RenderWithPipeline(RenderingPipeline2 renderingPipeline, RenderTexture source, RenderTexture destination)
        {
            base.RenderWithPipeline(renderingPipeline, source, destination);

            if (_background != null)
            {
                // A background material with a main texture replaces backgroundTexture; the as
                // cast yields null if that texture is not a Texture2D.
                var mat = _background.sharedMaterial;
                if (mat.HasProperty(Constants.SHADER_MAIN_TEX))
                {
                    backgroundTexture = mat.mainTexture as Texture2D;
                }
            }

            _opaqueInstruction.SetCullingMask(_opaqueMask);
            // The opaque pass also receives the transparent mask as its low-tier extra layers.
            _opaqueInstruction.SetLowTierExtraLayers(_transparentMask);

            // Set source texture to the background instruction
            _opaqueInstruction.SetBackgroundData(backgroundTexture, backgroundColor, overlayColor);

            _opaqueInstruction.Render(source, destination, LocalCamera);

            int transparencyLayers = renderingPipeline.GetTransparencyLayers();
            if (_transparentInstruction != null)
            {
                _transparentInstruction.SetCullingMask(_transparentMask);
                _transparentInstruction.SetLayers(transparencyLayers);
                _transparentInstruction.SetRenderStandardObjects(false);
                _transparentInstruction.Render(source, destination, LocalCamera);
            }

            if (_blendInstruction != null)
            {
                _blendInstruction.SetBlendBackground(_blendBackground);
                _blendInstruction.SetAlpha(1);
                _blendInstruction.SetLayers(transparencyLayers);
                _blendInstruction.Render(source, destination, LocalCamera);
            }
        }

        /// <summary>
        /// Prefers the blend pass output and otherwise uses the opaque pass output.
        /// </summary>
        private RenderTexture GetSourceRT()
        {
            if (_blendInstruction != null)
            {
                return _blendInstruction.GetOutputRT();
            }
            else
            {
                return _opaqueInstruction.GetOutputRT();
            }
        }

        public override void RenderSnapshot(RenderingPipeline2 renderingPipeline, RenderTexture targetTexture, Rect sourceRect, int opaqueMask, int transparentMask, bool blendBackground = false, Renderer background = null)
        {
            // Fetches the instructions lazily when the blend instruction is missing, so a snapshot
            // works even if RefreshInstructions has not run yet.
            if (_blendInstruction == null)
            {
                RefreshInstructions(renderingPipeline);
            }

            if (_blendInstruction != null)
            {
                // Tells the blend pass to use the pipeline's render texture.
                _blendInstruction.UsePipelineRT(true);
            }

            _opaqueMask = opaqueMask;
            _transparentMask = transparentMask;
            _background = background;
            _blendBackground = blendBackground;
            // Because the source and destination are null, the result is read back through
            // GetSourceRT rather than from a destination texture.
            RenderWithPipeline(renderingPipeline, null, null);

            // Do blitting offset
            Vector2 p1 = sourceRect.min;
            Vector2 p2 = sourceRect.max;
            // The rect is passed as its min and max corners: x 0.25, y 0, width 0.5 and height 1
            // become (0.25, 0, 0.75, 1).
            Vector4 rect = new Vector4(p1.x, p1.y, p2.x, p2.y);
            Shader.SetGlobalVector(Constants.SHADER_RECT, rect);
            Graphics.Blit(GetSourceRT(), targetTexture, _blitMaterial);
        }
    }
}
