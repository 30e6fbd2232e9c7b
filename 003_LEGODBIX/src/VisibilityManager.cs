/*
 * Static helpers that set one SceneBrick's visibility, or the same visibility on each brick of a
 * list, by delegating to SceneBrick.SetVisibility; an empty list changes nothing.
 */
using System.Collections.Generic;
using LEGO.ModelSDK.Model;

namespace LEGO.DBIX
{
    public class VisibilityManager
    {
        public static void SetVisibility(SceneBrick brick, SceneBrickVisibility visibility)
        {
            brick.SetVisibility(visibility);
        }
        
        public static void SetVisibility(List<SceneBrick> bricks, SceneBrickVisibility visibility)
        {
            foreach (SceneBrick brick in bricks)
            {
                SetVisibility(brick, visibility);
            }
        }
    }
}
