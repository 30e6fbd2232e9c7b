/*
 * Base class for cameras that a central rendering manager drives instead of Unity's own camera
 * loop. OnEnable registers the camera with RenderingManager at its serialized priority and
 * disables the Unity Camera, so it only draws when the pipeline calls RenderWithPipeline or
 * RenderSnapshot. Those calls push the view-space light direction and the clamped viewport into
 * global shader vectors. A dirty-frame counter decides whether the camera still needs redrawing:
 * positive values count down once per pipeline render, and negative values stay dirty until
 * released through SetDirty. Feature flags are kept as a bitmask set by ToggleFeature and read by
 * HasFeature.
 */
using System.Collections.Generic;
using LEGO.ModelSDK.Model;
using UnityEngine;

namespace LEGO.ModelSDK
{
    public abstract class RenderingCamera : MonoBehaviour
    {
        [SerializeField]
        protected int priority;
        [SerializeField]
        protected Light defaultLight;
        
        
        [SerializeField]
        public bool forceDepth;
        
        [SerializeField] 
        public Texture2D backgroundTexture;
        

        [SerializeField]
        public Color backgroundColor = Color.clear;
            
        [SerializeField]
        public Color overlayColor = Color.white;
        
        /// <summary>
        /// Plain holder for background settings, using the same defaults as the serialized fields
        /// above.
        /// </summary>
        public class BackgroundData 
        {
            public Texture2D backgroundTexture;
            public Color backgroundColor = Color.clear;
            public Color overlayColor = Color.white;
        }

        /// <summary>
        /// Number of frames a non-perpetual SetDirty keeps the camera dirty; RenderWithPipeline
        /// removes one per call.
        /// </summary>
        private const int MAX_DIRTY_FRAMES = 7;
        public Camera LocalCamera {get; private set;}
        protected List<SceneBrick> cameraBricksList;
        public List<SceneBrick> CameraBricksList => cameraBricksList;
        public Light DefaultLight { get { return defaultLight; } set { defaultLight = value; }}
        public RenderTexture PersistentRenderTexture { get; protected set; }
        
        /// <summary>
        /// Positive means that many frames are left to redraw, zero means clean, and negative means
        /// perpetually dirty, where each extra negative step is one more outstanding perpetual
        /// request.
        /// </summary>
        protected int dirtyFrames;
        public bool BypassRenderingPipeline { get; protected set; }
        public bool Suspended { get; set; }
        public bool MustFlipImage { get; set; }
        
        private int _features;
        
        protected virtual void Awake()
        {
            // Expects a Camera on the same GameObject; OnEnable, SetCurrentLight and SetViewport
            // all dereference LocalCamera.
            LocalCamera = GetComponent<Camera>();
        }

        public virtual void Init()
        {
            // Only arms the countdown when the camera is clean, so a pending count or a perpetual
            // negative value is kept.
            if (dirtyFrames == 0)
            {
                dirtyFrames = MAX_DIRTY_FRAMES;
            }
        }
        
        public void ToggleFeature(Features feature, bool on = true)
        {
            if (on)
            {
                _features |= (int)feature;
            }
            else
            {
                _features &= ~(int)feature;
            }
        }
        
        /// <summary>
        /// Reuses the existing list instead of allocating a new one; a null argument leaves the
        /// list empty but non-null.
        /// </summary>
        public void SetBricks(IEnumerable<SceneBrick> sceneBricks)
        {
            if (cameraBricksList == null)
            {
                cameraBricksList = new List<SceneBrick>();
            }
            else
            {
                cameraBricksList.Clear();
            }
            
            if (sceneBricks != null)
            {
                cameraBricksList.AddRange(sceneBricks);
            }
        }

        protected virtual void OnEnable()
        {
            RenderingManager.RegisterCamera(this, priority);
            // The Unity camera is switched off so only the rendering manager triggers its renders.
            LocalCamera.enabled = false;
        }

        private void OnDisable()
        {
            RenderingManager.UnregisterCamera(this);
        }
        
        public virtual void CleanUp()
        {
            if (PersistentRenderTexture != null)
            {
                PersistentRenderTexture.Release();
                // Nulled after Release so a second CleanUp call does nothing.
                PersistentRenderTexture = null;
            }
        }
        
        protected virtual List<SceneBrick> GetSelectedBricks()
        {
            return null;
        }
        
        public virtual Color GetOutlineColor()
        {
            return Color.green;
        }
        
        
        
        public virtual void RenderWithPipeline(RenderingPipeline2 renderingPipeline, RenderTexture source, RenderTexture destination)
        {
            if (refreshInstructions)
            {
                RefreshInstructions(renderingPipeline);
            }
            
            // Only positive counts tick down; a negative perpetual value is left as is, so IsDirty
            // stays true.
            if (dirtyFrames > 0)
            {
                dirtyFrames--; 
            }
            
            SetCurrentLight();
            SetViewport();
        }

        
        
        /// <summary>
        /// Unlike RenderWithPipeline, this neither refreshes instructions nor consumes a dirty
        /// frame.
        /// </summary>
        public virtual void RenderSnapshot(RenderingPipeline2 renderingPipeline, RenderTexture targetTexture, Rect sourceRect, int opaqueMask, int transparentMask, bool blendBackground = false, Renderer background = null)
        {
            SetCurrentLight();
            SetViewport();
        }
        
        
        
        protected bool refreshInstructions;

        public virtual void PrepareShadows()
        {
            
        }
        
        /// <summary>
        /// True only when every bit in feat is set; a mask of 0 always returns true.
        /// </summary>
        public bool HasFeature(int feat)
        {
            return (_features & feat) == feat;
        }
        
        public bool HasFeature(Features feat)
        {
            return (_features & ((int)feat)) == ((int)feat);
        }
        
        public virtual void SetDirty(bool perpetual)
        {
            // Perpetual: 5 becomes -1 and -1 becomes -2. Non-perpetual: -3 becomes -2 (one
            // perpetual request released), while -1 or any non-negative value becomes
            // MAX_DIRTY_FRAMES, so leaving the last perpetual state still gives 7 more dirty
            // frames.
            dirtyFrames = perpetual ? Mathf.Min(0, dirtyFrames) - 1 : (dirtyFrames < -1 ? dirtyFrames + 1 : MAX_DIRTY_FRAMES);
        }

        public virtual void SetDirtyOptional(bool perpetual)
        {
            // Re-dirties only a clean camera or one on its last dirty frame, so an ongoing
            // countdown or a perpetual state is not reset.
            if(dirtyFrames == 0 || dirtyFrames == 1) SetDirty(perpetual);
        }

        public bool IsDirty()
        {
            return dirtyFrames != 0;
        }
        
        public virtual bool UseCameraData()
        {
            return false;
        }
        
        protected virtual void RefreshInstructions(RenderingPipeline2 renderingPipeline){
            
        }

        public virtual void SetCurrentLight()
        {
            // Does nothing when no light is assigned, leaving the previous global light direction
            // in place.
            if(DefaultLight){
                // The direction points toward the light; MultiplyVector applies only rotation and
                // scale, and w is 0 because it is a direction, not a position.
                var dir = -DefaultLight.transform.forward;
                var sdir = LocalCamera.worldToCameraMatrix.MultiplyVector(dir);
                Shader.SetGlobalVector( Constants.SHADER_VIEW_SPACE_LIGHT_DIR, new Vector4( sdir.x, sdir.y, sdir.z, 0 ) );
                
                if (setFallbackLLight)
                {
                    RenderingManager.fallbackLight = new Vector4( sdir.x, sdir.y, sdir.z, 0 );
                }
            }
            
            
        }
        
        

        public void SetViewport()
        {
            var rect = LocalCamera.rect;
            
            var viewport = Vector4.zero;
            
            // Clamping keeps a partly off-screen rect inside 0..1: a rect from x -0.25 to 0.5
            // gives minX 0 and width 0.5.
            var minX    = Mathf.Clamp01( rect.xMin );
            var maxX    = Mathf.Clamp01( rect.xMax );

            var minY    = Mathf.Clamp01( rect.yMin );
            var maxY    = Mathf.Clamp01( rect.yMax );
            
            
            // Packed as (x, y, width, height) in normalized screen units.
            viewport.Set( minX, minY, maxX - minX, maxY - minY );

            
            Shader.SetGlobalVector( Constants.SHADER_VIEWPORT, viewport );
        }

        public bool IsViewportOutsideScreen()
        {
            var rect = LocalCamera.rect;

            // A rect that only touches an edge, such as xMin exactly 1, also counts as outside.
            if (rect.xMin >= 1 || rect.xMax <= 0 )
                return true;

            if (rect.yMin >= 1 || rect.yMax <= 0)
                return true;

            return false;
        }
        

        public virtual bool HasODRUpdates()
        {
            return false;
        }
        
        protected bool setFallbackLLight;
    }
}
