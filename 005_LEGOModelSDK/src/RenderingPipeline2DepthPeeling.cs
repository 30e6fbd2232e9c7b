/*
 * Depth-peeling pipeline that only picks up IRenderingInstructionDepthPeeling instructions and
 * builds a three-layer depth-peeling texture set at the current screen size. It binds each
 * prototype instruction to itself. Its GetRenderingInstruction also hands the pipeline to new
 * instances, and RenderShadowMap passes the call to every prototype.
 */
using System;
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingPipeline2DepthPeeling : RenderingPipeline2
    {
        public override Type GetRequiredInterface()
        {
            return typeof(IRenderingInstructionDepthPeeling);
        }

        public override void Initialize()
        {
            // The base creates the prototypes first; the texture set is assigned next, so that
            // Initialize(this) in the loop below can read it through GetRenderTextureSet.
            base.Initialize();
            

            RenderTextureSetDepthPeeling depthPeelingRenderTextureSet = new RenderTextureSetDepthPeeling();
            // The 3 here matches GetTransparencyLayers; the screen size is read once, when this
            // call runs.
            depthPeelingRenderTextureSet.Init(3, 0, RenderingManager.ScreenWidth, RenderingManager.ScreenHeight);
            renderTextureSet = depthPeelingRenderTextureSet;

            foreach (RenderingInstruction instr in renderingInstructionList)
            {
                (instr as RenderingInstructionDepthPeeling).Initialize(this);
            }
        }

        /// <summary>
        /// Unlike the base, each new instance gets Initialize(this), so it holds the pipeline
        /// reference as well as the texture set.
        /// </summary>
        public override RenderingInstruction GetRenderingInstruction(Type interfaceType)
        {
            foreach (RenderingInstruction instr in renderingInstructionList)
            {
                if (interfaceType.IsAssignableFrom(instr.GetType()))
                {
                    // make and initialize a new instance every time a 
                    // client requests one
                    RenderingInstruction newInstruction = Activator.CreateInstance(instr.GetType()) as RenderingInstruction;
                    (newInstruction as RenderingInstructionDepthPeeling).Initialize(this);
                    return newInstruction;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Shadow maps are rendered by the prototypes in renderingInstructionList, not by instances
        /// handed out through GetRenderingInstruction.
        /// </summary>
        public override void RenderShadowMap(Camera shadowCamera, Camera softShadowCamera, GameObject basePlaneObject) 
        {
            foreach (RenderingInstruction instr in renderingInstructionList)
            {
                (instr as RenderingInstructionDepthPeeling).RenderShadowMap(shadowCamera, softShadowCamera, basePlaneObject);
            }
        }

        public override int GetTransparencyLayers()
        {
            return 3;
        }
    }
}
