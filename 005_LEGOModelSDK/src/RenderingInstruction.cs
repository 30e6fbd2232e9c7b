/*
 * Base type for the steps of a rendering pipeline, each drawing into or between render textures.
 * Subclasses get a RenderTextureSet and a clear material from Initialize, and the camera from
 * Render, so overrides call the base methods first. GetSubclasses uses reflection to find concrete
 * step types by the interfaces they implement. The clear helpers reconfigure the shared camera or
 * global stencil state, so callers must not expect those settings to be preserved afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace LEGO.ModelSDK
{

    public abstract class RenderingInstruction
    {
        /// <summary>
        /// Scans this assembly for every subclass, direct or indirect and including abstract ones,
        /// and keeps those that implement all the given interfaces. With no arguments, every
        /// subclass is returned. GetInterfaces also reports interfaces inherited from base classes,
        /// so a subclass matches through its parent's interfaces too.
        /// </summary>
        public static List<Type> GetSubclasses(params Type[] types)
        {
            var types1 = typeof(RenderingInstruction).Assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(RenderingInstruction)));

            var list = new List<Type>();

            foreach (var t1 in types1)
            {
                var add = true;
                 
                 var interfaces = t1.GetInterfaces();
                 
                 for (var j = 0; j < types.Length; j++)
                 {
                     var found = false;
                     
                     for (var i = 0; i < interfaces.Length; i++)
                     {
                         if(interfaces[i] == types[j])
                         {
                             found = true;
                             break;
                         }
                     } 
                     
                     if(!found)
                     {
                         add = false;
                         break;    
                     }
                 }
                 
                 if (add)
                     list.Add(t1);
            }
            
            return list;
        }

        protected RenderTextureSet renderTextureSet;
        protected Camera currentCamera;
        protected Material  clearRTMaterial;
        
         
        public virtual void Render(RenderTexture source, RenderTexture destination, Camera currentCamera)
        {
            // Stored so that helpers such as ClearTextureDepth can reuse the camera later in the
            // same render.
            this.currentCamera = currentCamera;
        }

        public virtual void Initialize(RenderTextureSet renderTextureSet)
        {
            this.renderTextureSet = renderTextureSet;
            clearRTMaterial = RenderingManager.AssetCache.GetMaterial(Constants.SN_NP_CLEAR);
        }
        
        public virtual RenderTexture GetOutputRT()
        {
            return null;
        }
        
        protected void ClearTextureDepth(RenderTexture renderTexture)
        {
            currentCamera.targetTexture = renderTexture;
            // An empty culling mask draws no objects, so the render only performs the depth clear;
            // target, mask and clear flags stay changed on the camera afterwards.
            currentCamera.cullingMask = 0;
            currentCamera.clearFlags = CameraClearFlags.Depth;
            currentCamera.Render();
        }

        public void ClearColorBuffer(RenderTexture tex, Color c)
        {
            // Stencil mask 0 with Always/Keep makes the clear pass ignore and preserve the stencil
            // buffer while it writes colour c.
            Shader.SetGlobalFloat(Constants.SHADER_STENCIL_MASK, 0f);
            Shader.SetGlobalFloat(Constants.SHADER_STENCIL_OP, (float) StencilOp.Keep);
            Shader.SetGlobalFloat(Constants.SHADER_STENCIL_COMP, (float) CompareFunction.Always);
            Shader.SetGlobalColor(Constants.SHADER_COLOR, c);
            // A null source is passed because the clear material takes its colour from the global
            // set above.
            Graphics.Blit(null, tex, clearRTMaterial);
        }
        
        public RenderingInstruction GetRenderingInstruction()
        {
            return this;
        }
        
        protected static void EnableMaterialKeyword(Material material, string keyword, bool enable)
        {
            if (enable)
                material.EnableKeyword(keyword);
            else
                material.DisableKeyword(keyword);
        }
    }
}
