/*
 * Allocates and owns the render textures used by the rendering pipeline. The base class records
 * every texture made through CreateRenderTexture so Cleanup can release them all; Init must run
 * first, because it creates that list and Cleanup sets it to null. RenderTextureSetSimple sizes
 * its textures from the screen, optionally at half resolution, while RenderTextureSetDepthPeeling
 * takes an explicit size plus a scale for its peeling layers and temporaries. Both create their
 * snapshot texture only on first request.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LEGO.ModelSDK 
{
	public class RenderTextureSet
	{
		protected List<RenderTexture> renderTexturesList = null;

		/// <summary>
		/// Edge length of the square shadow textures; it is read when
		/// RenderTextureSetDepthPeeling.Init runs, so a change affects only later Inits.
		/// </summary>
		public static int shadowTexSize = 2048;

		public virtual void Init()
		{
			renderTexturesList = new List<RenderTexture>();
		}

		public virtual void Cleanup()
		{
			foreach( RenderTexture rt in renderTexturesList )
			{
				rt.Release();
			}

			renderTexturesList = null;
		}

		/// <summary>
		/// Creates the GPU texture immediately, defaults to point filtering and registers it for
		/// release in Cleanup.
		/// </summary>
		protected RenderTexture CreateRenderTexture( string name, int width, int height, int depth, RenderTextureFormat format, FilterMode filterMode = FilterMode.Point )
		{
			var rt = new RenderTexture( width, height, depth, format );
			rt.Create();

			rt.filterMode = filterMode;
			rt.name = name;
			renderTexturesList.Add( rt );

			return rt;
		}

		/// <summary>
		/// The base set has no snapshot texture and returns null.
		/// </summary>
		public virtual RenderTexture GetSnapshotRT() { return null; }
	}
	
	public class RenderTextureSetSimple : RenderTextureSet
	{
		public RenderTexture Main { get; private set; }
		public RenderTexture Ghost { get; private set; }
		public RenderTexture Temp { get; private set; }
		public RenderTexture Snapshot { get; private set; }

		int _width;
		int _height;

		public override void Init()
		{
			base.Init();
			Snapshot = null;

			// Half resolution uses integer division, so a 1921x1081 screen gives 960x540 textures;
			// Temp is created only in this branch.
			if( RenderingManager.UseHalfResolution() )
			{
				Main = CreateRenderTexture( "main", Screen.width/2, Screen.height/2, 24, RenderTextureFormat.ARGB32 );
				Ghost = CreateRenderTexture( "ghost", Screen.width/2, Screen.height/2, 0, RenderTextureFormat.ARGB32 );
				Temp = CreateRenderTexture( "temp", Screen.width/2, Screen.height/2, 24, RenderTextureFormat.ARGB32 );

				_width = Screen.width/2;
				_height = Screen.height/2;
			}
			else
			{
				Main = CreateRenderTexture( "main", Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32 );
				Ghost = CreateRenderTexture( "ghost", Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32 );

				_width = Screen.width;
				_height = Screen.height;
			}
		}

		/// <summary>
		/// Created on first request at the size chosen in Init; Init resets it to null so a fresh
		/// one is made after reinitialising.
		/// </summary>
		public override RenderTexture GetSnapshotRT()
		{
			if( Snapshot == null )
				Snapshot = CreateRenderTexture( "Snapshot", _width, _height, 24, RenderTextureFormat.ARGB32 );

			return Snapshot;
		}
	}
	
	public class RenderTextureSetDepthPeeling : RenderTextureSet
	{
		public RenderTexture Main { get; private set; }
		public RenderTexture Depth { get; private set; }
		public RenderTexture Mask { get; private set; }
		public RenderTexture Output { get; private set; }
		public RenderTexture Ghost { get; private set; }
		
		public RenderTexture[] DpLayer { get; private set; }
		public RenderTexture[] DpDepth { get; private set; }

		public RenderTexture Temp { get; private set; }
		public RenderTexture Temp2 { get; private set; }
		public RenderTexture Temp3 { get; private set; }

		public RenderTexture ShadowMap { get; private set; }
		public RenderTexture ShadowColor { get; private set; }
		public RenderTexture ShadowBaseTex1 { get; private set; }
		public RenderTexture ShadowBaseTex2 { get; private set; }
		
		public RenderTexture Snapshot { get; private set; }

		int _width;
		int _height;

		public void Init( int layers, int features, int width, int height, float internalSize = 1f )
		{
			base.Init();
			Snapshot = null;

			_width = width;
			_height = height;
			// Peeling layers and temporaries use the scaled size: width 1920 with internalSize
			// 0.75 gives w = 1440, while the full-size textures below keep 1920.
			int w = Mathf.RoundToInt( width * internalSize );
			int h = Mathf.RoundToInt( height * internalSize );

			Main = CreateRenderTexture( "main", width, height, 0, RenderTextureFormat.ARGB32 );
			Depth = CreateRenderTexture( "depth", width, height, 24, RenderTextureFormat.Depth );
			Mask = CreateRenderTexture( "mask", width, height, 0, RenderTextureFormat.ARGB32);
			Output = CreateRenderTexture( "output", width, height, 0, RenderTextureFormat.ARGB32 );
			Ghost = CreateRenderTexture( "ghost", width, height, 0, RenderTextureFormat.ARGB32);

			DpLayer = new RenderTexture[layers];
			for( int i = 0; i < layers; ++i )
			{
				DpLayer[i] = CreateRenderTexture( "dpLayer_" + i, w, h, 0, RenderTextureFormat.ARGB32 );
			}

			// At most two depth textures are made however many colour layers there are: 4 layers
			// give 2, 1 layer gives 1, and 0 gives empty arrays.
			int depthLayers = Mathf.Min( layers, 2 );
			DpDepth = new RenderTexture[depthLayers];
			for( int i = 0; i < depthLayers; ++i )
			{
				DpDepth[i] = CreateRenderTexture( "dpDepth_" + i, w, h, 24, RenderTextureFormat.Depth );
			}

			Temp = CreateRenderTexture( "temp", w, h, 24, RenderTextureFormat.Depth );
			Temp2 = CreateRenderTexture( "temp2", w, h, 24, RenderTextureFormat.Depth );
			Temp3 = CreateRenderTexture( "temp2", w, h, 24, RenderTextureFormat.Depth );

			int shadowSize = RenderTextureSet.shadowTexSize;
			// The shadow map stores a single float channel per texel and has a 24-bit depth
			// buffer; the other shadow textures are colour only.
			ShadowMap = CreateRenderTexture( "shadowMap", shadowSize, shadowSize, 24, RenderTextureFormat.RFloat );
			ShadowColor = CreateRenderTexture( "shadowColor", shadowSize, shadowSize, 0, RenderTextureFormat.ARGB32 );
			ShadowBaseTex1 = CreateRenderTexture( "shadowBase1", shadowSize, shadowSize, 0, RenderTextureFormat.ARGB32 );
			ShadowBaseTex2 = CreateRenderTexture( "shadowBase2", shadowSize, shadowSize, 0, RenderTextureFormat.ARGB32 );
		}

		public override RenderTexture GetSnapshotRT()
		{
			if( Snapshot == null )
				Snapshot = CreateRenderTexture( "Snapshot", _width, _height, 24, RenderTextureFormat.ARGB32 );

			return Snapshot;
		}
	}
}
