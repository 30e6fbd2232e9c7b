/*
 * Clears Unity's asset bundle cache on Start, then loads one bundle from the
 * OfflineFiles/TestAssetBundles folder under the data path, using the name and ID set in the
 * inspector. BundleType picks how the bundle is read: decoration bundles put their first texture
 * on DecoQuad, and brick geometry bundles instantiate the FBX and apply its shell normal map.
 * DownloadWebBrick builds web args for a single brick and schedules the load through
 * RequestOperator. Geometry is only instantiated once the callback reports Complete.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Storage;
using UnityEngine;
using Debug = UnityEngine.Debug;
using LEGO.ModelSDK.Model;

namespace LEGO.ModelSDK
{
	public class AssetBundleTest : MonoBehaviour {

		public enum AssetBundleType 
		{
			None,
			BrickGeometry,
			DecorationBrief
		}

		public string AssetBundleName;
		public string AssetBundleID;
		public AssetBundleType BundleType;

		public GameObject DecoQuad;

		void Start ()
		{
			// ClearCache returns a bool, and the log shows whether the clear succeeded.
			Debug.Log("Clear caching success -> " + UnityEngine.Caching.ClearCache());

			string bundlePath = UnityEngine.Application.dataPath + "/OfflineFiles/TestAssetBundles/" + AssetBundleName;


			AssetArgs args = new AssetArgs
			{ 
	            FullUrl = bundlePath,
	            ID = AssetBundleID
			};

			Debug.Log("Loading asset bundle on path " + bundlePath);

			// With BundleType left at None, neither branch runs and nothing is loaded.
			if (BundleType == AssetBundleType.DecorationBrief)
			{
				var decoAsset = AssetFactory<BundleLoader<CompoundDecorationAsset>>.Create(args, LoadMethod.FILESYSTEM) as CompoundDecorationAsset;

				Debug.Log("Decorations found in deco bundle -> " + decoAsset.Decorations.Length);

				DecoQuad.GetComponent<MeshRenderer>().material.mainTexture = decoAsset.Decorations[0];
			} 
			else if (BundleType == AssetBundleType.BrickGeometry)
			{
				var geomAsset = AssetFactory<BundleLoader<BrickGeometryAsset>>.Create(args, LoadMethod.FILESYSTEM) as BrickGeometryAsset;

				if (geomAsset.FbxGeometry != null)
				{
					var instance = Instantiate(geomAsset.FbxGeometry);
					if (geomAsset.ShellNormalMap != null)
					{
						DecoQuad.GetComponent<MeshRenderer>().material.mainTexture = geomAsset.ShellNormalMap;

						// The instantiated model is expected to have a direct child named "Shell"
						// that carries a MeshRenderer.
						var instanceShell = instance.transform.Find("Shell");
						var shellMaterial = instanceShell.GetComponent<MeshRenderer>().material;

						// Repeat makes the normal map tile for UVs outside 0..1 instead of
						// stretching its edge pixels.
						geomAsset.ShellNormalMap.wrapMode = TextureWrapMode.Repeat;

						// The _NORMALMAP keyword turns on the normal-mapped variant of Unity's
						// Standard shader, and _BumpMap is the property that variant samples.
						shellMaterial.EnableKeyword("_NORMALMAP");
						shellMaterial.SetTexture("_BumpMap", geomAsset.ShellNormalMap);
						Debug.Log("Normal map width X height -> " + geomAsset.ShellNormalMap.width + " X " + geomAsset.ShellNormalMap.height);

						instanceShell.GetComponent<MeshRenderer>().material = shellMaterial;
					}
					else
					{
						Debug.LogWarning("Could not find normal map in asset bundle " + AssetBundleName);
					}
				}
				else
				{
					Debug.LogWarning("Could not find FBX in asset bundle " + AssetBundleName);
				} 
			}
		}

		public void DownloadWebBrick()
		{
			var url = "https://assets.example/api/v1/bricks/2453";

			var args = new AssetArgs
			{
				FullUrl = url,
				ID = "2453",
				Revision = "F",
				Queries = new Dictionary<string, string> { { "Revision", "F" }, { "Platform", "ios" } },
				PreferredResponseType = ResponseRequest.OCTETSTREAM
			};

			// With LoadMethod.WEB the geometry is read only inside the ScheduleSingle callback,
			// after the status is Complete.
			var geomAsset = AssetFactory<BundleLoader<BrickGeometryAsset>>.Create(args, LoadMethod.WEB) as BrickGeometryAsset;

			RequestOperator.Instance.ScheduleSingle(geomAsset, (status, entity) =>
			{
				Debug.Log("status " + status);

				if (status == EntityStatus.Complete)
				{
					Instantiate(geomAsset.FbxGeometry);
				}
			});
		}
	}
}
