/*
 * Exposes an exploded part's nullable Variant identifier through an extension method.
 */
namespace LEGO.ModelSDK
{
    using DBILib = LEGO.DBILib;

    public static class ExplodedPartExtension
    {
        public static DBILib.Identifier? GetVariant(this DBILib.ExplodedPart explodedPart)
        {
            return explodedPart.Variant;
        }
    }
}
