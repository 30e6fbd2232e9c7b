/*
 * Checks an explode tree for any part with arrows or a variant by collecting the parts of all
 * nested explosions into one list, then testing that list.
 */
using System.Linq;
using System.Collections.Generic;

namespace LEGO.ModelSDK
{
    using DBILib = LEGO.DBILib;

    public static class ExplodeExtension
    {
        /// <summary>
        /// Depth-first: adds this level's parts, then recurses into each child explosion, all into
        /// the caller's list.
        /// </summary>
        private static void GetExplodedParts(DBILib.Explode explode, List<DBILib.ExplodedPart> explodedParts)
        {
            foreach (var part in explode.ExplodedParts)
            {
                explodedParts.Add(part);
            }
            foreach (var l in explode.Explosions)
            {
                GetExplodedParts(l, explodedParts);
            }
        }

        public static bool HasArrows(this DBILib.Explode explode)
        {
            var explodedParts = new List<DBILib.ExplodedPart>();
            GetExplodedParts(explode, explodedParts);
            // An explode with no parts anywhere returns false.
            return explodedParts.Where(x => x.Arrows.Count > 0).ToList().Count > 0;
        }

        public static bool HasVariants(this DBILib.Explode explode)
        {
            var explodedParts = new List<DBILib.ExplodedPart>();
            GetExplodedParts(explode, explodedParts);
            return explodedParts.Where(x => x.GetVariant().HasValue).ToList().Count > 0;

        }
    }
}
