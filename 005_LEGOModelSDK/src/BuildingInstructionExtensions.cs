/*
 * Maps bricks to the bags of a building instruction and finds the last step name of a named
 * sub-build. Bag lookups test membership with Contains on each bag's brick list and return the
 * first matching bag in the order Bags.Values yields them, or null.
 */
using System.Collections.Generic;
using System.Linq;
using LEGO.DBILib;
using UnityEngine;

namespace LEGO.ModelSDK
{
    public static class BuildingInstructionExtensions
    {
        public static Bag GetBagForBrick(this BuildingInstruction buildingInstruction, Brick brick)
        {
            foreach (var bagId in buildingInstruction.Bags.Values)
            {
                if (bagId.Elements.Bricks.Contains(brick))
                {
                    return bagId;
                }
            }

            return null;
        }

        public static Dictionary<Brick, Bag> GetBrickBagMapping(this BuildingInstruction buildingInstruction, List<Brick> bricks)
        {
            var ansDict = new Dictionary<Brick, Bag>();

            foreach (var brick in bricks)
            {
                // Pre-set to null so a brick in no bag still gets an entry; a brick repeated in
                // the input keeps one entry.
                ansDict[brick] = null;
                
                foreach (var bag in buildingInstruction.Bags.Values)
                {
                    if (bag.Elements.Bricks.Contains(brick))
                    {
                        ansDict[brick] = bag;
                        break;
                    }
                }
            }
            
            return ansDict;
        }
        
        public static List<Brick> GetBricksForBag(this BuildingInstruction buildingInstruction, uint bagIdx)
        {
            return buildingInstruction.Bags[bagIdx].Elements.Bricks;
        }
        
        public static int GetBagCount(this BuildingInstruction buildingInstruction)
        {
            return buildingInstruction.Bags.Count;
        }

        /// <summary>
        /// Searches the whole tree from RootSubBuild; a missing sub-build or one without steps
        /// yields an empty string.
        /// </summary>
        public static string GetLastStepForSubBuild(this BuildingInstruction bi, string buildStepSubbuild)
        {
            var subBuildWithName = bi.RootSubBuild.GetSubBuildWithNameDeep(buildStepSubbuild);
            var finalSubstep = subBuildWithName?.Steps.LastOrDefault();
            if (finalSubstep == null)
            {
                return string.Empty;
            }
            return finalSubstep.Name;
        }
    }
}
