/*
 * Simple pipeline that picks up IRenderingInstructionSimple instructions, builds a
 * RenderTextureSetSimple and initializes each prototype. Instructions derived from
 * RenderingInstructionSimple get the pipeline reference; any other implementer gets only the
 * texture set. GetRenderingInstruction comes from the base, so new instances get only the texture
 * set.
 */
using System;
using UnityEngine;

namespace LEGO.ModelSDK
{
    public class RenderingInstructionSimple : RenderingInstruction, IRenderingInstructionSimple
    {
        protected RenderingPipeline2Simple renderingPipeline;

        public virtual void Initialize(RenderingPipeline2Simple pipeline)
        {
            this.renderingPipeline = pipeline;
            Initialize(renderingPipeline.GetRenderTextureSet());
        }
    }
    public class RenderingPipeline2Simple : RenderingPipeline2
    {
        public override Type GetRequiredInterface()
        {
            return typeof(IRenderingInstructionSimple);
        }

        public override void Initialize()
        {
            base.Initialize();

            RenderTextureSetSimple simpleTextureSet = new RenderTextureSetSimple();
            simpleTextureSet.Init();
            renderTextureSet = simpleTextureSet;

            foreach (RenderingInstruction instr in renderingInstructionList)
            {
                RenderingInstructionSimple instrSimple = instr as RenderingInstructionSimple;
                // A type can implement IRenderingInstructionSimple without deriving from
                // RenderingInstructionSimple; such types go to the else branch.
                if (instrSimple != null)
                {
                    instrSimple.Initialize(this);
                }
                else
                {
                    instr.Initialize(simpleTextureSet);
                }
            }
        }
    }
}
