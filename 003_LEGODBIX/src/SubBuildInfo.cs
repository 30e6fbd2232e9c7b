/*
 * Wraps a SubBuild as an ordered list of StepInfo objects, linked upward through Parent to the
 * StepInfo that contains it. The root constructor wraps every step as it is. The nested
 * constructor is driven by SubBuildAttributes flags. A modular sub-build is built from clones of
 * the parent step: one initial step plus one mounting step for each sub-build in its first step.
 * Any other nested sub-build wraps each of its steps with StepAttributes.All. Either nested form
 * may end with an extra "_Final" step, and brick and step queries filter Steps by each step's
 * Index.
 */
using System;
using System.Collections.Generic;
using LEGO.DBILib;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using UnityEngine;
using System.Linq;

namespace LEGO.DBIX
{
    public class SubBuildInfo
    {
        public StepInfo Parent { get; private set; }
        public SubBuildAttributes Attributes { get; private set; }
        public int MultibuildIndex { get; private set; }
        public List<StepInfo> Steps { get; private set; }= new List<StepInfo>();
        private SubBuild _subBuild;
        /// <summary>
        /// With no SubBuild, as on modular sets, Multiplier falls back to 1; IsMultibuild is true
        /// only when the multiplier is above 1.
        /// </summary>
        public int Multiplier => _subBuild?.Multiplier ?? 1;
        public bool IsMultibuild => _subBuild != null && _subBuild.Multiplier > 1;
        /// <summary>
        /// First and Last throw InvalidOperationException if Steps is empty.
        /// </summary>
        public StepInfo FirstStep => Steps.First();
        public StepInfo LastStep => Steps.Last();

        public List<Part> Parts => _subBuild.GetParts();

        /// <summary>
        /// Follows Parent links up to five levels and returns true if the third, fourth or fifth
        /// link is null; deeper nesting returns false.
        /// </summary>
        public bool IsTopSubBuild()
        {
            if(Parent.Parent.Parent == null)
                return true;
            if(Parent.Parent.Parent.Parent == null)
                return true;
            if(Parent.Parent.Parent.Parent.Parent == null)
                return true;
            return false;
        }

        public SubBuildInfo(SubBuild subBuild)
        {
            _subBuild = subBuild;
            // A root sub-build has no parent; Attributes stays None and MultibuildIndex stays 0.
            Parent = null;

            foreach (var step in subBuild.Steps)
            {
                StepInfo stepInfo = new StepInfo(this, step);
                Steps.Add(stepInfo);
            }
        }
        
        public SubBuildInfo(StepInfo parent, SubBuild subBuild, int multibuildIndex, SubBuildAttributes attributes = SubBuildAttributes.None)
        {
            Parent = parent;
            Attributes = attributes;
            MultibuildIndex = multibuildIndex;

            // Modular steps are clones of the parent step rather than the sub-build's own steps.
            if (HasAttribute(SubBuildAttributes.IsModular))
            {
                _subBuild = null; // We are not using multibuilds objects on modular sets.
                
                StepInfo initialStepInfo = Parent.Clone(this);
                initialStepInfo.Name = "InitialStep";
                Steps.Add(initialStepInfo);

                // Each direct sub-build of the first step gets its own clone holding only that
                // sub-build, e.g. sub-builds A and B give InitialStep, MountingStepA,
                // MountingStepB.
                foreach (SubBuild mountingSubbuild in subBuild.Steps[0].SubBuilds)
                {
                    StepInfo mountingStep = Parent.Clone(this);
                    mountingStep.Name = "MountingStep" + mountingSubbuild.Name;
                    mountingStep.CreateSubBuilds(new List<SubBuild>{mountingSubbuild});
                    Steps.Add(mountingStep);
                }
                
                if(HasAttribute(SubBuildAttributes.HasFakeFinalStep))
                {
                    StepInfo finalStepInfo = Parent.Clone(this);
                    finalStepInfo.Name = finalStepInfo.Name + "_Final";
                    Steps.Add(finalStepInfo);
                }
                // Returning here skips the normal wrapping, so _subBuild stays null for modular
                // sets.
                return;
            }

            _subBuild = subBuild;
            foreach (var step in subBuild.Steps)
            {
                StepInfo stepInfo = new StepInfo(this, step, StepAttributes.All);
                Steps.Add(stepInfo);
            }

            if(HasAttribute(SubBuildAttributes.HasFakeFinalStep))
            {
                // The fake final step repeats the last real step with StepAttributes.None and a
                // "_Final" suffix.
                StepInfo finalStepInfo = new StepInfo(this, subBuild.Steps.Last(), StepAttributes.None);
                finalStepInfo.Name = finalStepInfo.Name + "_Final";
                Steps.Add(finalStepInfo);
            }
        }
        
        public bool HasAttribute(SubBuildAttributes attribute)
        {
            // True if any bit of the argument is set, so a combined flag passes when either part
            // is present.
            return (Attributes & attribute) != 0;
        }
        
        public List<SceneBrick> GetSceneBricks(int fromIndex = 0, int toIndex = Int32.MaxValue)
        {
            var list = new List<SceneBrick>();
            var steps = GetSteps(fromIndex, toIndex);
            
            foreach (var step in steps)
            {
                list.AddRange(step.GetSceneBricks(BrickTypeRequest.All));
            }
            
            list = list.Distinct().ToList(); // This is needed to avoid duplicated bricks in the list. The SubBuildInfo can be used in a multibuild context.
            return list;
        }

        public List<StepInfo> GetSteps(int fromIndex = 0, int toIndex = Int32.MaxValue)
        {
            // Both ends are inclusive and compare each step's Index, not its list position, e.g.
            // GetSteps(2, 4) returns the steps indexed 2, 3 and 4.
            return Steps.Where(s => s.Index >= fromIndex && s.Index <= toIndex).ToList();
        }
    }
}
