/*
 * RenderingPipeline2 finds the RenderingInstruction subclasses that match the interface from
 * GetRequiredInterface and, in Initialize, makes one prototype of each. GetRenderingInstruction
 * gives back a new instance of the first prototype that matches the requested interface,
 * initialized with the shared renderTextureSet. Initialize in this class never creates
 * renderTextureSet; derived pipelines assign it. RenderingInstructionDepthPeeling keeps a
 * reference to its depth-peeling pipeline and takes that pipeline's texture set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.ModelSDK
{
    public abstract class RenderingPipeline2
    {
        public abstract Type GetRequiredInterface();

        protected List<RenderingInstruction> renderingInstructionList = new List<RenderingInstruction>();

        protected RenderTextureSet renderTextureSet;

        public virtual void Initialize()
        {
            List<Type> instructionTypes = RenderingInstruction.GetSubclasses(GetRequiredInterface());
            // Clearing first means a second Initialize replaces the prototypes rather than adding
            // duplicates.
            renderingInstructionList.Clear();
            
            foreach (Type t in instructionTypes)
            {
                // Activator.CreateInstance needs a public parameterless constructor on each
                // instruction type.
                RenderingInstruction instruction = Activator.CreateInstance(t) as RenderingInstruction;
                renderingInstructionList.Add(instruction);
            }
        }
        
        public virtual RenderingInstruction GetRenderingInstruction(Type interfaceType)
        {
            foreach (RenderingInstruction instr in renderingInstructionList)
            {
                // IsAssignableFrom also accepts subclasses, and the first match in list order
                // wins.
                if (interfaceType.IsAssignableFrom(instr.GetType()))
                {
                    // make and initialize a new instance every time a 
                    // client requests one
                    RenderingInstruction newInstruction = Activator.CreateInstance(instr.GetType()) as RenderingInstruction;
                    newInstruction.Initialize(renderTextureSet);
                    return newInstruction;
                }
            }

            // Returns null when no prototype implements the requested interface.
            return null;
        }

        public virtual RenderTextureSet GetRenderTextureSet()
        {
            return renderTextureSet;
        }

        public virtual void RenderShadowMap(Camera shadowCamera, Camera softShadowCamera, GameObject basePlaneObject) {
            
        }

        public virtual void Cleanup()
        {
            // The null-conditional makes Cleanup a no-op when no texture set was ever assigned.
            renderTextureSet?.Cleanup();
        }
        
        public virtual int GetTransparencyLayers() 
        { 
            // The base pipeline reports zero transparency layers, and the depth-peeling pipeline
            // overrides this.
            return 0; 
        }
    }


    public class RenderingInstructionDepthPeeling : RenderingInstruction, IRenderingInstructionDepthPeeling
    {
        protected RenderingPipeline2DepthPeeling renderingPipeline;

        public virtual void Initialize(RenderingPipeline2DepthPeeling pipeline)
        {
            this.renderingPipeline = pipeline;
            // This reads the pipeline's texture set, so the pipeline must assign it before calling
            // this method.
            Initialize(renderingPipeline.GetRenderTextureSet());
        }

        public virtual void RenderShadowMap(Camera shadowCamera, Camera softShadowCamera, GameObject basePlaneObject) 
        {
            
        }

    }
}
