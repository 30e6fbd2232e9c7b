/*
 * Holds the scene names used by DBIX as shared read-only strings.
 */
namespace LEGO.DBIX
{
    public static class Scenes
    {
        public static readonly string SCENE_ENTRY_DBIX = "EntryPoint_DBIX";
        public static readonly string SCENE_QUICK_ACCESS = "QuickSKUAccess";
        public static readonly string SCENE_DBIX_MAIN = "DBIXMain";
        public static readonly string SCENE_DBIX_BRITERO = "DBIX_BRITERO";

    }

}
