/*
 * Describes one move from a StepInfo to another and classifies it so that animations can be
 * chosen. Setup stores both ends and computes the flip check once. Every other flag is worked out
 * on each read from the steps' Index values and their Parent links. In those links, a step's
 * Parent is a sub build, and that sub build's Parent is the step that mounts it. A from step with
 * Index -1 marks the first transition of a path and short-circuits the checks that would follow
 * its null Parent.
 */
using LEGO.ModelSDK;
using System;
using System.Linq;
using LEGO.DBILib;
using UnityEngine;

namespace LEGO.DBIX
{
    public class StepTransition
    {
        public StepInfo from;
        public StepInfo to;

        public bool IsFinished { get; set; }
        
        public bool IsForward => to.Index > from.Index;
        public bool IsInitial => from.Index == -1;

        public bool IsSameSubBuild => !IsInitial && from.Parent == to.Parent;
        /// <summary>
        /// True when the from step's sub build is mounted by the to step, that is, when leaving a
        /// finished sub build.
        /// </summary>
        public bool IsMountingSubBuild => !IsInitial && from.Parent.Parent == to;
        /// <summary>
        /// True when the to step belongs to a sub build that is mounted by a step in the from
        /// step's sub build.
        /// </summary>
        public bool IsEnteringSubBuild => !IsInitial && from.Parent == to.Parent.Parent.Parent;
        /// <summary>
        /// Any move that is neither within one sub build nor mounting counts as entering, including
        /// jumps between unrelated sub builds.
        /// </summary>
        public bool IsEnteringAnySubBuild => !IsSameSubBuild && !IsMountingSubBuild;
        public bool IsEnteringMultibuild => IsEnteringAnySubBuild && to.Parent.IsMultibuild;
        public bool IsEnteringMultibuildPreview => IsEnteringMultibuild && to.Parent.HasAttribute(SubBuildAttributes.HasPreview) && IsForward;
        public bool IsFlippedOver { get; private set; }
        public bool IsSliding { get; private set; }
        public bool IsBackFromAugmentedStep => !IsForward && from.HasAugmentation;
        /// <summary>
        /// Runs only on forward moves whose two ends are neither orthographic nor right-vs-wrong or
        /// customization steps. It also needs either an entry into a top sub build or a mount out
        /// of one that the to step does not explode.
        /// </summary>
        public bool HasSubBuildAnimation => IsForward && !to.IsOrthographic && !from.IsOrthographic && !to.HasRightVsWrong && !from.HasRightVsWrong && !to.HasCustomization && !from.HasCustomization && 
                                           (IsEnteringSubBuild && to.Parent.IsTopSubBuild() || (IsMountingSubBuild && from.Parent.IsTopSubBuild() && !HasExplodedMountingSubbuild));
        /// <summary>
        /// For example, entering a top sub build with 5 bricks counts as small, and so does any
        /// entry whose target step has explosions.
        /// </summary>
        public bool HasSmallSubBuildAnimation => IsEnteringSubBuild && to.Parent.IsTopSubBuild() && (to.SubBuildBricks.Count < 6 || to.Explosions.Count > 0);
        public bool HasExplodedMountingSubbuild => from.Parent.Parts.Intersect(to.ExplodedParts).Any();
        /// <summary>
        /// Compares the full TRS matrices for exact equality.
        /// </summary>
        public bool HasSameEMT => IsInitial || from.ModelTransformation.ToTRSMatrix4x4() == to.ModelTransformation.ToTRSMatrix4x4();

        /// <summary>
        /// The checks run in order. Pay attention, an initial move or sliding rules out animation.
        /// A backward move animates only within one sub build. A forward move animates within one
        /// sub build or when mounting, but not when entering.
        /// </summary>
        public bool HasAnimatedTransformation
        {
            get
            {
                if (HasStepWithPayAttention) return false;
                
                if (IsInitial || IsSliding)
                {
                    return false;
                }

                if (!IsForward)
                {
                    return IsSameSubBuild;
                }

                if (IsSameSubBuild)
                {
                    return true;
                }

                if (IsEnteringSubBuild)
                {
                    return false;
                }

                if (IsMountingSubBuild)
                {
                    return true;
                }

                return false;
            }
        }

        public bool HasStepWithPayAttention => to.HasPayAttention || from.HasPayAttention;

        public int StepDelta => Math.Abs(from.Index - to.Index);

        public void Setup(PathInfo pathInfo, StepInfo from, StepInfo to, bool sliding)
        {
            this.from = from;
            this.to = to;
            IsFinished = false;
            IsSliding = sliding;
            // The last step is never marked as flipped over.
            IsFlippedOver = !to.IsLast && IsRotated(pathInfo);
        }

        /// <summary>
        /// Compares the to step's rotation with that of its neighbour on the side the move comes
        /// from: Index - 1 going forward, Index + 1 going back. Forward moves have to.Index above a
        /// non-negative from.Index, and the last step is skipped in Setup, so the neighbour index
        /// stays within Steps.
        /// </summary>
        private bool IsRotated(PathInfo pathInfo)
        {
            if (IsInitial) return false;

            var currentStep = to;
            var otherIndex = IsForward ? to.Index - 1 : to.Index + 1;
            var otherStep = pathInfo.Steps[otherIndex];

            if (otherStep == null) return false;

            Transformation fromTransformation = otherStep.ModelTransformation;

            Transformation otherTransformation = to.ModelTransformation;

            // When the neighbour sits in another sub build, only one nested directly under a step
            // of the to step's sub build is compared. Going back, the mounting step is used. Going
            // forward, the step just before the first step of the to step's first sub build is
            // used.
            if (otherStep.Parent != to.Parent)
            {
                var previousStep = otherStep.Parent.Parent;
                if (previousStep.Parent == to.Parent)
                {
                    if (!IsForward)
                    {
                        fromTransformation = previousStep.ModelTransformation;
                    }
                    else
                    {
                        // Do not check for a rotation when entering a subbuild from outside
                        // The subbuild always usually faces towards the user for one Step
                        if (currentStep.SubBuilds.Count <= 0) return false;
                        var firstSubBuildStepIndex = to.SubBuilds[0].FirstStep.Index - 1;
                        if (firstSubBuildStepIndex < 0) return false;
                        var firstSubBuildStep = pathInfo.Steps[firstSubBuildStepIndex];
                        if (firstSubBuildStep == null) return false;
                        fromTransformation = firstSubBuildStep.ModelTransformation;
                    }
                }
                else
                {
                    return false;
                }
            }

            // Convert to Unity quaternion convention
            var fromRotation = fromTransformation.Rotation.UnityValue.ToUnityQuaternion();
            var toRotation = otherTransformation.Rotation.UnityValue.ToUnityQuaternion();

            // The Euler angles are compared per axis with wrapping. For example, 350 degrees
            // against 10 degrees gives a difference of 20 and does not count as a flip.
            var diff = fromRotation.eulerAngles - toRotation.eulerAngles;

            // A flip needs a wrapped difference strictly above 90 degrees on at least one axis, so
            // exactly 90 on every axis does not count.
            return Mathf.Abs(Mathf.DeltaAngle(0f, diff.x)) > 90f || Mathf.Abs(Mathf.DeltaAngle(0f, diff.y)) > 90f || Mathf.Abs(Mathf.DeltaAngle(0f, diff.z)) > 90f;
        }
    }
}
