/*
 * Derives string keys from a brick's design, surfaces, decorations, variants and persistent id,
 * and uses them to compare and de-duplicate bricks. Sticker bricks, detected from the first part's
 * type, are keyed by persistent id instead of by surface content. The type tests read only
 * Parts.First(), so every method that calls them needs a brick with at least one part.
 */
using System.Collections.Generic;
using System.Linq;
using LEGO.DBILib;

namespace LEGO.ModelSDK
{
    public static class BrickExtensions
    {
        /// <summary>
        /// Compares the two GetColorIdentifier strings exactly, so the same colours listed in a
        /// different surface order count as different.
        /// </summary>
        public static bool HasSimilarColorWith(this Brick brickA, Brick brickB)
        {
            var colorIdentifierA = brickA.GetColorIdentifier();
            var colorIdentifierB = brickB.GetColorIdentifier();

            return colorIdentifierA.Equals(colorIdentifierB);
        }

        /// <summary>
        /// Keeps the first brick seen for each UniqueEOPTag; later bricks with the same tag are
        /// dropped.
        /// </summary>
        public static List<Brick> GetUniques(this List<Brick> bricks)
        {
            var uniqueColor = new Dictionary<string, Brick>();
            foreach (var brick in bricks)
            {
                var uniqueTag = brick.UniqueEOPTag();

                if (uniqueColor.ContainsKey(uniqueTag)) { continue; }
                uniqueColor.Add(uniqueTag, brick);
            }

            return uniqueColor.Values.ToList();
        }

        /// <summary>
        /// Non-sticker example: design 3001 with part variants 0 and 7 and decoration 12 gives
        /// "3001_712", because zero variant ids are skipped and the decoration id is appended with
        /// no separator. Sticker bricks use the persistent id.
        /// </summary>
        public static string ResourceTag(this Brick brick)
        {
            var tag = System.Guid.NewGuid().ToString();
            if (!brick.IsStickerBrick())
            {
                tag = brick.Design.Id.ToString();
                foreach (var brickPart in brick.Parts)
                {
                    if (brickPart.Variant.HasValue)
                    {
                        tag += brickPart.Variant.Value.Id != 0 ? "_" + brickPart.Variant.Value.Id : "";
                    }
                }
                tag += brick.DecorationBrief.Id != 0 ? brick.DecorationBrief.Id.ToString() : "";
            }
            else
            {
                tag = brick.PersistentId.ToString();
            }
            
            return tag;
        }
        
        public static Identifier GetStickerSheet(this Brick brick)
        {
            // Non-sticker bricks get a default-constructed Identifier.
            return brick.IsStickerBrick() ? brick.Parts.First().Sticker.StickerSheet : new Identifier();
        }
        /// <summary>
        /// Model bricks return the persistent id for stickers or the passed part's variant id for
        /// variant bricks; every other case, including isModelBrick false, returns the part's
        /// design id.
        /// </summary>
        public static string GetBrickPartInstanceID (this Brick brick, Part part, bool isModelBrick)
        {
            if (isModelBrick)
            {
                if (brick.IsStickerBrick())
                {
                    return brick.PersistentId.ToString();
                }

                if (brick.IsVariantBrick())
                {
                    return part.Variant.Value.Id.ToString();
                }
            }
            return part.Design.Id.ToString();
        }

        public static DecorationDescription GetStickerDecorationDescription(this Brick brick)
        {
            return brick.Parts.First().Sticker.Decoration;
        }

        /// <summary>
        /// Example: design 3001 with one surface of colour 21 and shader 0 and no decorations gives
        /// "3001_21:0"; a sticker gives the design id, an underscore and the persistent id.
        /// </summary>
        public static string UniqueEOPTag(this Brick brick)
        {
            var tag = brick.Design.Id.ToString();
            if (!brick.IsStickerBrick())
            {
                foreach (var part in brick.Parts)
                {
                    foreach (var surface in part.Surfaces)
                    {
                        // All surfaces of all parts are written before any decoration, so both
                        // part order and surface order change the tag.
                        tag += "_" + surface.ColorId + ":" + surface.ShaderId;
                    }
                }

                foreach (var part in brick.Parts)
                {
                    foreach (var dec in part.Decorations)
                    {
                        tag += "_" + dec.Name + ":" + dec.SurfaceName;
                    }
                }
            }
            else
            {
                tag += "_" + brick.PersistentId;
            }
 
            return tag;
        }
        
        public static bool IsVariantBrick(this Brick biBrick)
        {
            return biBrick.Parts.First().Variant.HasValue;;
        }
        
        public static bool IsFlexBrick(this Brick biBrick)
        {
            return biBrick.Parts.First().PartType == Part.Type.Flex;
        }
        
        public static bool IsStickerBrick(this Brick biBrick)
        {
            return biBrick.Parts.First().PartType == Part.Type.Sticker;
        }
        
        /// <summary>
        /// Same key as UniqueEOPTag without the leading design id, so bricks of different designs
        /// but equal colouring produce equal strings.
        /// </summary>
        public static string GetColorIdentifier(this Brick brick)
        {
            string tag = "";
            if (!brick.IsStickerBrick())
            {
                foreach (var part in brick.Parts)
                {
                    foreach (var surface in part.Surfaces)
                    {
                        tag += "_" + surface.ColorId + ":" + surface.ShaderId;
                    }
                }

                foreach (var part in brick.Parts)
                {
                    foreach (var dec in part.Decorations)
                    {
                        tag += "_" + dec.Name + ":" + dec.SurfaceName;
                    }
                }
            }
            else
            {
                tag += "_" + brick.PersistentId;
            }
 
            return tag;
        }
    }
}
