/*
 * Builds and manages the scene objects for one brick. For each part it copies the geometry, swaps
 * common sub-parts (knobs, tubes, pins) for cached prefabs and merges their meshes, then assigns
 * plastic, paint, decoration or sticker materials. It also places the part from its bone
 * transforms and can build colliders from the part's meta XML. A Setup overload must run first,
 * because it creates PartsMap, Renderers and PartsRenderers, which every later call reads.
 * Renderers and TransparentRendererList drive the visibility layers and the selection material
 * swaps, which _materialBuffer makes reversible. The bounds cached in _brickBounds are recomputed
 * on request and shifted by TranslateTo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using LEGO.DBILib;
using LEGO.ModelSDK.Assets;
using UnityEngine;

namespace LEGO.ModelSDK.Model
{
	public class SceneBrick : MonoBehaviour
	{
		/// <summary>
		/// The draft whose bundle assets (geometry, decoration briefs, sticker decorations) are
		/// looked up by id during construction and material setup.
		/// </summary>
		public CompoundEntity Draft { get; private set; }

		public Brick Brick { get; private set; }

		/// <summary>
		/// Flat list of every part renderer, read by SetLayers, the bounds methods and the
		/// selection backup/restore. Construct, AddParts and ReplaceRenderers extend or edit it.
		/// </summary>
		public List<Renderer> Renderers { get; private set; }

		/// <summary>
		/// Per instantiated part object, the renderers CreatePart collected from it, inactive
		/// children included. AddParts uses Dictionary.Add, so a key that is already present
		/// throws.
		/// </summary>
		public Dictionary<GameObject, List<Renderer>> PartsRenderers { get; private set; }

		public Bag         Bag            { get; set; }
		/// <summary>
		/// Maps each instantiated part object back to its Part. CreatePart overwrites entries,
		/// while AddToPartsMap keeps the first one.
		/// </summary>
		public Dictionary<GameObject, Part>       PartsMap       { get; private set; }
		/// <summary>
		/// Rebuilt on every Construct call, one entry per Part. Its first or last value supplies
		/// the root pose.
		/// </summary>
		public Dictionary<Part, Transform> BrickParts     { get; private set; }
		/// <summary>
		/// Set only when the brick has exactly one part; otherwise it keeps its previous value
		/// (null on a fresh component).
		/// </summary>
		public string               SizeIndicator  { get; private set; }
		/// <summary>
		/// Reads Brick, so it throws until a Setup overload has assigned it.
		/// </summary>
		public string Id => Brick.Design.Id.ToString();
		public bool IsStickerBrick { get; private set; }
		/// <summary>
		/// Starts at the enum's zero value, so a SetVisibility call with that same value returns
		/// early without touching any layers.
		/// </summary>
		public SceneBrickVisibility Visibility { get; private set; }
		public bool IsGhosted => Visibility == SceneBrickVisibility.Ghosted;
		public bool IsVisible => Visibility == SceneBrickVisibility.Visible;
		public bool IsHidden => Visibility == SceneBrickVisibility.Hidden;

		/// <summary>
		/// The material each renderer had before a selection override. BackupMaterials fills it and
		/// RestoreMaterials empties it.
		/// </summary>
		private Dictionary<Renderer, Material> _materialBuffer = new Dictionary<Renderer, Material>();
		private Bounds _brickBounds;
		/// <summary>
		/// Shared by all instances. When it is null, content errors are only logged, and
		/// SetDecorations returns false at the first error instead of continuing.
		/// </summary>
		public static IContentChecker ContentChecker;
		/// <summary>
		/// Passed to AddCurvatureRadius and ProcessMesh on every geometry and common-part mesh this
		/// class touches.
		/// </summary>
		private readonly float _maxRadius = 1000000f;
		/// <summary>
		/// Renderers whose material render queue is at Transparent or later, registered without
		/// duplicates by HandleTransparentBrick. SetLayers moves them after Renderers, so their
		/// transparent layer wins for renderers that appear in both lists.
		/// </summary>
		public List<Renderer> TransparentRendererList = new List<Renderer>();
		// the currnect interpolated mark value
		// we will set it on a certain value just before a selection mark material is created
		private float _currentMark;

		/// <summary>
		/// Returns the bounds of the whole brick, including the skinned parts
		/// </summary>
		public Bounds GetBrickBounds()
		{
			// Stays a zero-size box at the origin until CalculateBounds or CalculateVerticesBounds
			// runs.
			return _brickBounds;
		}

		#region Brick construction

		/// <summary>
		/// Used to setup a new target brick when using the Draft Editor
		/// </summary>
		public bool Setup(CompoundEntity draft, Brick brick)
		{
			// Only resets state; nothing is built and no bounds are computed. The caller must
			// supply parts through CreatePart, AddParts or AddToPartsMap. TransparentRendererList
			// is not reset here.
			Draft      = draft;
			Brick      = brick;
			IsStickerBrick = Brick.IsStickerBrick();
			PartsMap = new Dictionary<GameObject, Part>();
			Renderers      = new List<Renderer>();
			PartsRenderers = new Dictionary<GameObject, List<Renderer>>();

			return true;
		}

		/// <summary>
		/// Used to setup a new brick when using the Draft Editor
		/// </summary>
		public bool Setup(BrickDraft draft, Brick brick, bool useFirstPart = true, bool isModelBrick = true, bool buildColisionVolumes = false)
		{
			Draft          = draft;
			Brick          = brick;
			Renderers      = new List<Renderer>();
			PartsRenderers = new Dictionary<GameObject, List<Renderer>>();
			PartsMap       = new Dictionary<GameObject, Part>();
			IsStickerBrick = Brick.IsStickerBrick();
			// On failure the method returns before bounds and SizeIndicator are set. Parts built
			// before the failure stay parented under this object.
			if(!Construct(isModelBrick, useFirstPart, buildColisionVolumes))
				return false;

			// Uses the default includeSkin = true, so skinned renderers count toward the framing
			// box.
			CalculateBounds();
			// if there's only one part, there will be a specific size indicator
			if(brick.Parts.Count == 1)
				SizeIndicator = (draft.GetDataEntities()[0] as BrickGeometryAsset)?.PartMetaData?.ElementLength;
			return true;
		}

		/// <summary>
		/// Returns false and keeps the existing mapping when the object is already a key.
		/// </summary>
		public bool AddToPartsMap(Part part, GameObject go)
		{
			if(!PartsMap.ContainsKey(go))
			{
				PartsMap[go] = part;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Both objects must already be keys in PartsRenderers, or the lookup throws. Only the flat
		/// Renderers list changes; PartsRenderers keeps both entries.
		/// </summary>
		public void ReplaceRenderers(GameObject removePart, GameObject addPart)
		{
			List<Renderer> removeRenderers = PartsRenderers[removePart];
			List<Renderer> AddRenders = PartsRenderers[addPart];
			foreach(Renderer r in removeRenderers)
				Renderers.Remove(r);
			Renderers.AddRange(AddRenders);
		}

		/// <summary>
		/// True as soon as any surface colour has alpha below 0.99. For example, surfaces with
		/// alpha 1.0 and 0.5 give true at the second surface. A part with no surfaces gives false.
		/// </summary>
		private static bool IsPartTransparent(Part part)
		{
			bool isTransparent = false;
			foreach(var surface in part.Surfaces)
			{
				var color = MaterialFactory.Instance.GetMaterialResource(surface.ColorId.ToString()).color;
				if(color.a < 0.99f)
				{
					isTransparent = true;
					break;
				}
			}
			return isTransparent;
		}

		/// <summary>
		/// result is assigned before any step can fail, so the caller receives the object even when
		/// false is returned. Common parts are rebuilt before the renderers are collected, so the
		/// merged knob/tube renderers are included in PartsRenderers.
		/// </summary>
		public bool CreatePart(Part part, string partId, GameObject fbxGeom, bool isFoilBrick, out GameObject result)
		{
			var newObject = Instantiate(fbxGeom);
			result = newObject;
			PartsMap[newObject] = part;
			newObject.name = partId;
			PopulateCommonParts(newObject.transform, IsPartTransparent(part), partId);
			// Passing true includes inactive children, so decoration surfaces that are hidden
			// later still get layer and shadow settings and appear in the renderer lists.
			var renderers = newObject.GetComponentsInChildren<Renderer>(true);
			foreach(var r in renderers)
			{
				r.receiveShadows = false;
				r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				r.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
				r.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
				r.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
				// Every renderer starts on the opaque layer; HandleTransparentBrick later moves
				// the transparent ones.
				r.gameObject.layer = (int)RenderingManager.OPAQUE_LAYER;
				// Keeps skinned bounds current while off screen, which CalculateBounds relies on
				// when it reads renderer bounds.
				if(r is SkinnedMeshRenderer skinR)
					skinR.updateWhenOffscreen = true;
			}
			var rendererlist = new List<Renderer>(renderers);

			// Only PartsRenderers is filled here. The caller extends the flat Renderers list, as
			// Construct does right after this call.
			PartsRenderers.Add(newObject, rendererlist);

			// Set materials
			if(!IsStickerBrick)
			{
				SetMaterials(newObject, part.Surfaces, isFoilBrick);
				// A decoration failure returns false after materials are set, leaving the object
				// in PartsMap and PartsRenderers.
				if(!SetDecorations(newObject, part.Decorations))
					return false;

				// Runs after SetDecorations because ApplyFoilBrickFix checks which decoration
				// surfaces SetDecorations activated.
				if(isFoilBrick)
				{
					GetFoilBrickObjects(part, newObject, out MeshRenderer back, out MeshRenderer front, out MeshRenderer shell, out MeshRenderer backShell);
					ApplyFoilBrickFix(newObject, back, front, shell, backShell);
					
					// The foil decoration renderers are registered by render queue here, since
					// SetMaterials skips HandleTransparentBrick on foil shells.
					if(front != null)
					{
						HandleTransparentBrick(front);
					}
					if(back != null)
					{
						HandleTransparentBrick(back);
					}
				}
			}
			else
			{
				SetupSticker(newObject, part.Sticker.Decoration);
			}

			return true;
		}

		/// <summary>
		/// Dictionary.Add throws if a part object is already registered. Every renderer is also
		/// appended to the flat list.
		/// </summary>
		public void AddParts(Dictionary<GameObject, List<Renderer>> partRenderers)
		{
			foreach(var pair in partRenderers)
			{
				PartsRenderers.Add(pair.Key, pair.Value);
				Renderers.AddRange(pair.Value);
			}
		}

		/// <summary>
		/// Turning on records each renderer's current material and then swaps in a stencil
		/// material. Turning off restores the recorded materials.
		/// </summary>
		public void ToggleSelectionStencil(bool on)
		{
			if(on)
			{
				BackupMaterials((rend) =>
				{
					ApplySelectionStencilMaterial(rend);
				});
			}
			else
			{
				RestoreMaterials();
			}
		}

		public void ToggleSelectionMark(bool on, float mark)
		{
			if(on)
			{
				// Must be stored before BackupMaterials, because ApplySelectionMarkMaterial reads
				// it for both the material id and the mark value.
				_currentMark = mark;
				BackupMaterials((rend) =>
				{
					ApplySelectionMarkMaterial(rend);
				});
			}
			else
			{
				RestoreMaterials();
			}
		}

		public void SetVisibility(SceneBrickVisibility visibility)
		{
			// Avoids re-walking every renderer when the state is unchanged.
			if(Visibility == visibility)
				return;

			Visibility = visibility;
			switch(visibility)
			{
				case SceneBrickVisibility.Visible:
					SetLayers(RenderingManager.OPAQUE_LAYER, RenderingManager.TRANSPARENT_LAYER);
					break;
				case SceneBrickVisibility.Ghosted:
					SetLayers(RenderingManager.GHOST_LAYER, RenderingManager.GHOST_TRANSPARENT_LAYER);
					break;
				case SceneBrickVisibility.Hidden:
					// Hidden puts opaque and transparent renderers on the same invisible layer.
					SetLayers(RenderingManager.INVISIBLE_LAYER, RenderingManager.INVISIBLE_LAYER);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(visibility), visibility, null);
			}
		}

		private void SetLayers(RenderingLayer opaque, RenderingLayer transparent)
		{
			// Opaque pass first, then the transparent list overrides it for its members.
			foreach(var renderer in Renderers)
				renderer.gameObject.layer = (int)opaque;
			foreach(var renderer in TransparentRendererList)
				renderer.gameObject.layer = (int)transparent;
		}

		/// <summary>
		/// Calculates the bounding box to be used for camera positioning and framing
		/// </summary>
		public bool CalculateBounds(bool includeSkin = true)
		{
			// The first qualifying renderer seeds the box and later ones are encapsulated.
			// Example: boxes centred at (0,0,0) and (3,0,0), each size 2, give min x −1 and max x
			// 4, so centre 1.5 and size 5 on x. The method returns false with default bounds when
			// no renderer qualifies, for example when includeSkin is false and all renderers are
			// skinned.
			_brickBounds = default;
			var initiated = false;
			foreach(var rends in Renderers)
			{
				if(includeSkin || !(rends is SkinnedMeshRenderer))
				{
					if(initiated)
						_brickBounds.Encapsulate(rends.bounds);
					else
					{
						_brickBounds = rends.bounds;
						initiated    = true;
					}
				}
			}
			return initiated;
		}

		/// <summary>
		/// Calculates the bounds by iterating over every vertice composing the brick
		/// </summary>
		public void CalculateVerticesBounds()
		{
			// Uses world-space vertex positions instead of renderer boxes. Renderers whose own
			// GameObject is inactive (activeSelf) are skipped. If no vertex is found, the bounds
			// stay a zero box at the origin.
			var init = true;
			var bounds   = new Bounds();
			foreach(var rends in Renderers)
			{
				if(rends.gameObject.activeSelf)
				{
					var meshFilter = rends.GetComponent<MeshFilter>();
					if(meshFilter != null)
					{
						// Mesh vertices are local, so TransformPoint converts each one to world
						// space before it is encapsulated.
						var mesh = meshFilter.sharedMesh;
						var transform = rends.transform;
						foreach(var v in mesh.vertices)
						{
							var pos = transform.TransformPoint(v);
							if(init)
							{
								bounds = new Bounds(pos, Vector3.zero);
								init   = false;
							}
							else
								bounds.Encapsulate(pos);
						}
					}
					else
					{
						var skinRend = rends.gameObject.GetComponent<SkinnedMeshRenderer>();
						if(skinRend != null)
						{
							Mesh baked    = new Mesh();
							// Skinned renderers have no MeshFilter, so the current pose is baked
							// into a fresh mesh to get deformed vertex positions.
							skinRend.BakeMesh(baked);
							var theMesh = baked;
							var transform = rends.transform;
							foreach(var v in theMesh.vertices)
							{
								var pos = transform.TransformPoint(v);
								if(init)
								{
									bounds = new Bounds(pos, Vector3.zero);
									init   = false;
								}
								else
									bounds.Encapsulate(pos);
							}
						}
					}
				}
			}

			_brickBounds = bounds;
		}

		/// <summary>
		/// Assigns world poses in depth-first pre-order, advancing idx before each child. Example:
		/// root with children A (child A1) and B gets bones 0, then A 1, A1 2, B 3. partBones must
		/// follow that order. Traversal stops setting poses once idx passes the array end.
		/// </summary>
		private void SetBoneTransformationRecursively(Transform bone, Bone[] partBones, ref int idx)
		{
			if(idx < partBones.Length)
			{
				bone.transform.position   = partBones[idx].Transformation.Position.UnityValue.ToUnityVector3();
				bone.transform.rotation   = partBones[idx].Transformation.Rotation.UnityValue.ToUnityQuaternion();
				for(var i = 0; i < bone.childCount; i++)
				{
					idx = idx + 1;
					SetBoneTransformationRecursively(bone.GetChild(i), partBones, ref idx);
				}
			}
		}

		// Takes the XML data that was processed by the API and extracts scene object geometry from the brick set
		// (several brick parts). Each part is a constructed GameObject that can be treated as a node in the Unity scene.
		private bool Construct(bool isModelBrick, bool useFirstPart, bool buildCollisionVolumes)
		{
			// Recreated each call, so calling Construct again on the same component forgets
			// earlier part transforms.
			BrickParts = new Dictionary<Part, Transform>();
			var success = true;
			
			foreach(var part in Brick.Parts)
			{
				var partId = Brick.GetBrickPartInstanceID(part, isModelBrick);
				// The id must resolve to a BrickGeometryAsset; otherwise geoAsset is null and the
				// next line throws.
				var geoAsset = Draft.GetBundleAssetWithID(partId) as BrickGeometryAsset;
				var fbx = geoAsset.FbxGeometry;

				fbx.AddCurvatureRadius(_maxRadius);

				success = CreatePart(part, partId, fbx, geoAsset.IsFoil(), out var newPart);
				// Sticker parts keep the instantiated pose; other parts are placed from their
				// bones.
				if(!Brick.IsStickerBrick())
					PositionPart(part, newPart, isModelBrick);

				// Recorded before the success check, so a failed part is still kept, parented and
				// counted in Renderers. Add throws if the same Part appears twice in Brick.Parts.
				BrickParts.Add(part, newPart.transform);

				Renderers.AddRange(PartsRenderers[newPart]);

				// Stops at the first failing part. The root-pose and parenting steps below still
				// run for the parts built so far.
				if(!success)
					break;

				if(buildCollisionVolumes)
				{
					// Collision brick construction
					CreatePartCollisionVolumes(newPart, geoAsset.MetaXml);
				}
			}

			// Throws when Brick.Parts is empty, since BrickParts then has no values.
			var brickTransform = useFirstPart ? BrickParts.Values.First() : BrickParts.Values.Last();
			transform.position = brickTransform.transform.position;
			transform.rotation = brickTransform.transform.rotation;
			// Parents keep their world pose while being reparented, then the root moves to the
			// origin. The chosen part therefore ends at the origin with identity rotation, and the
			// others keep their offsets from it. For example, a chosen part at (5,0,0) moves
			// everything by −5 on x.
			if(!isModelBrick)
			{
				foreach(var pair in BrickParts)
				{
					pair.Value.SetParent(transform, true);
				}

				transform.position = Vector3.zero;
				transform.rotation = Quaternion.identity;
			}
			else
			{
				// Model bricks keep the root at the chosen part's pose, so parts stay exactly
				// where their bones placed them.
				foreach(var pair in BrickParts)
				{
					pair.Value.SetParent(transform, true);
				}
			}

			return success;
		}

		private void PositionPart(Part part, GameObject newPart, bool isModelBrick)
		{
			var bones = part.Bones;
			// bones[0] carries the part's own pose; a part with no bones throws here.
			var root = bones[0];
			newPart.transform.position = root.Transformation.Position.UnityValue.ToUnityVector3();
			newPart.transform.rotation = root.Transformation.Rotation.UnityValue.ToUnityQuaternion();

			// The skeleton for "ModelBrickParts" are not re-organized in the API side, so they still
			// contain multiple bones. Iterate over the Bones collection while moving down the skeleton and moving each bone.
			if(part.PartType == Part.Type.Flex)
			{
				if(isModelBrick)
				{
					var idx = 0;
					// For model bricks the skeleton's first child receives bones[0] again, then
					// its descendants take the following bones in pre-order.
					SetBoneTransformationRecursively(newPart.transform.Find(Constants.SKELETON_NAME).GetChild(0), bones.ToArray(), ref idx);
				}
				else
				{
					// Non-model flex parts have their root bone snapped to the part origin with no
					// rotation.
					var rootBone = newPart.transform.Find(Constants.SKELETON_NAME).GetChild(0);
					rootBone.localPosition = Vector3.zero;
					rootBone.localRotation = Quaternion.identity;
				}
			}
		}

		private void PopulateCommonParts(Transform parent, bool isTransparent, string partId)
		{
			// Only direct children whose names are listed in COMMON_PARTS_NAMES are processed.
			foreach(Transform child in parent)
			{
				if(Constants.COMMON_PARTS_NAMES.Contains(child.gameObject.name))
				{
					// Snapshot of all descendants taken before any are destroyed. Prefab copies
					// parented later are not revisited.
					var subChilds = child.GetComponentsInChildren<Transform>();
					foreach(var subChild in subChilds)
					{
						if(subChild != child)
						{
							var theName  = subChild.gameObject.name;
							// The prefab key is the name up to the last underscore, so every
							// descendant name must contain one or Substring throws. Example:
							// "Knob_12" gives "CommonParts/Knob", or "CommonParts/Knob_T" for a
							// transparent part.
							var slicePos = theName.LastIndexOf('_');
							var key      = theName.Substring(0, slicePos);

							var path = "CommonParts/" + key;
							if(isTransparent)
								path += "_T";
							var resource = AssetCache.GetAddResource<GameObject>(path);

							if(resource != null)
							{
								resource.AddCurvatureRadius(_maxRadius);
								var knob = Instantiate(resource, subChild.position, subChild.rotation);
								GameObjectExtensions.MatchObjectsMaterials(resource, knob);
								knob.transform.SetParent(child, true);
							}
							else
							{
								var error = $"Common part '{key}' cannot be loaded and parented to '{parent.name}'";
								ContentChecker?.RecordError(ContentErrorType.Inconsistency, error);
								LEGOLogger.LogWarning(error);
							}
							// The placeholder is destroyed even when its prefab is missing, which
							// leaves that spot empty.
							DestroyImmediate(subChild.gameObject);
						}
					}

					// Merging needs 32-bit index buffers. Without them the separate prefab copies
					// remain, and ApplyCommonPartsMaterial applies to each child instead.
					if(SystemInfo.supports32bitsIndexBuffer)
					{
						// The cache key joins the part id with the group name, for example part
						// "P" and child "Knobs" give "P_Knobs".
						var theId = partId + "_" + child.gameObject.name;
						CombineCommonPartsMeshes(child, theId);
					}
					else LEGOLogger.LogWarning("The device's GPU doesn't support 32-bit index buffers");
				}
			}
		}

		private void CombineCommonPartsMeshes(Transform parent, string partId)
		{
			// On a cache hit the fresh prefab copies are thrown away, and the parent shares the
			// mesh combined for the first part with this id.
			if(MaterialFactory.Instance.commonCombinedMeshes.ContainsKey(partId))
			{
				// Destroying meshes to avoid missmatch between transform and mesh.
				foreach(var filter in parent.GetComponentsInChildren<MeshFilter>())
					DestroyImmediate(filter.gameObject);

				var finalMesh = parent.gameObject.AddComponent<MeshFilter>();
				parent.gameObject.AddComponent<MeshRenderer>();
				// Reference of the shared combined mesh gets assigned to the final combined mesh.
				finalMesh.sharedMesh = MaterialFactory.Instance.commonCombinedMeshes[partId];
				return;
			}

			var filters = parent.GetComponentsInChildren<MeshFilter>();

			var combine = new CombineInstance[filters.Length];

			int i;
			for(i = 0; i < filters.Length; i++)
			{
				combine[i].mesh      = filters[i].sharedMesh;
				// Each source contributes with its world matrix, so the combined vertices are in
				// the world pose the copies had at this moment. Later parts with the same id reuse
				// that mesh as-is.
				combine[i].transform = filters[i].transform.localToWorldMatrix;
			}

			var finalMeshFilter = parent.gameObject.AddComponent<MeshFilter>();
			parent.gameObject.AddComponent<MeshRenderer>();
			// Assigning through mesh creates the object that sharedMesh then refers to, so
			// CombineMeshes fills the same mesh.
			finalMeshFilter.mesh = new Mesh();
			finalMeshFilter.sharedMesh.CombineMeshes(combine);

			// Sources are destroyed only after their meshes were combined into the new one.
			foreach(var filter in filters)
				DestroyImmediate(filter.gameObject);

			// Reference of the combined mesh is saved in a dictionary in MaterialFactory.cs controller
			MaterialFactory.Instance.commonCombinedMeshes[partId] = finalMeshFilter.sharedMesh;
		}

		private void ApplyCommonPartsMaterial(Transform commonParent, string materialId, SurfaceDescription.Shader shader, string tag, Texture2D commonNormals)
		{
			// One material serves every renderer in the group; the specular selector and bump
			// factor are both set to 1 before it is applied.
			Material knobsMaterial = MaterialFactory.Instance.ConstructPlasticMaterial(materialId, shader, tag, commonNormals);

			void Apply(Transform t)
			{
				// The target node must carry a MeshRenderer, otherwise ProcessMesh is called on
				// null.
				var filter = t.GetComponent<MeshRenderer>();
				filter.ProcessMesh(_maxRadius);
				filter.sharedMaterial = knobsMaterial;
				HandleTransparentBrick(filter);
			}

			knobsMaterial.SetFloat(Constants.SHADER_SPEC_SELECTOR, 1.0f);
			knobsMaterial.SetFloat(Constants.SHADER_BUMP_FACTOR, 1f);

			// Mirrors PopulateCommonParts: the merged renderer sits on the group node only when
			// 32-bit index buffers were available.
			if(SystemInfo.supports32bitsIndexBuffer)
			{
				Apply(commonParent);
			}
			else
			{
				foreach(Transform child in commonParent)
				{
					Apply(child);
				}
			}
		}

		private void HandleTransparentBrick(Renderer renderer)
		{
			// RenderQueue.Transparent is 3000. For example, queue 3000 goes to the transparent
			// list and layer, and queue 2000 goes to the opaque layer. An opaque result does not
			// remove an entry added earlier.
			if(renderer.sharedMaterial.renderQueue >= (int)UnityEngine.Rendering.RenderQueue.Transparent)
			{
				var index = TransparentRendererList.FindIndex(x => x == renderer);
				if(index < 0)
					TransparentRendererList.Add(renderer);
				renderer.gameObject.layer = (int)RenderingManager.TRANSPARENT_LAYER;
			}
			else
			{
				renderer.gameObject.layer = (int)RenderingManager.OPAQUE_LAYER;
			}
		}

		public void SetMaterials(GameObject part, List<SurfaceDescription> surfaceDescriptions, bool isFoilBrick)
		{
			Texture2D tex = null;
			// A null list only logs and records an inconsistency; no material is changed.
			if(surfaceDescriptions is not null)
			{
				var colorInfoList = new List<Tuple<int, SurfaceDescription.Shader>>();
				foreach(var surfaceDescription in surfaceDescriptions)
					colorInfoList.Add(new Tuple<int, SurfaceDescription.Shader>(surfaceDescription.ColorId, surfaceDescription.ShaderId));

				var colorSurfParent = part.transform.Find("ColourChangeSurfaces");
				if(colorSurfParent != null)
				{
					// Ensures there is one colour entry per ColourChangeSurfaces child plus the
					// shell entry. Example: 3 children and 2 surfaces give diff = 3 − 2 + 1 = 2,
					// so entries 0..3 exist, padded with colour 1 and Plastic_Opaque.
					var diff = colorSurfParent.childCount - colorInfoList.Count + 1;
					if(diff < 0)
						diff = 0;
					for(var i = 0; i < diff; i++)
						colorInfoList.Add(new Tuple<int, SurfaceDescription.Shader>(1, SurfaceDescription.Shader.Plastic_Opaque));
				}

				// Relies on CreatePart having named the object with the geometry asset id.
				var partGeom = Draft.GetBundleAssetWithID(part.name) as BrickGeometryAsset;
				tex = partGeom.ShellNormalMap;

				for(var colorIndex = 0; colorIndex < colorInfoList.Count; colorIndex++)
				{
					var strColor = colorInfoList[colorIndex].Item1.ToString();
					var shader   = colorInfoList[colorIndex].Item2;
					// Foil samples shader fix
					int.TryParse(strColor, out var color);
					switch(color)
					{
						case (int)ColorID.LEGO_Blue_FoilBlue:
						case (int)ColorID.LEGO_BrightGreen_FoilGreen:
						case (int)ColorID.LEGO_Gold_FoilGold:
						case (int)ColorID.LEGO_DkBrown_FoilCopper:
							shader = SurfaceDescription.Shader.Glass_Clear;
							break;
						case (int)ColorID.LEGO_Silver_Metallic:
						case (int)ColorID.LEGO_LtGold_Metallic:
						case (int)ColorID.LEGO_Medium_Nougat_Metallic:
							shader = SurfaceDescription.Shader.Plastic_Multi;
							break;
					}

					// The shell lookup and ProcessMesh run on every colour index, not only index
					// 0.
					var surface     = part.transform.Find("Shell");
					var surfaceRend = surface != null ? surface.GetComponent<Renderer>() : null;
					if(surfaceRend != null)
						surfaceRend.ProcessMesh(_maxRadius);

					// Index 0 colours the shell and the common parts. Every later index colours
					// ColourChangeSurfaces/Exp_ColorChange_<index>.
					if(colorIndex == 0)
					{
						if(surface != null)
						{
							var plastMat = MaterialFactory.Instance.ConstructPlasticMaterial(strColor, shader, part.name + Constants.MP_SHELL, tex);

							if(surfaceRend != null)
							{
								var mats = surfaceRend.sharedMaterials;
								// Every submesh receives the same plastic material.
								if(mats.Length > 1)
								{
									LEGOLogger.LogInfo("Part '{0}' has more than 1 submesh", part.name);
									for(var id = 0; id < mats.Length; id++)
										mats[id]             = plastMat;
									surfaceRend.sharedMaterials = mats;
								}
								else
									surfaceRend.sharedMaterial = plastMat;

								// Foil shells are not registered as transparent here; CreatePart
								// handles the foil decoration renderers instead.
								if(!isFoilBrick)
									HandleTransparentBrick(surfaceRend);

								// Stays null when normal maps are ignored, so knobs and tubes then
								// get materials with no normal map.
								Texture2D commNormals = null;
								// Setting up common parts shaders
								foreach(Transform child in part.transform)
								{
									switch(child.gameObject.name)
									{
										case "Knobs":
										{
											if(!BrickGeometryAsset.IgnoreNormalMaps)
												commNormals = AssetCache.GetAddResource<Texture2D>("NormalMaps/Knobs_N_L");
											ApplyCommonPartsMaterial(child, strColor, shader, Constants.MP_KNOBS, commNormals);
											break;
										}
										case "Tubes":
										case "Pins":
										{
											if(!BrickGeometryAsset.IgnoreNormalMaps)
												commNormals = AssetCache.GetAddResource<Texture2D>("NormalMaps/TubesPins_N_L");
											ApplyCommonPartsMaterial(child, strColor, shader, Constants.MP_TUBES_PINS, commNormals);
											break;
										}
									}
								}
							}
						}
						else
						{
							var error = $"Can't find Shell transform on part '{part.name}'";
							ContentChecker?.RecordError(ContentErrorType.Inconsistency, error);
							LEGOLogger.LogWarning(error);
						}
					}
					else
					{
						// A missing colour-change child is skipped without an error.
						var colorSurface = part.transform.Find("ColourChangeSurfaces/Exp_ColorChange_" + colorIndex);
						if(colorSurface != null)
						{
							var colorMat     = MaterialFactory.Instance.ConstructPlasticMaterial(strColor, shader, part.name + Constants.MP_SURFACE + colorIndex, tex);
							var colorSurfRend = colorSurface.GetComponent<Renderer>();
							colorSurfRend.sharedMaterial = colorMat;
							// Colour surfaces are registered as transparent by colour alpha (below
							// 0.99), whereas the shell is judged by render queue.
							if(colorMat.color.a < 0.99f)
								HandleTransparentBrick(colorSurfRend);
						}
					}
				}
			}
			else
			{
				var error = $"No materials found on brick '{part.name}'";
				ContentChecker?.RecordError(ContentErrorType.Inconsistency, error);
				LEGOLogger.LogWarning(error);
			}
		}

		public bool SetDecorations(GameObject part, List<DecorationDescription> decorationDescriptions)
		{
			// Every decoration surface first gets a blank decoration material and is hidden. Only
			// surfaces named by a description are shown again.
			var decoSurfParent = part.transform.Find("DecorationSurfaces");
			if(decoSurfParent != null)
			{
				foreach(Transform child in decoSurfParent)
				{
					child.gameObject.GetComponent<Renderer>().material = MaterialFactory.Instance.ConstructDecorationMaterial(null, false);
					child.gameObject.SetActive(false);
				}
			}

			if(decorationDescriptions is not null)
			{
				// A brief id of 0 skips all descriptions, and the method returns true.
				if(Brick.DecorationBrief.Id != 0)
				{
					var decoBrief = Draft.GetBundleAssetWithID(Brick.DecorationBrief.Id.ToString()) as CompoundDecorationAsset;
					foreach(var decoDescription in decorationDescriptions)
					{
						var tex = decoBrief.GetAtomicDecoration(decoDescription.Name);
						if(tex != null)
						{
							// Any surface name containing "paint", in any case, turns the shell
							// and colour-change surfaces into paint materials instead of showing a
							// decoration surface.
							if(decoDescription.SurfaceName.ToLower().Contains("paint"))
							{
								var shell = part.transform.Find("Shell");
								if(shell != null)
								{
									// Plastic part name
									var matId = MaterialExtensions.CleanName(shell.gameObject.GetComponent<Renderer>().sharedMaterial);

									var paintMat = MaterialFactory.Instance.ConstructPaintMaterial(matId, tex);
									MaterialReferenceCounter.Decrement(matId);
									shell.gameObject.GetComponent<Renderer>().material = paintMat;
								}
								else
								{
									var error = $"Couldn't find the 'Shell' node on a brick with ID '{part.name}'";
									LEGOLogger.LogPopupAndWarningMessage(error);
									// With a checker present the error is recorded and processing
									// continues; without one the method fails immediately.
									if(ContentChecker != null)
										ContentChecker.RecordError(ContentErrorType.Inconsistency, error);
									else
										return false;
								}

								var colorSurfParent = part.transform.Find("ColourChangeSurfaces");
								if(colorSurfParent != null)
								{
									foreach(Transform child in colorSurfParent.transform)
									{
										// Plastic part name
										var matId = MaterialExtensions.CleanName(child.gameObject.GetComponent<Renderer>().sharedMaterial);

										var paintMat = MaterialFactory.Instance.ConstructPaintMaterial(matId, tex);
										MaterialReferenceCounter.Decrement(matId);
										child.gameObject.GetComponent<Renderer>().material = paintMat;
									}
								}
								// The first applied paint description ends the loop, so later
								// descriptions are not processed.
								break;
							}
							else if(decoSurfParent != null)
							{
								// The description's SurfaceName must match a child of
								// DecorationSurfaces exactly.
								var decoSurface = part.transform.Find("DecorationSurfaces/" + decoDescription.SurfaceName);

								if(decoSurface != null)
								{
									var decoMat = MaterialFactory.Instance.ConstructDecorationMaterial(tex);
									decoSurface.gameObject.GetComponent<Renderer>().material = decoMat;
									decoSurface.gameObject.SetActive(true);
								}
								else
								{
									var error = $"Cannot find decoration surface '{decoDescription.SurfaceName}' on a brick with ID '{part.name}'";
									LEGOLogger.LogPopupAndWarningMessage(error);
									if(ContentChecker != null)
										ContentChecker.RecordError(ContentErrorType.Inconsistency, error);
									else
										return false;
								}
							}
							else
							{
								var error = $"Decoration Description found with surface '{decoDescription.SurfaceName}' on a brick with ID '{part.name}' but could neither apply it as a paint map nor could apply in on a decoration surface";
								LEGOLogger.LogPopupAndWarningMessage(error);
								if(ContentChecker != null)
									ContentChecker.RecordError(ContentErrorType.Inconsistency, error);
								else
									return false;
							}
						}
						else
						{
							var error = string.Format("Cannot find decoration '{0}' in an asset bundle with a decoration brief ID '{1}'", decoDescription.Name, Brick.DecorationBrief.Id);
							LEGOLogger.LogPopupAndWarningMessage(error);
							if(ContentChecker != null)
								ContentChecker.RecordError(ContentErrorType.Inconsistency, error);
							else
								return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Applies one (surface name, decoration name) pair like a single pass of SetDecorations.
		/// It does not reset the other surfaces, report errors or return a status; missing pieces
		/// are skipped.
		/// </summary>
		public void SetDecorationsFromAsset(GameObject part, Tuple<string, string> decoDescription, CompoundDecorationAsset decoBrief)
		{
			var decoSurfParent = part.transform.Find("DecorationSurfaces");
			var tex = decoBrief.GetAtomicDecoration(decoDescription.Item2);
			if(tex != null)
			{
				if(decoDescription.Item1.ToLower().Contains("paint"))
				{
					var shell = part.transform.Find("Shell");
					if(shell != null)
					{
						// Plastic part name
						var matId = MaterialExtensions.CleanName(shell.gameObject.GetComponent<Renderer>().sharedMaterial);

						var paintMat = MaterialFactory.Instance.ConstructPaintMaterial(matId, tex);
						MaterialReferenceCounter.Decrement(matId);
						shell.gameObject.GetComponent<Renderer>().material = paintMat;
					}

					var colorSurfParent = part.transform.Find("ColourChangeSurfaces");
					if(colorSurfParent != null)
					{
						foreach(Transform child in colorSurfParent.transform)
						{
							// Plastic part name
							var matId = MaterialExtensions.CleanName(child.gameObject.GetComponent<Renderer>().sharedMaterial);

							var paintMat = MaterialFactory.Instance.ConstructPaintMaterial(matId, tex);
							MaterialReferenceCounter.Decrement(matId);
							child.gameObject.GetComponent<Renderer>().material = paintMat;
						}
					}
				}
				else if(decoSurfParent != null)
				{
					var decoSurface = part.transform.Find("DecorationSurfaces/" + decoDescription.Item1);
					if(decoSurface != null)
					{
						var decoMat = MaterialFactory.Instance.ConstructDecorationMaterial(tex);
						decoSurface.gameObject.GetComponent<Renderer>().material = decoMat;
						decoSurface.gameObject.SetActive(true);
					}
				}
			}
		}

		private void SetupSticker(GameObject part, DecorationDescription decorationDescriptions)
		{
			var shell = part.transform.Find("Shell");
			if(shell != null)
			{
				// The sticker's decoration asset is looked up by the description name and must be
				// a DecorationAsset.
				var decoAsset = Draft.GetBundleAssetWithID(decorationDescriptions.Name) as DecorationAsset;
				var deMat     = MaterialFactory.Instance.ConstructDecorationMaterial(decoAsset.Decoration, true);
				shell.GetComponent<Renderer>().material = deMat;
			}
			else
			{
				var error = $"Can't find Shell transform on sticker '{part.name}'";
				ContentChecker?.RecordError(ContentErrorType.Inconsistency, error);
				LEGOLogger.LogWarning(error);
			}
		}

		void GetFoilBrickObjects(Part part, GameObject newObject, out MeshRenderer decorationBack, out MeshRenderer decorationFront, out MeshRenderer shell, out MeshRenderer backShell)
		{
			// All outputs start null, so any early return leaves the remaining objects unset for
			// ApplyFoilBrickFix.
			decorationFront = null;
			decorationBack = null;
			shell = null;
			backShell = null;
			// Only parts with one or two surfaces and one or two decorations are treated as foil
			// layouts.
			if(part.Surfaces.Count < 1 || part.Surfaces.Count > 2 || part.Decorations.Count > 2 || part.Decorations.Count < 1)
				return;
			var shellObject = newObject.transform.Find("Shell");
			
			shell = shellObject?.GetComponent<MeshRenderer>();
			if(shell == null)
				return;

			var surfParent = newObject.transform.Find("ColourChangeSurfaces");
			// A back shell is taken only when there is exactly one colour-change child.
			if(surfParent != null && surfParent.childCount == 1)
				backShell = surfParent.GetChild(0).GetComponent<MeshRenderer>();

			
			var decoParent = newObject.transform.Find("DecorationSurfaces");
			if(decoParent != null && decoParent.childCount == 2)
			{
				var child0 = decoParent.GetChild(0).GetComponent<MeshRenderer>();
				var child1 = decoParent.GetChild(1).GetComponent<MeshRenderer>();
				// child0 is treated as the back when its name contains "_Back_", otherwise as the
				// front. Example: "D_Front_1" and "D_Back_1" in that order give front = child0 and
				// back = child1.
				var backIndex = child0.name.IndexOf("_Back_");
				if(backIndex < 0)
				{
					backIndex = child0.name.IndexOf("_Front_");
					decorationFront = child0;
					decorationBack  = child1;
				}
				else
				{
					decorationBack = child0;
					decorationFront = child1;
				}


				if(backIndex < 0)
					return;
				if(decorationFront.name.Substring(0, backIndex) != decorationBack.name.Substring(0, backIndex))
					return;
				if(decorationFront.name.Substring(backIndex, 7) != "_Front_")
					return;
				if(decorationBack.name.Substring(backIndex, 6) != "_Back_")
					return;
			}
		}

		void ApplyFoilBrickFix(GameObject newObject, MeshRenderer decoBack, MeshRenderer decoFront, MeshRenderer shell, MeshRenderer backShell)
		{
			if(shell != null)
			{
				// A shell stays enabled only when its colour alpha exceeds 0.9. For example, 1.0
				// keeps it and 0.5 disables it.
				var color = shell.sharedMaterial.color;
				shell.enabled = color.a > 0.9f;
			}
			if(backShell != null)
			{
				var color = backShell.sharedMaterial.color;
				backShell.enabled = color.a > 0.9f;
			}

			// With a visible shell, each active decoration is matched to the material behind it:
			// the back decoration uses the enabled back shell if there is one, otherwise the
			// shell.
			if(shell != null && shell.enabled)
			{
				if(decoFront != null && decoFront.gameObject.activeSelf)
					decoFront.material.ApplyFoilBrickFix(shell.sharedMaterial);
				if(decoBack != null && decoBack.gameObject.activeSelf)
				{
					if(backShell != null && backShell.enabled)
						decoBack.material.ApplyFoilBrickFix(backShell.sharedMaterial);
					else
						decoBack.material.ApplyFoilBrickFix(shell.sharedMaterial);
				}
			}
			else
			{
				// Without a visible shell, the foil shaders are used: double-sided when both
				// decorations are active, one-sided when only one is.
				if(decoFront != null && decoFront.gameObject.activeSelf)
				{
					if(decoBack != null && decoBack.gameObject.activeSelf)
					{
						var shader = Shader.Find(Constants.SN_FOIL_DOUBLE_SIDED);
						decoFront.material.ApplyFoilBrickFix(null, shader);
						decoBack.material.ApplyFoilBrickFix(null, shader);
					}
					else
					{
						decoFront.material.ApplyFoilBrickFix(null, Shader.Find(Constants.SN_FOIL_ONE_SIDED));
					}
				}
				else if(decoBack != null && decoBack.gameObject.activeSelf)
				{
					decoBack.material.ApplyFoilBrickFix(null, Shader.Find(Constants.SN_FOIL_ONE_SIDED));
				}
			}

			// The helper is added once per part object with the four references; an existing
			// helper is left untouched.
			if(newObject.GetComponent<FoilBrickHelper>() == null)
			{
				var helper = newObject.AddComponent<FoilBrickHelper>();
				helper.shell = shell;
				helper.backShell = backShell;
				helper.back = decoBack;
				helper.front = decoFront;
			}
		}
		private void ApplySelectionStencilMaterial(Renderer renderer)
		{
			var material = renderer.sharedMaterial;
			// The id combines the original material's cleaned name with the stencil suffix, so the
			// factory receives one id per original material.
			var uniqueId = $"{MaterialExtensions.CleanName(material)}{Constants.MP_STENCIL}";
			var stencilMat = MaterialFactory.Instance.ConstructSelectionStencilMaterial(renderer.sharedMaterial, uniqueId);
			// Copy keywords
			stencilMat.CopyKeywords(material);
			// Only the first material slot is replaced, unlike the mark material, which fills
			// every slot.
			renderer.material = stencilMat;
		}

		private void ApplySelectionMarkMaterial(Renderer renderer)
		{
			var material = renderer.sharedMaterial;
			// The mark is scaled by 1000 and rounded into the id. For example, 0.4567 becomes 457,
			// so marks that round to the same value share one id.
			var uniqueId = $"{MaterialExtensions.CleanName(material)}{Constants.MP_MARK}{Mathf.RoundToInt(_currentMark * 1000)}";
			var materialMat = MaterialFactory.Instance.ConstructSelectionMarkMaterial(renderer.sharedMaterial, uniqueId, _currentMark);
			// Copy keywords
			materialMat.CopyKeywords(material);
			var materials = renderer.sharedMaterials;
			// selection material has one material for all subParts
			for(var n = 0; n < materials.Length; n++)
				materials[n] = materialMat;
			renderer.sharedMaterials = materials;
		}

		private void BackupMaterials(Action<Renderer> renderAction)
		{
			foreach(var renderer in Renderers)
			{
				// Only the first shared material is recorded. RestoreMaterials writes that single
				// material back into every slot.
				_materialBuffer[renderer] = renderer.sharedMaterial;
				renderAction?.Invoke(renderer);
			}
		}

		/// <summary>
		/// Every renderer in Renderers must have a buffered entry, so the list must not gain
		/// renderers between backup and restore, or the lookup throws.
		/// </summary>
		public void RestoreMaterials()
		{
			if(_materialBuffer != null && _materialBuffer.Count > 0)
			{
				foreach(var renderer in Renderers)
				{
					var prevMat = renderer.sharedMaterial;
					var orgMat = _materialBuffer[renderer];
					var materials = renderer.sharedMaterials;
					for(var n = 0; n < materials.Length; n++)
						materials[n] = orgMat;
					renderer.sharedMaterials = materials;
					// The selection material that was in slot 0 is destroyed once the original is
					// back in place.
					Destroy(prevMat);
				}
				// Clearing makes a second restore call do nothing.
				_materialBuffer.Clear();
			}
		}

		#endregion
		#region Collision and Selection

		public void CreatePartCollisionVolumes(GameObject partGo, string metaXml, float tolerance = 1f)
		{
			// Null or empty XML only logs; no collision container is created.
			if(string.IsNullOrEmpty(metaXml))
			{
				LEGOLogger.LogInfo("Meta XML not found for part ID '{0}'", partGo.name);
				return;
			}

			var collisionPartT = new GameObject("CollisionPart").transform;
			// The local position and rotation are zeroed after parenting, so the container sits
			// exactly at the part origin.
			collisionPartT.transform.parent     = partGo.transform;
			collisionPartT.transform.localPosition = Vector3.zero;
			collisionPartT.transform.localRotation = Quaternion.identity;

			var xmlDoc = metaXml.GetXmlDocument();

			var collisionNode = xmlDoc.SelectSingleNode("LEGOPrimitive/Collision");
			if(collisionNode != null)
			{
				// The counter advances for every child node, including ones that are neither Box
				// nor Sphere. Example: Box, Cylinder, Sphere give BoxCollider0 and
				// SphereCollider2.
				var colliderCount = -1;
				foreach(XmlNode node in collisionNode)
				{
					colliderCount++;
					switch(node.Name)
					{
						case "Box":
							ConstructBoxCollider(node, collisionPartT, colliderCount);
							break;
						case "Sphere":
							ConstructSphereCollider(node, collisionPartT, colliderCount);
							break;
					}
				}
			}
			
			var collisionAddNode = xmlDoc.SelectSingleNode("LEGOPrimitive/CollisionAdd");
			if(collisionAddNode != null)
			{
				// Only Tube nodes under CollisionAdd are turned into compound tube colliders.
				var tubesNodes = collisionAddNode.SelectNodes("Tube");
				var tubeCount = -1;
				foreach(XmlNode tubeNode in tubesNodes)
				{
					tubeCount++;
					ConstructBooleanCollider(tubeNode, collisionPartT, tubeCount);
				}
			}
		}

		private void ConstructBoxCollider(XmlNode coliderNode, Transform collisionParentT, int counter)
		{
			// Scale
			var sX = Convert.ToSingle(coliderNode.Attributes["sX"].Value, CultureInfo.InvariantCulture) * 2;
			var sY = Convert.ToSingle(coliderNode.Attributes["sY"].Value, CultureInfo.InvariantCulture) * 2;
			var sZ = Convert.ToSingle(coliderNode.Attributes["sZ"].Value, CultureInfo.InvariantCulture) * 2;
			// Rotation
			var angle = Convert.ToSingle(coliderNode.Attributes["angle"].Value, CultureInfo.InvariantCulture);
			var aX    = Convert.ToSingle(coliderNode.Attributes["ax"].Value, CultureInfo.InvariantCulture);
			var aY    = Convert.ToSingle(coliderNode.Attributes["ay"].Value, CultureInfo.InvariantCulture);
			var aZ    = Convert.ToSingle(coliderNode.Attributes["az"].Value, CultureInfo.InvariantCulture);
			// Local position
			var tX = Convert.ToSingle(coliderNode.Attributes["tx"].Value, CultureInfo.InvariantCulture);
			var tY = Convert.ToSingle(coliderNode.Attributes["ty"].Value, CultureInfo.InvariantCulture);
			var tZ = Convert.ToSingle(coliderNode.Attributes["tz"].Value, CultureInfo.InvariantCulture);

			var boxScale    = new Vector3(sX, sY, sZ);
			var boxAxis     = new Vector3(aX, aY, aZ);
			// The x offset is negated here, and the same flip is applied to the sphere and tube
			// colliders.
			var boxPosition = new Vector3(-tX, tY, tZ);
			Vector3 eulerRot   = Quaternion.AngleAxis(angle, boxAxis).eulerAngles;
			// The axis-angle rotation is converted to Euler angles, x and y are negated, and y is
			// turned a further 180 degrees.
			var boxRotation = Quaternion.Euler(new Vector3(-eulerRot.x, -eulerRot.y - 180f, eulerRot.z));

			var boxColliderGo = new GameObject("BoxCollider" + counter);
			boxColliderGo.AddComponent<BoxCollider>();
			boxColliderGo.transform.parent        = collisionParentT;
			boxColliderGo.transform.localScale    = boxScale;
			boxColliderGo.transform.localRotation = boxRotation;
			boxColliderGo.transform.localPosition = boxPosition;
		}

		private void ConstructSphereCollider(XmlNode coliderNode, Transform collisionParentT, int counter)
		{
			// Scale
			var radius = Convert.ToSingle(coliderNode.Attributes["radius"].Value, CultureInfo.InvariantCulture) * 2;
			// Local position
			var tX = Convert.ToSingle(coliderNode.Attributes["tx"].Value, CultureInfo.InvariantCulture);
			var tY = Convert.ToSingle(coliderNode.Attributes["ty"].Value, CultureInfo.InvariantCulture);
			var tZ = Convert.ToSingle(coliderNode.Attributes["tz"].Value, CultureInfo.InvariantCulture);

			var position = new Vector3(-tX, tY, tZ);

			var sphereColliderGo = new GameObject("SphereCollider" + counter);
			sphereColliderGo.AddComponent<SphereCollider>();
			sphereColliderGo.transform.parent        = collisionParentT;
			sphereColliderGo.transform.localPosition = position;
			sphereColliderGo.transform.localScale    = Vector3.one * radius;
		}

		private void ConstructBooleanCollider(XmlNode tubeNode, Transform collisionParentT, int counter)
		{
			var outerDiameter = Convert.ToSingle(tubeNode.Attributes["outerRadius"].Value, CultureInfo.InvariantCulture);
			var innerDiameter = Convert.ToSingle(tubeNode.Attributes["innerRadius"].Value, CultureInfo.InvariantCulture);
			var length        = Convert.ToSingle(tubeNode.Attributes["length"].Value, CultureInfo.InvariantCulture);
			var angle         = Convert.ToSingle(tubeNode.Attributes["angle"].Value, CultureInfo.InvariantCulture);
			var tX            = Convert.ToSingle(tubeNode.Attributes["tx"].Value, CultureInfo.InvariantCulture);
			var tY            = Convert.ToSingle(tubeNode.Attributes["ty"].Value, CultureInfo.InvariantCulture);
			var tZ            = Convert.ToSingle(tubeNode.Attributes["tz"].Value, CultureInfo.InvariantCulture);
			var rX = Convert.ToSingle(tubeNode.Attributes["ax"].Value, CultureInfo.InvariantCulture);
			var rY = Convert.ToSingle(tubeNode.Attributes["ay"].Value, CultureInfo.InvariantCulture);
			var rZ = Convert.ToSingle(tubeNode.Attributes["az"].Value, CultureInfo.InvariantCulture);

			// Boolean collider object
			var col = new GameObject("BoolTubeCollider_" + counter)
			{
				transform =
				{
					parent        = collisionParentT,
					localRotation = Quaternion.AngleAxis(angle, new Vector3(-rX, rY, rZ)),
					localPosition = new Vector3(-tX, tY, tZ)
				}
			};

			// Half the difference between the two attribute values. Example: outerRadius 4,
			// innerRadius 2 and length 1 give diff 1. The positive-X box is then centred at x = 3
			// with size (2, 4, 2), spanning x 2..4, y −2..2 and z −1..1.
			var diff = (outerDiameter - innerDiameter) / 2;

			// Box X positive
			var box1 = col.AddComponent<BoxCollider>();
			box1.center = new Vector3(innerDiameter + diff, 0f, 0f);
			box1.size   = new Vector3(diff * 2f, innerDiameter * 2f, length * 2f);
			// Box X negative
			var box2 = col.AddComponent<BoxCollider>();
			box2.center = new Vector3(-innerDiameter - diff, 0f, 0f);
			box2.size   = new Vector3(diff * 2, innerDiameter * 2f, length * 2f);
			// Box Y positive
			var box3 = col.AddComponent<BoxCollider>();
			box3.center = new Vector3(0f, innerDiameter + diff, 0f);
			box3.size   = new Vector3(innerDiameter * 2f, diff * 2f, length * 2f);
			// Box Y negative
			var box4 = col.AddComponent<BoxCollider>();
			box4.center = new Vector3(0f, -innerDiameter - diff, 0f);
			box4.size   = new Vector3(innerDiameter * 2f, diff * 2f, length * 2f);
		}

		/// <summary>
		/// Teleports the brick to the given position
		/// </summary>
		public void TranslateTo(Vector3 newPosition)
		{
			// The cached bounds are shifted by the same delta instead of being recomputed.
			// Example: moving from (1,0,0) to (4,0,0) adds (3,0,0) to their centre.
			var diff = newPosition - transform.position;
			transform.position = newPosition;
			_brickBounds.center += diff;
		}
		#endregion

		#region helpers and others

		public static Dictionary<string, Tuple<SceneBrick, int>> CountUniqueBricks(List<SceneBrick> bricks)
		{
			// Groups bricks by UniqueEOPTag. Each entry keeps the last brick seen with that tag
			// and the count. Example: tags x, x, y on A, B, C give x → (B, 2) and y → (C, 1). An
			// empty list gives an empty dictionary.
			var uniqueBricks = new Dictionary<string, Tuple<SceneBrick, int>>();
			foreach(var brick in bricks)
			{
				var key = brick.Brick.UniqueEOPTag();
				if(!uniqueBricks.ContainsKey(key))
					uniqueBricks[key] = new Tuple<SceneBrick, int>(brick, 1);
				else
					uniqueBricks[key] = new Tuple<SceneBrick, int>(brick, uniqueBricks[key].Item2 + 1);
			}
			return uniqueBricks;
		}

		#endregion
	}
}
