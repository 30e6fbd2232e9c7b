/*
 * Builds Unity materials for bricks and caches them by identifier: plastic, paint, decoration and
 * selection variants. A single instance is created on first access to Instance, and its
 * constructor fills the transparency table before any Construct method can read it. Each Construct
 * method builds an identifier and looks it up in AssetCache. On a miss it copies the properties of
 * a base material into a new material, registers it under that identifier, and then increments
 * MaterialReferenceCounter by name whether the lookup hit or missed. The static useCustomPipeline
 * and ContentChecker settings affect every call that follows.
 */
using UnityEngine;
using LEGO.ModelSDK.Assets;
using static LEGO.DBILib.SurfaceDescription;
using System.Collections.Generic;

namespace LEGO.ModelSDK.Model
{
	public class MaterialFactory
	{
		////PUBLIC MEMBERS

		public enum BlendMode
		{
			/// <summary>
			/// Modes are read by casting a material's mode float to this enum, so the order fixes
			/// the numbers: Opaque 0, Cutout 1, Fade 2, Transparent 3.
			/// </summary>
			Opaque,
			Cutout,
			Fade,
			Transparent
		}

		/// <summary>
		/// These prefixes are prepended to resource ids, so GetMaterialResource("21") looks up
		/// "LEGOMaterials/21".
		/// </summary>
		public const string LEGO_MATS = "LEGOMaterials/";
		public const string PHYS_MATS = "PhysicalMaterials/";
		public const string SPEC_MATS = "SpecialMaterials/";

		// Singleton instance
		private static MaterialFactory _instance;
		public Dictionary<string, Mesh> commonCombinedMeshes = new Dictionary<string, Mesh>();
		/// <summary>
		/// This is optional. When it is unset, a missing material is only logged, because every
		/// call goes through the null-conditional operator.
		/// </summary>
		public static IContentChecker ContentChecker;

		/// <summary>
		/// The constructor is private, so Instance is the only way to create the factory.
		/// </summary>
		private MaterialFactory()
		{
			InitTransparencyData();
		}

		private void InitTransparencyData()
		{
			_transparencyData = new Dictionary<string, Vector4>();
			// Keys are material ids compared as strings. The components are read back in
			// ConstructPlasticMaterial as x blend factor, y emittance, z fresnel and w
			// transmittance.
			_transparencyData.Add("40", new Vector4(0.5f, 0.75f, 1.0f, 0.95f));
			_transparencyData.Add("41", new Vector4(0.2f, 0.5f, 3.0f, 0.15f));
			_transparencyData.Add("42", new Vector4(0.5f, 1.0f, 1.0f, 0.7f));
			_transparencyData.Add("43", new Vector4(3.0f, 0.1f, 2.0f, 0.4f));
			_transparencyData.Add("44", new Vector4(1.0f, 0.5f, 1.5f, 0.82f));
			_transparencyData.Add("48", new Vector4(2.0f, 0.2f, 2.0f, 0.5f));
			_transparencyData.Add("49", new Vector4(0.5f, 0.5f, 1.5f, 0.92f));
			_transparencyData.Add("111", new Vector4(0.0f, 0.5f, 1.0f, 0.5f));
			_transparencyData.Add("117", new Vector4(0.5f, 0.75f, 1.0f, 0.92f));
			_transparencyData.Add("182", new Vector4(0.5f, 0.5f, 1.5f, 0.5f));
		}

		public Material GetMaterialResource(string id)
		{
			// Because id is reassigned here, the warning message shows the full prefixed path.
			id = LEGO_MATS + id;
			Material material = AssetCache.GetAddResource<Material>(id);

			if (material == null)
			{
				var msg = $"Couldn't find material '{id}'. Reverting to material '1' instead.";
				LEGOLogger.LogWarning(msg);
				ContentChecker?.RecordError(ContentErrorType.Inconsistency, msg);

				return AssetCache.GetAddResource<Material>($"{LEGO_MATS}1");
			}

			return material;
		}

		public Material ConstructSelectionStencilMaterial(Material original, string identifier)
		{
			// The copy takes the original's shader and properties, so the stencil changes below
			// leave the original untouched.
			Material selectionMaterial = new Material(original);
			selectionMaterial.SetFloat(Constants.SHADER_STENCIL_MASK, Constants.SELECTION_STENCIL_ID);
			selectionMaterial.SetFloat(Constants.SHADER_STENCIL_OP, 2f); // Change the stencil operation to 'replace' for the stencil pass of shaders
			selectionMaterial.name = identifier;

			return selectionMaterial;
		}

		/// <summary>
		/// This works like the stencil variant, and also writes the caller's mark value into the
		/// shader.
		/// </summary>
		public Material ConstructSelectionMarkMaterial(Material original, string identifier, float mark)
		{
			Material selectionMaterial = new Material(original);
			selectionMaterial.SetFloat(Constants.SHADER_MARK, mark);
			selectionMaterial.SetFloat(Constants.SHADER_STENCIL_MASK, Constants.SELECTION_STENCIL_ID);
			selectionMaterial.SetFloat(Constants.SHADER_STENCIL_OP, 2f); // Change the stencil operation to 'replace' for the stencil pass of shaders
			selectionMaterial.name = identifier;


			// The transparency properties are carried over only when the original exposes the
			// blend factor.
			if (original.HasProperty(Constants.SHADER_BL_FACTOR))
			{
				selectionMaterial.SetFloat(Constants.SHADER_BL_FACTOR, original.GetFloat(Constants.SHADER_BL_FACTOR));
				selectionMaterial.SetFloat(Constants.SHADER_TR_EMITTANCE, original.GetFloat(Constants.SHADER_TR_EMITTANCE));
				selectionMaterial.SetFloat(Constants.SHADER_TR_FRESNEL, original.GetFloat(Constants.SHADER_TR_FRESNEL));
				selectionMaterial.SetFloat(Constants.SHADER_TR_TRANSMITTANCE, original.GetFloat(Constants.SHADER_TR_TRANSMITTANCE));
			}

			return selectionMaterial;
		}

		// ConstructPlasticMaterial: Issue changing colors of existing materials, replace it with a new material instance
		public Material ConstructPlasticMaterial(string materialId, DBILib.SurfaceDescription.Shader shader, string tag, Texture2D normalMap)
		{
			// Hack to add the normalMap info to the name since internally the multiple plates have the same tag
			var identifier = normalMap != null ? $"{materialId}_{shader}_{tag}" : $"{materialId}_{shader}";
			// Because the tag is included only when there is a normal map, materials without one
			// are shared across tags.
			Material unityMaterial = AssetCache.GetResource<Material>(identifier);
			if (unityMaterial == null)
			{
				// This material supplies the colour and blend mode. The base material found below
				// supplies the shader.
				unityMaterial = GetMaterialResource(materialId);

				Material baseMaterial = null;
				// Without the custom pipeline, a shader value S is first looked up as
				// "PhysicalMaterials/Standard/SStd", then as "PhysicalMaterials/S".
				if (!useCustomPipeline)
				{
					baseMaterial = AssetCache.GetAddResource<Material>($"{PHYS_MATS}Standard/{shader}Std");
				}
				if (baseMaterial == null)
				{
					baseMaterial = AssetCache.GetAddResource<Material>($"{PHYS_MATS}{shader}");
				}
				if (baseMaterial != null)
				{
					var newMaterial = new Material(baseMaterial.shader);
					newMaterial.CopyPropertiesFromMaterial(baseMaterial);
					// A mode of 2 (Fade) or 3 (Transparent) takes the transparent path. Any other
					// mode keeps the base material's blending and copies only the colour.
					var itemMode = (BlendMode)unityMaterial.GetFloat(Constants.SHADER_MODE);
					if (itemMode == BlendMode.Fade || itemMode == BlendMode.Transparent)
					{
						Color itemColor = unityMaterial.color;
						// When an id has no profile in the table, a default is used whose w
						// component is the grey-scale value of the item colour.
						Vector4 transparencyProfile = _transparencyData.ContainsKey(materialId) ? _transparencyData[materialId] : new Vector4(2.0f, 0.2f, 2.0f, Utils.GreyScale(itemColor.r, itemColor.g, itemColor.b));

						newMaterial.SetFloat(Constants.SHADER_MODE, (float)MaterialFactory.BlendMode.Fade);
						newMaterial.SetInt(Constants.SHADER_SRC_BLEND, (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
						newMaterial.SetInt(Constants.SHADER_DST_BLEND, (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
						// The mask leaves out the alpha channel, so the alpha channel is not
						// written.
						int mask = (int)(UnityEngine.Rendering.ColorWriteMask.Red | UnityEngine.Rendering.ColorWriteMask.Green | UnityEngine.Rendering.ColorWriteMask.Blue);
						newMaterial.SetInt(Constants.SHADER_COLOR_MASK, mask);
						newMaterial.SetFloat(Constants.SHADER_STENCIL_OP, 0f);
						newMaterial.SetInt(Constants.SHADER_Z_WRITE, 0);
						newMaterial.SetFloat(Constants.SHADER_CULL_MODE, 0f);
						newMaterial.SetFloat(Constants.SHADER_BL_FACTOR, transparencyProfile.x);
						newMaterial.SetFloat(Constants.SHADER_TR_EMITTANCE, transparencyProfile.y);
						newMaterial.SetFloat(Constants.SHADER_TR_FRESNEL, transparencyProfile.z);
						newMaterial.SetFloat(Constants.SHADER_TR_TRANSMITTANCE, transparencyProfile.w);
						newMaterial.DisableKeyword(Constants.KW_ALPHATEST_ON);
						newMaterial.EnableKeyword(Constants.KW_ALPHABLEND_ON);
						newMaterial.EnableKeyword(Constants.KW_NORMALMAP);
						newMaterial.DisableKeyword(Constants.KW_ALPHAPREMULTIPLY_ON);
						// 3000 is Unity's Transparent render queue, so these materials draw after
						// opaque geometry.
						newMaterial.renderQueue = 3000;

						// The stored colour is adjusted with the transmittance from the profile
						// rather than copied as is.
						newMaterial.color = Utils.AdjustForAbsorbance(unityMaterial.color, transparencyProfile.w);
					}
					else
					{
						newMaterial.color = unityMaterial.color;
					}
					unityMaterial = newMaterial;

					// The normal map is applied after either colour path, so opaque and
					// transparent materials both get it.
					if (normalMap != null)
					{
						unityMaterial.EnableKeyword(Constants.KW_NORMALMAP);
						normalMap.wrapMode = TextureWrapMode.Repeat;
						unityMaterial.SetTexture(Constants.SHADER_BUMP_MAP, normalMap);
					}

					unityMaterial.name = identifier;
					// Registering the material here makes later calls with the same identifier
					// return this instance.
					AssetCache.AddResource(unityMaterial, identifier);
				}
				else
				{
					LEGOLogger.LogWarning("Can't find physical material '{0}'", shader.ToString());
					// This fallback copy is not added to the cache, so each call that reaches this
					// branch creates another material.
					unityMaterial = new Material(unityMaterial);
				}
			}
			// The count goes up on cache hits too, once for every material handed out.
			MaterialReferenceCounter.Increment(unityMaterial.name);
			return unityMaterial;
		}

		public Material ConstructPaintMaterial(string materialId, Texture2D texture)
		{
			// The texture name is part of the key, so each texture gets its own paint material.
			var identifier = $"{materialId}{Constants.MP_PAINT}{texture.name}";
			Material unityMaterial = AssetCache.GetResource<Material>(identifier);
			if (unityMaterial == null)
			{
				// The base is whatever is cached under the bare materialId, with no prefix added.
				Material baseMaterial = AssetCache.GetResource<Material>(materialId);
				var newMaterial = new Material(baseMaterial.shader);
				newMaterial.CopyPropertiesFromMaterial(baseMaterial);
				if (texture != null)
				{
					// The wrap and filter settings change the texture object itself, so every user
					// of that texture is affected.
					texture.wrapMode = TextureWrapMode.Clamp;
					texture.filterMode = FilterMode.Bilinear;
					newMaterial.SetTexture(Constants.SHADER_PAINT_MAP, texture);
				}
				unityMaterial = newMaterial;
				unityMaterial.name = identifier;
				AssetCache.AddResource(unityMaterial, identifier);
			}
			MaterialReferenceCounter.Increment(unityMaterial.name);
			return unityMaterial;
		}

		// Gets a new Material using a decoration or a cached one for another decoration
		public Material ConstructDecorationMaterial(Texture2D texture, bool isSticker = false)
		{
			Material decoMaterial = null;
			// With no texture, every call shares the single material keyed by MP_SHARED.
			var identifier = $"{Constants.MP_DECORATION}{(texture != null ? texture.name : Constants.MP_SHARED)}";
			decoMaterial = AssetCache.GetResource<Material>(identifier);
			if (decoMaterial == null)
			{
				Material baseMaterial = null;
				if (!useCustomPipeline)
				{
					// As with plastic, the "DecorationStd" variant is preferred unless the custom
					// pipeline is on, and "Decoration" is used as the fallback.
					baseMaterial = AssetCache.GetAddResource<Material>($"{SPEC_MATS}DecorationStd");
				}
				if (baseMaterial == null)
				{
					baseMaterial = AssetCache.GetAddResource<Material>($"{SPEC_MATS}Decoration");
				}
				var newMaterial = new Material(baseMaterial.shader);
				newMaterial.CopyPropertiesFromMaterial(baseMaterial);
				if (texture != null)
				{
					// Decorations have texture mapping, so those will share the same material only if the texture is the same,
					// otherwise they must have a new material to set the texture
					texture.wrapMode = TextureWrapMode.Clamp;
					texture.filterMode = FilterMode.Bilinear;
					newMaterial.SetTexture(Constants.SHADER_MAIN_TEX, texture);

					newMaterial.EnableKeyword(Constants.KW_SPECULARHIGHLIGHTS_OFF);
					newMaterial.SetFloat(Constants.SHADER_SPECULAR_HIGHLIGHTS, 0);
				}

				if (isSticker)
				{
					// Stickers turn off colour on both sides. Other decorations keep whatever the
					// base material sets.
					newMaterial.DisableKeyword(Constants.KW_COLOR_ON_BOTH_SIDES);
				}

				// The foil keyword is turned off for every decoration material, sticker or not.
				newMaterial.DisableKeyword(Constants.KW_FOIL_EFFECT);
				decoMaterial = newMaterial;
				decoMaterial.name = identifier;
				AssetCache.AddResource(decoMaterial, identifier);
			}
			MaterialReferenceCounter.Increment(decoMaterial.name);
			return decoMaterial;
		}

		// Dictionary id-based mapping of transparent materials with transparency profiles
		private Dictionary<string, Vector4> _transparencyData;

		// Singleton: invoke to ensure only 1 instance exists
		public static MaterialFactory Instance
		{
			get
			{
				// The instance is created on first access, and the same instance is returned from
				// then on.
				if (_instance == null)
				{
					_instance = new MaterialFactory();
				}
				return _instance;
			}
		}

		/// <summary>
		/// This flag is read only when a material is first built. Cached materials keep the base
		/// they were built with, so set it before construction starts.
		/// </summary>
		public static bool useCustomPipeline = false;
	}
}
