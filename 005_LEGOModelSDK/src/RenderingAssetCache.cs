/*
 * Caches one Material per shader name so repeated requests return the same instance, while shaders
 * are looked up by name.
 */
using UnityEngine;
using System.Collections.Generic;

namespace LEGO.ModelSDK 
{
	public class RenderingAssetCache 
	{
		Dictionary<string,Material> materials = new Dictionary<string, Material>();
		Dictionary<string,Shader> shaders = new Dictionary<string, Shader>();

		public void Reset()
		{
			materials = new Dictionary<string, Material>();
			shaders = new Dictionary<string, Shader>();
		}
		
		/// <summary>
		/// Materials are keyed by shader name; Reset drops all cached entries, so later calls
		/// create new instances.
		/// </summary>
		public Material GetMaterial( string name ) 
		{
			if( materials.ContainsKey( name ) ) 
				return materials[name];

			var m = new Material( GetShader( name ) );
			materials.Add( name, m );

			return m;
		}

		public Shader GetShader( string name ) 
		{
			if( shaders.ContainsKey( name ) ) 
				return shaders[name];

			return Shader.Find( name );
		}
	}
}
