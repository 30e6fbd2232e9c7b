/*
 * Works out which asset bundles one brick needs and keeps them as this compound entity's data
 * entities; it has no base entities and no recipe to read. PopulateDataEntities builds (id,
 * revision) pairs from the brick's parts and its decoration and asks AssetCache for the matching
 * bundle assets. Progress is then measured over those data entities alone. The second constructor
 * skips that lookup by taking ready-made entities and marking the draft complete straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LEGO.DBILib;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Providers;

namespace LEGO.ModelSDK.Model
{
    /// <summary>
    /// BrickDraft Class:
    /// Holds on to the instructions and order to create hierarchy.
    /// A draft may be put together in multiple locations.
    /// </summary>
    public class BrickDraft : CompoundEntity
    {
        public Brick Brick { get; private set; }

        public BrickDraft(AssetProvider provider, Brick brick): base(provider, true)
        {
            Brick = brick;
        }

        public BrickDraft(AssetProvider provider, Brick brick, params Entity[] resourceEntities) : base(provider, true)
        {
            Brick = brick;
            // These entities replace whatever PopulateDataEntities would have requested.
            dataEntities = resourceEntities;

            // Since we are provided entities, we can fake complete here.
            EntityStatus = EntityStatus.Complete;
        }

        protected override void PopulateBaseEntities()
        {
            baseEntities = new Entity[] {};
        }

        protected override void ReadRecipe(){}

        protected override void PopulateDataEntities()
        {
            List<Entity> constituentRequests = new List<Entity>();
            // Each pair is (id, revision) and becomes one geometry bundle request.
            List<Tuple<string, string>> parts = new List<Tuple<string, string>>();
            foreach (Part part in Brick.Parts)
            {
                var designRevision = part.Design.Revision;
                // A part with a variant asks for two geometries, the variant's first and then the
                // design's. For example, one part with variant V on design D1 and one plain part
                // on design D2 give the list V, D1, D2.
                if (part.Variant != null)
                {                    
                    parts.Add(new Tuple<string, string>(part.Variant.Value.Id.ToString(), part.Variant.Value.Revision));
                    parts.Add(new Tuple<string, string>(part.Design.Id.ToString(), designRevision));
                }
                else
                {
                    parts.Add(new Tuple<string, string>(part.Design.Id.ToString(), designRevision));
                }
            }
            constituentRequests.AddRange(AssetCache.GetAddBundleAssets<BrickGeometryAsset>(assetProvider, parts.ToArray()));

            // A decoration id of 0 means no decoration bundle is requested.
            if (Brick.DecorationBrief.Id != 0)
            {
                Tuple<string, string> decoIdRef = new Tuple<string, string>(Brick.DecorationBrief.Id.ToString(), Brick.DecorationBrief.Revision);
                constituentRequests.AddRange( AssetCache.GetAddBundleAssets<CompoundDecorationAsset>(assetProvider, new Tuple<string, string>[] { decoIdRef }));
            }

            // Distinct removes entries that are equal under the entities' own equality, so
            // repeated requests collapse only when they return the same entity.
            dataEntities = constituentRequests.Distinct().ToArray();
        }

        /// <summary>
        /// Base entities are always empty here, so progress depends only on the requested bundles.
        /// </summary>
        public override float Progress()
        {
            return RequestOperator.GetNormalizedEntityProgress(dataEntities);
        }
    }
}
