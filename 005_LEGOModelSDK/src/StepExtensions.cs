/*
 * Reads step behaviours and collects the bricks and exploded parts a step contains. GetBricks
 * gathers a step's own bricks, then the bricks of its sub-builds' steps, which recurse through
 * nested sub-builds, then multibuild bricks, keeping duplicates. Exploded parts recurse through
 * nested explosions and are de-duplicated. GetDepth measures nesting by walking parent links.
 */
using System.Collections.Generic;
using System.Linq;
using LEGO.DBILib;

namespace LEGO.ModelSDK
{
    public static class StepExtensions
    {
        public static bool DontShowEopStep(this Step step)
        {
            // Behaviour names are matched exactly, case included.
            return step.Behaviors.Find(b => b.Name == "noEOP") != null;
        }
        
        public static bool MinibuildEopStep(this Step step)
        {
            return step.Behaviors.Find(b => b.Name == "showMiniBuild") != null;
        }
        
        public static bool StepHasSticker(this Step step)
        {
            foreach (var inBrick in step.InBricks)
            {
                // Returns at the first sticker in InBricks; sub-builds and multibuilds are not
                // checked.
                if (inBrick.Brick.IsStickerBrick()) return true;
            }

            return false;
        }

        public static List<Brick> GetBricks(this Step step)
        {
            var ansList = new List<Brick>();
            
            ansList.AddRange(step.GetBricksFromInBricks());
            ansList.AddRange(step.GetBricksFromSubbuilds());
            ansList.AddRange(step.GetBricksFromMultibuilds());
            
            return ansList;
        }

        public static List<Brick> GetBricksFromInBricks(this Step step)
        {
            var ansList = new List<Brick>();
            
            foreach (var inBrick in step.InBricks)
            {
                ansList.Add(inBrick.Brick);
            }
            
            return ansList;
        }
        
        public static List<Brick> GetBricksFromSubbuilds(this Step step)
        {
            var ansList = new List<Brick>();

            foreach (var subBuild in step.SubBuilds)
            {
                foreach (var subStep in subBuild.Steps)
                {
                    // Calls GetBricks on each sub-step, so nested sub-builds at any depth are
                    // included.
                    ansList.AddRange(subStep.GetBricks());
                }
            }
            
            return ansList;
        }
        
        public static List<Brick> GetBricksFromMultibuilds(this Step step)
        {
            var ansList = new List<Brick>();
            
            foreach (var multiBuild in step.MultiBuilds)
            {
                ansList.AddRange(multiBuild.Bricks);
            }
            
            return ansList;
        }

        public static List<Part> GetExplodedPartsList(this Step step)
        {
            return GetExplodedPartsList(step.View.Explosions);
        }

        private static List<Part> GetExplodedPartsList(List<Explode> explosions)
        {
            List<Part> ansList = new List<Part>();

            foreach (var explosion in explosions)
            {
                foreach (var explodedPart in explosion.ExplodedParts)
                {
                    ansList.Add(explodedPart.Part);
                }
                
                ansList.AddRange(GetExplodedPartsList(explosion.Explosions));
            }
            
            // Distinct uses the parts' default equality and runs at each recursion level.
            return ansList.Distinct().ToList();
        }

        public static int GetDepth(this Step step)
        {
            int i = 0;
            Step tempStep = step;
            // Steps up two Parent links per level: a step with no Parent, or whose Parent has no
            // Parent, gets 0, and each further level of nesting adds 1.
            while (tempStep.Parent != null && tempStep.Parent.Parent != null)
            {
                i += 1;
                tempStep = tempStep.Parent.Parent;
            }

            return i;
        }
    }
}
