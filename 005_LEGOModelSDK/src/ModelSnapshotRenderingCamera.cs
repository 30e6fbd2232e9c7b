/*
 * Renders a model snapshot by running the pipeline's opaque, transparent and alpha-blend snapshot
 * instructions through this camera, then copies a sub-rectangle of the result into a caller's
 * texture. RenderSnapshot drives it: it resolves the instructions lazily, stores the layer masks
 * that RenderWithPipeline reads, renders, publishes the rectangle as a global shader vector and
 * blits with the material made in Awake.
 */
using UnityEngine;

namespace LEGO.ModelSDK 
{
	public class ModelSnapshotRenderingCamera : RenderingCamera
	{
		IRenderingInstructionBlendAlphaSnapshot     	_blendInstruction;
		IRenderingInstructionOpaqueSnapshot    			_opaqueInstruction;
		IRenderingInstructionTransparentSnapshot       	_transparentInstruction;

		Material _blitMaterial;

		int _opaqueMask;
		int _transparentMask;

		protected override void Awake() 
		{
			base.Awake();
			Init();
			refreshInstructions = true;

			_blitMaterial = new Material( Shader.Find( Constants.SN_BLIT_RECT ) );
		}

		protected override void RefreshInstructions( RenderingPipeline2 renderingPipeline ) 
		{
			RenderingInstruction i = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionBlendAlphaSnapshot));
			// The as casts leave a field null when the pipeline returns no instruction or one of
			// another type, which is what the null checks in RenderWithPipeline and GetSourceRT
			// rely on.
			_blendInstruction = i as IRenderingInstructionBlendAlphaSnapshot;

			i = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionOpaqueSnapshot));
			_opaqueInstruction = i as IRenderingInstructionOpaqueSnapshot;

			i = renderingPipeline.GetRenderingInstruction(typeof(IRenderingInstructionTransparentSnapshot));
			_transparentInstruction = i as IRenderingInstructionTransparentSnapshot;
			
			refreshInstructions = false;
		}

		public override void RenderWithPipeline( RenderingPipeline2 renderingPipeline, RenderTexture source, RenderTexture destination ) 
		{
			base.RenderWithPipeline(renderingPipeline, source, destination);
			
			_opaqueInstruction.SetClearFlags( CameraClearFlags.Color );
			_opaqueInstruction.SetCullingMask( _opaqueMask );
			_opaqueInstruction.SetLowTierExtraLayers( _transparentMask );
		
			// A default Color is (0,0,0,0), so the opaque pass clears to transparent black.
			var c = new Color();
			_opaqueInstruction.SetClearColor( c );
			_opaqueInstruction.Render( source, destination, LocalCamera );

			int pipelineTransparencyMask = renderingPipeline.GetTransparencyLayers();

			if( _transparentInstruction != null )
			{
				_transparentInstruction.SetCullingMask( _transparentMask );
				_transparentInstruction.SetLayers( pipelineTransparencyMask );
				_transparentInstruction.SetRenderStandardObjects( false );
				_transparentInstruction.Render( source, destination, LocalCamera );
			}

			if( _blendInstruction != null )
			{
				_blendInstruction.SetBlendBackground( false );
				_blendInstruction.SetAlpha( 1f );
				_blendInstruction.SetLayers( pipelineTransparencyMask );
				_blendInstruction.Render( source, destination, LocalCamera );
			}

			// Clear the main RT back to transparent
			RenderTextureSetDepthPeeling rtSet = renderingPipeline.GetRenderTextureSet() as RenderTextureSetDepthPeeling;
			if( rtSet != null )
			{
				LocalCamera.targetTexture = rtSet.Main;
				LocalCamera.rect = Rect.MinMaxRect( 0f, 0f, 1f, 1f );
				LocalCamera.clearFlags = CameraClearFlags.Color;
				LocalCamera.backgroundColor = Color.clear;
				// A culling mask of 0 draws no objects, so this Render only clears the depth
				// peeling set's main texture to Color.clear over the full rect.
				LocalCamera.cullingMask = 0;
				LocalCamera.Render();

				LocalCamera.targetTexture = null;
			}
		}
		
		/// <summary>
		/// Returns the blend pass output when that instruction exists, otherwise the opaque pass
		/// output.
		/// </summary>
		RenderTexture GetSourceRT() 
		{
			if( _blendInstruction != null )
				return _blendInstruction.GetOutputRT();

			return _opaqueInstruction.GetOutputRT();
		}

		public override void RenderSnapshot( RenderingPipeline2 renderingPipeline, RenderTexture targetTexture, Rect sourceRect, int opaqueMask, int transparentMask, bool blendBackground = false, Renderer background = null ) 
		{
			// Lookup runs only while no blend instruction is held, so a pipeline without one is
			// queried again on every call.
			if( _blendInstruction == null )
				RefreshInstructions( renderingPipeline );

			if( _blendInstruction != null )
				_blendInstruction.UsePipelineRT( true );

			// Stored before rendering because RenderWithPipeline reads these masks.
			_opaqueMask = opaqueMask;
			_transparentMask = transparentMask;
			
			RenderWithPipeline( renderingPipeline, null, null );
			
			var min = sourceRect.min;
			var max = sourceRect.max;
			// Packs the rect as (xMin, yMin, xMax, yMax); for example Rect(0.25, 0.25, 0.5, 0.5)
			// becomes (0.25, 0.25, 0.75, 0.75).
			Vector4 sourceRectValues = new Vector4( min.x, min.y, max.x, max.y );
			Shader.SetGlobalVector( Constants.SHADER_RECT, sourceRectValues );
			
			Graphics.Blit( GetSourceRT(), targetTexture, _blitMaterial );
		}
	}
}
