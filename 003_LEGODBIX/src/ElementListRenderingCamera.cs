/*
 * Renders the element list camera as a fixed chain of pipeline passes and holds on-demand
 * rendering off for a while after setup. Awake initialises the camera and flags the instructions
 * for fetching. RefreshInstructions looks each instruction up by interface type and starts the
 * warm-up coroutine. RenderWithPipeline then runs the opaque, transparent, blend and UI passes in
 * that order, each writing into the same destination.
 */
using LEGO.DBIX;
using LEGO.ModelSDK;
using System.Collections;
using UnityEngine;


namespace LEGO.DBIX
{
    /// <summary>
    /// Version of the RenderingCamera for the ElementListRenderingCamera in DBIX.
    /// </summary>
    public class ElementListRenderingCamera : RenderingCamera
    {
        [SerializeField]
        private GameObject uiRootObject;

        /// <summary>
        /// Looked up by interface type in RefreshInstructions; the as cast leaves a field null when
        /// the pipeline's instruction is not of that type, and the optional passes are then
        /// skipped.
        /// </summary>
        private IRenderingInstructionBlendAlpha _blendInstruction;
        private IRenderingInstructionOpaqueLiteEList _opaqueInstruction;
        private IRenderingInstructionTransparent _transparentInstruction;
        private IRenderingInstructionUI _uiInstruction;
        /// <summary>
        /// Handle for the running CoEnableODR so OnDestroy can stop it; cleared when the coroutine
        /// finishes.
        /// </summary>
        private Coroutine _odrStartCoroutine = null;


        protected override void Awake()
        {
            base.Awake();
            // Init is called when the instance is created since we have multiple instances that need to be initialized.
            Init();
            refreshInstructions = true;
        }

        protected override void RefreshInstructions(RenderingPipeline2 renderingPipeline)
        {
            _blendInstruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionBlendAlpha)) as IRenderingInstructionBlendAlpha;
            _opaqueInstruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionOpaqueLiteEList)) as IRenderingInstructionOpaqueLiteEList;
            _transparentInstruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionTransparent)) as IRenderingInstructionTransparent;
            _uiInstruction = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionUI)) as IRenderingInstructionUI;
            refreshInstructions = false;

            // Each refresh starts a new warm-up coroutine and keeps its handle.
            _odrStartCoroutine = StartCoroutine(CoEnableODR());
        }

        IEnumerator CoEnableODR()
        {
            // The null-conditional calls make these a no-op when no controller instance exists.
            OnDemandRenderingController.Instance?.StartOnDemandRendering(false);   //turn off OnDemand rendering while we are setting up the camera etc.
            OnDemandRenderingController.Instance?.ActivateInput(true);

            // Startup rendering contains animations at 0.5 and 1 seconds
            yield return new WaitForSeconds(10f);

            // On-demand rendering is allowed again only after the 10 second wait.
            OnDemandRenderingController.Instance?.StartOnDemandRendering(true);
            _odrStartCoroutine = null;
        }

        private void OnDestroy()
        {
            // Stops a pending warm-up and clears its handle.
            if (_odrStartCoroutine != null)
            {
                StopCoroutine(_odrStartCoroutine);
                _odrStartCoroutine = null;
            }
        }

        public override void RenderWithPipeline(RenderingPipeline2 renderingPipeline, RenderTexture source, RenderTexture destination)
        {
            base.RenderWithPipeline(renderingPipeline, source, destination);

            // Set source texture to the background instruction
            _opaqueInstruction.SetBackgroundData(backgroundTexture, backgroundColor, overlayColor);

            // The opaque pass writes first; the later passes draw on top of its result in
            // destination.
            _opaqueInstruction.Render(source, destination, LocalCamera);

            int transparencyLayers = renderingPipeline.GetTransparencyLayers();
            if (_transparentInstruction != null)
            {
                // The transparent and blend passes share the pipeline's layer count, and standard
                // objects are left out of the transparent pass.
                _transparentInstruction.SetLayers(transparencyLayers);
                _transparentInstruction.SetRenderStandardObjects(false);
                _transparentInstruction.Render(source, destination, LocalCamera);
            }

            if (_blendInstruction != null)
            {
                // Alpha 1 blends the transparent layers at full strength, unlike the EOP camera,
                // which uses the background image alpha.
                _blendInstruction.SetAlpha(1);
                _blendInstruction.SetLayers(transparencyLayers);
                _blendInstruction.Render(source, destination, LocalCamera);
            }

            if (_uiInstruction != null)
            {
                // The UI pass reads the composited destination as its blend texture and renders
                // back into it, so it must run last.
                _uiInstruction.SetBlendTexture(destination);
                _uiInstruction.Render(source, destination, LocalCamera);
            }
        }
    }
}
