/*
 * Walks a tree where sub-builds hold steps and steps hold further sub-builds, to list steps,
 * bricks, parts, variant identifiers and nested sub-builds, and to find sub-builds by name. Most
 * walks recurse depth-first through every level; GetSubBuildWithName and GetPathIndex look only at
 * the direct sub-builds of the first step. GetSubBuildSteps, GetBricks and GetParts treat a null
 * sub-build as empty, while the other methods dereference it.
 */
using System.Collections.Generic;
using System.Linq;
using LEGO.DBILib;

namespace LEGO.ModelSDK
{
    public static class SubBuildExtensions
    {
        public static List<Step> GetSubBuildSteps(this SubBuild subBuild)
        {
            var ansList = new List<Step>();
            
            if (subBuild != null)
            {
                foreach (var step in subBuild.Steps)
                {
                    foreach (var sb in step.SubBuilds)
                    {
                        // Nested steps are added before the step that holds them: step S1 with a
                        // sub-build containing T1 yields T1, then S1.
                        ansList.AddRange(GetSubBuildSteps(sb));
                    }
                    ansList.Add(step);
                }
            }

            return ansList;
        }
        
        public static List<Brick> GetBricks(this SubBuild subBuild)
        {
            var ansList = new List<Brick>();
            
            if (subBuild != null)
            {
                foreach (var step in subBuild.Steps)
                {
                    // Unlike GetParts, this keeps duplicates.
                    ansList.AddRange(step.GetBricks());
                }
            }
            
            return ansList;
        }
        
        public static List<Part> GetParts(this SubBuild subBuild)
        {
            var ansList = new List<Part>();
            
            if (subBuild != null)
            {
                foreach (var step in subBuild.Steps)
                {
                    var bricks = step.GetBricks();
                    foreach (var brick in bricks)
                    {
                        ansList.AddRange(brick.Parts);
                    }
                }
            }
            
            // Parts repeated across bricks or steps appear once, by default equality.
            return ansList.Distinct().ToList();
        }

        private static void AddVariants(List<Identifier> list, Explode explode)
        {
            foreach (var part in explode.ExplodedParts)
            {
                var variant = part.GetVariant();
                if (variant.HasValue)
                {
                    list.Add(variant.Value);
                }
            }

            foreach (var subExplode in explode.Explosions)
            {
                AddVariants(list, subExplode);
            }
        }
        
        public static List<Identifier> GetVariantsInSteps(this SubBuild subBuild)
        {
            var ansList = new List<Identifier>();
            var allSubbuildSteps = GetSubBuildSteps(subBuild);
            // The step that owns this sub-build is also scanned, so its explosions count too.
            if (subBuild.Parent != null) allSubbuildSteps.Add(subBuild.Parent);
            
            foreach (var step in allSubbuildSteps)
            {
                // Variants are appended per exploded part with duplicates kept; parts without a
                // variant are skipped.
                if (step.View.Explosions.Count > 0)
                {
                    foreach (var explosion in step.View.Explosions)
                    {
                        AddVariants(ansList, explosion);
                    }
                }
            }
            
            return ansList;
        }
        
        /// <summary>
        /// Searches only the first step's direct sub-builds; throws if there are no steps.
        /// </summary>
        public static SubBuild GetSubBuildWithName(this SubBuild subBuild, string name)
        {
            foreach (var sb in subBuild.Steps[0].SubBuilds)
            {
                if (string.Equals(sb.Name, name))
                {
                    return sb;
                }
            }
            // Returns null when no direct sub-build of the first step matches.
            return null;
        }
        
        public static SubBuild GetSubBuildWithNameDeep(this SubBuild subBuild, string name)
        {
            // Two null names count as a match, so a null name returns the first sub-build whose
            // name is null, starting with this one.
            if (subBuild.Name == null && name == null)
            {
                return subBuild;
            }
            
            if (subBuild.Name != null && subBuild.Name.Equals(name))
            {
                return subBuild;
            }
            
            foreach (var step in subBuild.Steps)
            {
                foreach (var sb in step.SubBuilds)
                {
                    // Each child is tested by name first and only then searched recursively, so
                    // the first match in depth-first order wins.
                    if (string.Equals(sb.Name, name))
                    {
                        return sb;
                    }
                    else
                    {
                        var sbFound = sb.GetSubBuildWithNameDeep(name);
                        if (sbFound != null)
                        {
                            return sbFound;
                        }
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Appends in pre-order to the caller's list without clearing it; each sub-build comes
        /// before its own nested ones.
        /// </summary>
        public static void GetAllSubBuilds(this SubBuild subBuild, List<SubBuild> allSubBuilds)
        {
            foreach (var step in subBuild.Steps)
            {
                foreach (var sb in step.SubBuilds)
                {
                    allSubBuilds.Add(sb);
                    GetAllSubBuilds(sb, allSubBuilds);
                }
            }
        }
        
        public static int GetPathIndex(this SubBuild subBuild, string name)
        {
            for (var i = 0; i < subBuild.Steps[0].SubBuilds.Count; i++)
            {
                // Indexes the same set that GetSubBuildWithName searches and returns -1 when
                // nothing matches; a sub-build with a null Name makes this throw.
                if (subBuild.Steps[0].SubBuilds[i].Name.Equals(name))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
