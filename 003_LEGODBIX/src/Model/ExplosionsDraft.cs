/*
 * Gathers the brick geometry that a sub-build's steps need, as a compound entity with no base
 * entities. ReadRecipe stores the variant identifiers found in PathBI's steps.
 * PopulateDataEntities turns each one into a geometry asset request keyed by id and revision, and
 * Progress reports the normalized progress of those requests.
 */
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Providers;
using System.Collections.Generic;
using System.Linq;
using LEGO.DBILib;
using System;

namespace LEGO.DBIX.Model
{
	public class ExplosionsDraft : CompoundEntity
	{
        public SubBuild PathBI { get; private set; }

        private List<Identifier> _variants;

        public ExplosionsDraft(AssetProvider provider, SubBuild pathBI) : base(provider, true)
        {
            PathBI = pathBI;
        }

        protected override void PopulateBaseEntities()
		{
			baseEntities = new Entity[0];
        }

        protected override void ReadRecipe()
		{
            _variants = PathBI.GetVariantsInSteps();
        }

		protected override void PopulateDataEntities()
        {
            var entities = new List<Entity>();

            foreach(var variant in _variants)
            {
                var idAndReVision = new System.Tuple<string, string>(variant.Id.ToString(), variant.Revision);
                entities.AddRange(AssetCache.GetAddBundleAssets<BrickGeometryAsset>(assetProvider, new[] { idAndReVision }));
            }

            // Distinct drops entries that repeat under Entity's equality before the list becomes
            // the data entities that Progress measures.
            this.dataEntities = entities.Distinct().ToArray();
        }

        public override float Progress()
		{
			return RequestOperator.GetNormalizedEntityProgress(dataEntities);
		}
	}
}
