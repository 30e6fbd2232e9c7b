/*
 * Supplies the addresses of the building-instructions service. Some are built by appending a fixed
 * path to the inherited Microservice base. Others are looked up by key in the inherited endpoints
 * table. The constructor registers "/api/v1" as the supported version for the service node.
 */
using LEGO.ModelSDK.Storage;

namespace LEGO.DBIX
{
    public class DbixEndpoints : BaseEndpoints
    {
        public static readonly string PreferencesXML = "DBIXPrefs";

        public string BIEndpoint => Microservice + "/buildinginstructions";

        public string BIExceptionList => endpoints["biexceptionlist"];

        public string StickerRotations => endpoints["stickersrotation"];

        public string ConflictingElements => Microservice + "/conflictingelements";

        public string AlignmentElements => Microservice + "/alignmentelements";

        public string MiscStepsData => Microservice + "/miscstepsdata";

        public string PayAttention => Microservice + "/difficultsteps";

        public DbixEndpoints()
        {
            supportedServiceVersions[_serviceNode] = "/api/v1";
        }

        public string NPSCard(bool free, string language)
        {
            // For example, free = true and language "en" gives the key "npscard_available_en". The
            // ContainsKey check returns null for an absent key instead of reaching the indexer.
            string key = $"npscard_{(free ? "available" : "taken")}_{language}";

            if (!endpoints.ContainsKey(key))
                return null;

            return endpoints[key];
        }
    }
}
