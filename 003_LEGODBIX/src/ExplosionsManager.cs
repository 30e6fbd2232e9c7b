/*
 * Moves scene parts into and out of their exploded poses for a step or view, and builds the arrows
 * and alignment lines drawn with them. Each apply or revert runs three passes over the view's
 * explosions. First, parts are reparented under their explosion root. Second, each root and any
 * skeleton bones are posed. Third, parts go back to their recorded parents and keep their new
 * world pose. The explosion roots, parts and variant maps are the same dictionary instances
 * PathInfo holds, and PathBuilder fills them. An apply must be followed by its revert before the
 * next apply, because swapped variants, arrows and lines are only undone there.
 */
using LEGO.DBILib;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using System;
using System.Collections.Generic;

using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// A manager that's responsible for applying explosions.
    /// An MonoBehaviour should be the one to call the methods
    /// in sequence, because that's how the animations are handled
    /// </summary>
    public class ExplosionsManager
    {
        /// <summary>
        /// Keyed by Explode. Each root's local pose is switched between the rig transformation
        /// (unexploded) and the exploded transformation, and that switch carries whatever parts sit
        /// under it.
        /// </summary>
        private Dictionary<Explode, Transform> _explosionRoots;

        /// <summary>
        /// For each explosion, maps an original part GameObject to the inactive variant GameObject
        /// that replaces it while that explosion is applied.
        /// </summary>
        private Dictionary<Explode, Dictionary<GameObject, GameObject>> _explosionsVariantMapping;
        /// <summary>
        /// Maps each original part to the variant currently swapped in for it. MoveToExplosionRoot
        /// fills it and UndoVarianting empties it. Dictionary.Add throws if a part is swapped again
        /// before a revert.
        /// </summary>
        private Dictionary<GameObject, GameObject> _activeVariants;

        private ArrowController _arrowController;
        private Dictionary<Part, Transform> _parts;

        /// <summary>
        /// Holds the parent each part had before the current pass reparented it. Only the first
        /// parent seen is kept, so a part listed in several explosions of one view still returns to
        /// where it started. It is cleared at the end of every apply and revert.
        /// </summary>
        private Dictionary<Part, Transform> _originalPartsParents;

        /// <summary>
        /// Keeps the PathInfo dictionaries by reference, so changes made here (such as in Clear)
        /// are seen through PathInfo too. PathBuilder has to fill them before any explosion is
        /// applied.
        /// </summary>
        public ExplosionsManager(PathInfo pathInfo)
        {
            _arrowController = new ArrowController(pathInfo.BricksRoot);
            _parts = pathInfo.Parts;
            _originalPartsParents = new Dictionary<Part, Transform>();
            _explosionRoots = pathInfo.ExplosionRoots;
            _explosionsVariantMapping = pathInfo.ExplosionsVariantMapping;
            _activeVariants = new Dictionary<GameObject, GameObject>();
        }

        public void Clear()
        {
            // Destroying each root also destroys every GameObject still under it. The shared
            // ExplosionRoots dictionary is then emptied, so root lookups in ApplyExplosion and
            // RevertExplosion throw until the roots are rebuilt.
            foreach (var pair in _explosionRoots)
            {
                GameObject.Destroy(pair.Value.gameObject);
            }
            _explosionRoots.Clear();
            _arrowController.Clear();
        }

        public void ToggleArrows(bool on)
        {
            _arrowController.ToggleArrows(on);
        }

        /// <summary>
        /// An initial transition has no previous view, so only the target is applied. Otherwise the
        /// previous view is reverted first, so its variants and arrows are undone before the new
        /// ones are built.
        /// </summary>
        public void ProcessExplosions(StepTransition stepTransition)
        {
            if (!stepTransition.IsInitial)
            {
                RevertStepExplosions(stepTransition.from, false);
            }

            ApplyStepExplosions(stepTransition.to, false);
            // Called after the apply so the arrows just added by ApplyExplosion are drawn.
            _arrowController.Show();
        }

        public void RefreshArrows()
        {
            _arrowController.Show();
        }

        /// <summary>
        /// Set the transformation of the bones, applying an eventual deformation (deformedBones)
        /// 
        /// Remark: the matrices aren't normalized and the scale of unexploded is passed along
        /// to prevent distortion, which means that the final transformation needs the unexploded
        /// scale removed
        /// </summary>
        /// <param name="unexploded">Unexploded transformation</param>
        /// <param name="unexplodedRoot">Unexploded root</param>
        /// <param name="rootBone">Root bone</param>
        /// <param name="partBones">Part bones</param>
        /// <param name="deformedBones">Deformed bones</param>
        private void SetBonesDeformation(
            Matrix4x4 unexploded,
            Transform unexplodedRoot,
            Transform rootBone,
            Bone[] partBones,
            IReadOnlyDictionary<Bone, Transformation> deformedBones
        )
        {
            // Apply bone transformations to the skeleton of the corresponding nested part
            var boneTransforms = rootBone.GetComponentsInChildren<Transform>(true);
            // Bones are paired with transforms purely by index. GetComponentsInChildren returns
            // rootBone first, then its descendants depth first, including inactive ones. The loop
            // stops at the shorter array, so extra entries on either side are left untouched.
            for (int i = 0; i < partBones.Length && i < boneTransforms.Length; ++i)
            {
                // We don't want to apply any scaling to the transform
                if (deformedBones.TryGetValue(partBones[i], out Transformation deformedTransformation))
                {
                    // Apply the deformation if the bone is deformed
                    boneTransforms[i].rotation = unexplodedRoot.rotation * deformedTransformation.Rotation.UnityValue.ToUnityQuaternion();
                    // A deformed bone's stored pose is treated as local to the explosion root and
                    // mapped straight into world space through it.
                    boneTransforms[i].position = unexplodedRoot.TransformPoint(deformedTransformation.Position.UnityValue.ToUnityVector3());
                }
                else
                {
                    // Apply the unexploded transformation if the bone is not deformed
                    boneTransforms[i].rotation = unexplodedRoot.rotation * (unexploded.rotation * partBones[i].Transformation.Rotation.UnityValue.ToUnityQuaternion());
                    // An undeformed bone's stored transformation first goes through the unexploded
                    // matrix, which takes it into root-local space, and then through the root into
                    // world space. Orientation uses only the rotation of the matrix, while
                    // MultiplyPoint3x4 applies its full affine part to the position.
                    boneTransforms[i].position = unexplodedRoot.TransformPoint(unexploded.MultiplyPoint3x4(partBones[i].Transformation.Position.UnityValue.ToUnityVector3()));
                }
            }
        }

        /// <summary>
        /// Revert the transformation of the bones
        /// </summary>
        /// <param name="unexploded">Unexploded transformation</param>
        /// <param name="explodedRoot">Exploded root</param>
        /// <param name="rootBone">Root bone</param>
        /// <param name="partBones">Part bones</param>
        private void RevertBonesDeformation(
            Matrix4x4 unexploded,
            Transform explodedRoot,
            Transform rootBone,
            Bone[] partBones
        )
        {
            // Apply bone transformations to the skeleton of the corresponding nested part
            var boneTransforms = rootBone.GetComponentsInChildren<Transform>(true);
            // Uses the same index pairing as SetBonesDeformation, but every bone gets its
            // undeformed pose, so bones left deformed by an apply are restored.
            for (int i = 0; i < partBones.Length && i < boneTransforms.Length; ++i)
            {
                // We don't want to apply any scaling to the transform
                boneTransforms[i].rotation = explodedRoot.rotation * (unexploded.rotation * partBones[i].Transformation.Rotation.UnityValue.ToUnityQuaternion());
                boneTransforms[i].position = explodedRoot.TransformPoint(unexploded.MultiplyPoint3x4(partBones[i].Transformation.Position.UnityValue.ToUnityVector3()));
            }
        }

        /// <summary>
        /// Takes the parts of an explosion and parents them to the correct explosion root
        /// </summary>
        /// <param name="explosion"></param>
        /// <param name="checkVariant"></param>
        private void MoveToExplosionRoot(Explode explosion, bool checkVariant)
        {
            // Get the corresponding explosion root
            Transform partParent = _explosionRoots[explosion];

            // Parent each part to the explosion root
            foreach (var explodedPart in explosion.ExplodedParts)
            {
                // Parts with no scene transform are skipped here and in every later pass.
                if (_parts.ContainsKey(explodedPart.Part))
                {
                    var partObject = _parts[explodedPart.Part].gameObject;
                    // Only ApplyStepExplosions passes true. The variant map lookup throws if
                    // CreateExplosionRoot built no variant for this part.
                    if (checkVariant && explodedPart.GetVariant() != null)
                    {
                        var variant = _explosionsVariantMapping[explosion];

                        ReplacePartWithVariant(partObject, variant[partObject]);

                        // Recorded so UndoVarianting can swap back. From here on, the variant
                        // rather than the original is the object that gets reparented.
                        _activeVariants.Add(partObject, variant[partObject]);

                        partObject = variant[partObject];
                    }

                    if (!_originalPartsParents.ContainsKey(explodedPart.Part))
                    {
                        _originalPartsParents.Add(explodedPart.Part, partObject.transform.parent);
                    }
                    // worldPositionStays true keeps the part where it is in the world, so moving
                    // the root afterwards carries the part with it.
                    partObject.transform.SetParent(partParent, true);
                }
            }

            // Recursively parent nested explosions
            foreach (var nestedExplosion in explosion.Explosions)
            {
                MoveToExplosionRoot(nestedExplosion, checkVariant);
            }
        }

        /// <summary>
        /// Hands each part back to its recorded parent and recurses into nested explosions. Because
        /// worldPositionStays is true, parts keep the pose the root gave them. The lookup throws if
        /// MoveToExplosionRoot did not record the part first.
        /// </summary>
        private void RemoveFromExplosionRoot(Explode explosion)
        {
            foreach (var part in explosion.ExplodedParts)
            {
                if (_parts.ContainsKey(part.Part))
                {
                    _parts[part.Part].SetParent(_originalPartsParents[part.Part], true);
                }
            }

            foreach (var exp in explosion.Explosions)
            {
                RemoveFromExplosionRoot(exp);
            }
        }

        /// <summary>
        /// Takes the explosions of a step/view and applies it
        /// </summary>
        /// <param name="view"></param>
        public void ApplyStepExplosions(View view, bool onlyArrows = false)
        {
            // Pick parts for each explosion
            foreach (var explosion in view.Explosions)
            {
                // Reparenting for all explosions happens before any root is posed, and parts are
                // handed back only after all are posed. This way every root move carries its parts
                // with it.
                MoveToExplosionRoot(explosion, true);
            }
            // Apply the explosion
            foreach (var explosion in view.Explosions)
            {
                // With onlyArrows set, only explosions that carry arrows or variants are posed.
                // The others still reparent and restore their parts but leave them where they
                // were.
                if (!onlyArrows || (explosion.HasArrows() || explosion.HasVariants()))
                {
                    ApplyExplosion(explosion);
                }
            }

            foreach (var explosion in view.Explosions)
            {
                RemoveFromExplosionRoot(explosion);
            }

            // Emptied so the next apply or revert records fresh parents.
            _originalPartsParents.Clear();
        }

        public void ApplyStepExplosions(StepInfo stepInfo, bool onlyArrows = false)
        {
            ApplyStepExplosions(stepInfo.MainView, onlyArrows);
            // Alignment lines are added only when the app config enables them and the step's misc
            // data has lines. The View overload adds none, and RevertStepExplosions clears them
            // together with the arrows.
            if (DbixApplication.Instance.DbixAppConfig.EnableAlignmentLines && stepInfo.MiscData != null && stepInfo.MiscData.lines != null)
            {
                foreach (var line in stepInfo.MiscData.lines)
                {
                    // A polyline of n points gives n-1 segments; for example, points A, B, C give
                    // A-B and B-C. Each pair is passed both as the ends and as the tangent points,
                    // with zero offsets.
                    for (int i = 0; i < line.points.Count - 1; i++)
                    {
                        LineInfo lineInfo = new LineInfo(line.points[i], line.points[i + 1], line.points[i], line.points[i + 1], 0, 0, line.size, line.color, line.style, line.depthAware);
                        _arrowController.AddLine(lineInfo);
                    }
                }
            }
        }

        /// <summary>
        /// The order of steps matters. Arrow anchors are placed while the parts are still
        /// unexploded, the root is moved next, and the anchors are read last, so each arrow spans
        /// from the part's old place to its new one.
        /// </summary>
        private void ApplyExplosion(Explode explosion)
        {
            Transform explosionRoot = _explosionRoots[explosion];

            Dictionary<Arrow, Tuple<GameObject, GameObject>> arrowRoots = new Dictionary<Arrow, Tuple<GameObject, GameObject>>();
            // Apply local transforms of arrows
            foreach (var explodedPart in explosion.ExplodedParts)
            {
                if (!_parts.ContainsKey(explodedPart.Part))
                    continue;
                foreach (var arrow in explodedPart.Arrows)
                {
                    GameObject headRoot = new GameObject();
                    GameObject tailRoot = new GameObject();
                    GameObject headTangent = new GameObject();
                    GameObject tailTangent = new GameObject();

                    // The tail anchor is a child of the part, so it travels with the part when the
                    // root moves. SetParent with false leaves its local position at zero, so +=
                    // sets it to the arrow position.
                    tailRoot.transform.SetParent(_parts[explodedPart.Part].transform, false);
                    tailRoot.transform.localPosition += arrow.Position.UnityValue.ToUnityVector3();

                    tailTangent.transform.SetParent(tailRoot.transform, false);
                    tailTangent.transform.localPosition = arrow.Tail.Tangent.UnityValue.ToUnityVector3();

                    // The head anchor copies the tail's world pose but has no parent, so it stays
                    // where the part was before the explosion.
                    headRoot.transform.position = tailRoot.transform.position;
                    headRoot.transform.rotation = tailRoot.transform.rotation;
                    headTangent.transform.SetParent(headRoot.transform, false);

                    headTangent.transform.localPosition = arrow.Head.Tangent.UnityValue.ToUnityVector3();

                    arrowRoots.Add(arrow, new Tuple<GameObject, GameObject>(headRoot, tailRoot));
                }
            }

            // Apply skeletal deformations
            foreach (var explodedPart in explosion.ExplodedParts)
            {
                SkeletalDeformation skeletalDeformation = explodedPart.PartDeformation as SkeletalDeformation;
                if (skeletalDeformation != null && _parts.ContainsKey(explodedPart.Part))
                {
                    // The inverse of this explosion's rig transformation, which
                    // SetBonesDeformation uses to take stored bone poses into the root's local
                    // space.
                    Matrix4x4 deformationMatrix = explosion.RigTransformation.ToTRSMatrix4x4().inverse;

                    SetBonesDeformation(
                        deformationMatrix,
                        explosionRoot,
                        // The root of the skeleton can be found as the 0th child under the SKELETON_NAME transform
                        _parts[explodedPart.Part].Find(Constants.SKELETON_NAME).GetChild(0),
                        explodedPart.Part.Bones.ToArray(),
                        skeletalDeformation.DeformedBones);
                }
            }

            // Apply the local transform to the root
            explosionRoot.localRotation = explosion.ExplodedTransformation.Rotation.UnityValue.ToUnityQuaternion();
            // Posing the root after the parts and anchors are attached is what moves them. Nested
            // roots are children of this root, so they inherit this pose as well.
            explosionRoot.localPosition = explosion.ExplodedTransformation.Position.UnityValue.ToUnityVector3();

            // Add arrows
            foreach (var pair in arrowRoots)
            {
                // Anchors are read after the move. Item1 is the head, which has not moved, and
                // Item2 is the tail, which moved with the part. Child 0 of each is its tangent
                // point.
                ArrowInfo arrowInfo = new ArrowInfo(
                        pair.Value.Item1.transform.position,
                        pair.Value.Item2.transform.position,
                        pair.Value.Item1.transform.GetChild(0).transform.position,
                        pair.Value.Item2.transform.GetChild(0).transform.position,
                        pair.Key.Head.Offset,
                        pair.Key.Tail.Offset,
                        pair.Key.Head.Tip == Arrow.TipStyle.Standard,
                        pair.Key.Tail.Tip == Arrow.TipStyle.Standard,
                        (ArrowColor)pair.Key.ColorId);
                _arrowController.AddArrow(arrowInfo);

                // Destroying the two anchors also destroys their tangent children.
                GameObject.Destroy(pair.Value.Item1);
                GameObject.Destroy(pair.Value.Item2);
            }

            // Recursively parent nested explosions
            foreach (var nestedExplosion in explosion.Explosions)
            {
                // Apply the possible deformations
                ApplyExplosion(nestedExplosion);
            }
        }

        /// <summary>
        /// Mirrors ApplyStepExplosions, but it swaps in no variants and puts each root back at its
        /// rig transformation with bones restored. It then swaps variants back and clears all
        /// arrows and lines.
        /// </summary>
        public void RevertStepExplosions(View view, bool onlyArrows = false)
        {
            foreach (var explosion in view.Explosions)
            {
                MoveToExplosionRoot(explosion, false);
            }

            // Apply the explosion
            foreach (var explosion in view.Explosions)
            {
                if (!onlyArrows || (explosion.HasArrows() || explosion.HasVariants()))
                {
                    // Identity starts the chain of inverse rig transformations that
                    // RevertExplosion builds up through nested explosions.
                    RevertExplosion(explosion, Matrix4x4.identity);
                }
            }

            foreach (var explosion in view.Explosions)
            {
                RemoveFromExplosionRoot(explosion);
            }

            UndoVarianting();

            _originalPartsParents.Clear();

            _arrowController.Clear();
        }

        public void RevertStepExplosions(StepInfo stepInfo, bool onlyArrows = false)
        {
            RevertStepExplosions(stepInfo.MainView, onlyArrows);
        }

        private void RevertExplosion(Explode explosion, Matrix4x4 rigTransform)
        {
            Transform explosionRoot = _explosionRoots[explosion];

            // Putting the root back at its rig transformation returns the parts reparented under
            // it to their unexploded pose.
            explosionRoot.localPosition = explosion.RigTransformation.Position.UnityValue.ToUnityVector3();
            explosionRoot.localRotation = explosion.RigTransformation.Rotation.UnityValue.ToUnityQuaternion();

            // The matrix accumulates down the nesting. For an explosion one level deep it becomes
            // inverse(inner rig) * inverse(outer rig), and that product is passed to its bones and
            // to its children.
            rigTransform = explosion.RigTransformation.ToTRSMatrix4x4().inverse * rigTransform;

            foreach (var explodedPart in explosion.ExplodedParts)
            {
                SkeletalDeformation skeletalDeformation = explodedPart.PartDeformation as SkeletalDeformation;
                if (skeletalDeformation != null && _parts.ContainsKey(explodedPart.Part))
                {
                    RevertBonesDeformation(
                        rigTransform,
                        explosionRoot,
                        // The root of the skeleton can be found as the 0th child under the SKELETON_NAME transform
                        _parts[explodedPart.Part].Find(Constants.SKELETON_NAME).GetChild(0),
                        explodedPart.Part.Bones.ToArray());
                }
            }

            foreach (var nestedExplosion in explosion.Explosions)
            {
                // Apply the possible deformations
                RevertExplosion(nestedExplosion, rigTransform);
            }
        }

        /// <summary>
        /// Reactivates each original and hides its variant. It copies the variant's current pose
        /// onto the original and hands the brick's renderers back, then forgets all swaps.
        /// </summary>
        private void UndoVarianting()
        {
            foreach (var variant in _activeVariants)
            {
                var original = variant.Key;
                var transform = variant.Value;

                original.SetActive(true);
                transform.SetActive(false);

                CopyPartTransformation(transform.transform, original.transform);

                // Change the renderers in the dictionary
                original.GetComponentsInParent<SceneBrick>(true)[0].ReplaceRenderers(transform, original);
            }

            _activeVariants.Clear();
        }

        private void ReplacePartWithVariant(GameObject original, GameObject variant)
        {
            // The owning SceneBrick is the first one found from the part upward. A ghosted brick
            // is switched to no ghosting before the swap.
            var brickScene = original.GetComponentsInParent<SceneBrick>(true)[0];
            if (brickScene.IsGhosted)
                VisibilityManager.SetVisibility(brickScene, SceneBrickVisibility.NO_GHOSTING);

            // Copy the transforms
            CopyPartTransformation(original.transform, variant.transform);

            // The variant takes the original's parent and keeps its world pose, so the later
            // passes can reparent it in the original's place.
            variant.transform.SetParent(original.transform.parent, true);

            original.SetActive(false);
            variant.SetActive(true);

            // Change the renderer in the dictionary
            variant.GetComponentsInParent<SceneBrick>(true)[0].ReplaceRenderers(original, variant);
        }

        /// <summary>
        /// Copies world position and rotation but not scale. For a part with a skeleton, the
        /// skeleton's root bone (child 0 under SKELETON_NAME) is used. A side without a skeleton
        /// uses its own transform, so poses can move between skinned and plain parts.
        /// </summary>
        private void CopyPartTransformation(Transform from, Transform to)
        {
            var skeleton = from.Find(Constants.SKELETON_NAME);
            var toSkeleton = to.Find(Constants.SKELETON_NAME);

            if (skeleton == null)
                skeleton = from;
            else
                skeleton = skeleton.GetChild(0);

            if (toSkeleton == null)
                toSkeleton = to;
            else
                toSkeleton = toSkeleton.GetChild(0);

            //Copy the transformations from the original transform to the variant
            toSkeleton.transform.position = skeleton.transform.position;

            toSkeleton.transform.rotation = skeleton.transform.rotation;
        }
    }
}
