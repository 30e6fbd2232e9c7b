/*
 * Defines an entity made of two arrays of sub-entities that loads in two phases. Process fills and
 * schedules the base entities, and on success it reads the recipe, fills the data entities and
 * schedules those. The final status is reported through the given handler combined with
 * FinishedCallback. The EntityStatus flags record how far loading got, so a later Process on a
 * partial entity resumes with the data phase only. The other methods walk both arrays, recursing
 * into nested compound entities, to gather bundle assets or entities of a type, or to unload
 * everything.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Providers;

namespace LEGO.ModelSDK
{
    public abstract class CompoundEntity : Entity
    {
        /// <summary>
        /// Filled by PopulateBaseEntities at the start of Process and scheduled first;
        /// GetAllSubEntities, the collectors and UnloadResources all skip it when null.
        /// </summary>
        public Entity[] baseEntities;
        /// <summary>
        /// Filled by PopulateDataEntities only after the base phase completes and ReadRecipe has
        /// run, then scheduled by DownloadResources.
        /// </summary>
        public Entity[] dataEntities;
        
        protected AssetProvider assetProvider;
        /// <summary>
        /// Passed to both ScheduleMany calls, so it governs the base phase and the data phase
        /// alike.
        /// </summary>
        private readonly bool _interruptOnFail;

        protected CompoundEntity(AssetProvider provider, bool interruptOnFail = true)
        {
            _interruptOnFail = interruptOnFail;
            assetProvider = provider;
        }

        public BundleAsset GetBundleAssetWithID(string id)
        {
            var list = new List<BundleAsset>();
            
            // Only the data entities are searched, depth first through nested compounds; the
            // result is the first bundle whose Args.ID matches, or null when none does.
            CollectBundleAssetRecursively(this, ref list);

            return list.FirstOrDefault(d => d.Args.ID == id);
        }

        public static void CollectBundleAssetRecursively(CompoundEntity entity, ref List<BundleAsset> result)
        {
            // The BundleAsset test comes first, so a bundle is added but never descended into;
            // every visited entity needs its data array populated, since the loop iterates it
            // directly.
            foreach (var data in entity.GetDataEntities())
            {
                if (data is BundleAsset)
                {
                    result.Add(data as BundleAsset);
                }
                else if (data is CompoundEntity)
                {
                    CollectBundleAssetRecursively(data as CompoundEntity, ref result);
                }
            }
        }


        public List<Entity> GetAllSubEntities()
        {
            // Builds a new list with base entities first, then data entities, skipping a null
            // array; changing the list leaves the arrays untouched.
            var entities = new List<Entity>();
            if (baseEntities != null) entities.AddRange(baseEntities);
            if (dataEntities != null) entities.AddRange(dataEntities);
            return entities;
        }


        /// <summary>
        /// The additional data entities.
        /// </summary>
        /// <returns></returns>
        public Entity[] GetDataEntities()
        {
            return dataEntities;
        }

        /// <summary>
        /// The pre-defined entities that exist in the std data structs
        /// </summary>
        /// <returns></returns>
        public Entity[] GetBaseEntities()
        {
            return baseEntities;
        }

        public override IEnumerator Process(EntityResultHandler entityResultHandler)
        {
            // Process base entities
            if ((EntityStatus & EntityStatus.Init) == EntityStatus.Init)
            {
                // Runs only while the Init flag is set, which UnloadResources restores, so a
                // reloaded entity repopulates its base entities.
                PopulateBaseEntities();

                // Now kick off the base entities
                EntityStatus = EntityStatus.Init | EntityStatus.Progress;
                RequestOperator.Instance.ScheduleMany(baseEntities, null, Priority, (status) =>
                {
                    // Complete moves on to the data phase; any other status is kept alongside
                    // Init, so a later Process starts over from the base phase.
                    if (status == EntityStatus.Complete)
                    {
                        EntityStatus = EntityStatus.Partial;

                        // ReadRecipe runs before PopulateDataEntities, and DownloadResources needs
                        // the data array already filled.
                        ReadRecipe();

                        PopulateDataEntities();

                        DownloadResources(entityResultHandler);
                    }
                    else
                    {
                        // Mark this entity as failed
                        EntityStatus = EntityStatus.Init | status;
                        (entityResultHandler + FinishedCallback)?.Invoke(EntityStatus, this);
                    }
                }, _interruptOnFail);
                
            }
            else if (IsPartial())
                DownloadResources(entityResultHandler);
            
            // The coroutine ends at once; the remaining work happens inside the ScheduleMany
            // callbacks.
            yield break;
        }

        /// <summary>
        /// Runs the data phase, leaving Complete on success or the failing status combined with
        /// Partial, so a later Process retries only this phase; the combined delegate still runs
        /// when one side is null.
        /// </summary>
        private void DownloadResources(EntityResultHandler entityResultHandler)
        {
            EntityStatus = EntityStatus.Progress | EntityStatus.Partial;
            
            // Process all data entities
            RequestOperator.Instance.ScheduleMany(dataEntities, null, Priority, (status) =>
            {
                if (status == EntityStatus.Complete)
                {
                    EntityStatus = EntityStatus.Complete;
                }
                else
                {
                    EntityStatus = EntityStatus.Partial | status;                    
                }
                
                (entityResultHandler + FinishedCallback)?.Invoke(EntityStatus, this);
            }, _interruptOnFail);
        }
        
        /// <summary>
        /// Load all unique constituent entities
        /// </summary>
        public void CollectConstituentEntities<T>(ref HashSet<T> destination, CompoundEntity target = null) where T : Entity
        {
            // With no target it starts from this entity, and the recursion passes each nested
            // compound in as the target.
            if (target == null) 
                target = this;

            CollectAssets(target.baseEntities, ref destination);
            CollectAssets(target.dataEntities, ref destination);
        }

        private void CollectAssets<T>(Entity[] entityList, ref HashSet<T> destination) where T : Entity
        {
            if(entityList == null)
                return;
            
            foreach (var entity in entityList)
            {
                // A null entry matches neither test and is skipped; an entity that is T is added
                // without being searched further, and the HashSet drops duplicates reached through
                // several parents.
                if (entity is T )
                    destination.Add(entity as T);
                else if(entity is CompoundEntity )
                    CollectConstituentEntities(ref destination, entity as CompoundEntity);
            }
        }

        public override void UnloadResources()
        {
            if (baseEntities != null)
                foreach (var entity in baseEntities)
                {
                    entity?.UnloadResources();
                }

            if (dataEntities != null)
                foreach (var entity in dataEntities)
                {
                    entity?.UnloadResources();
                }

            // Resetting to Init makes the next Process start again from PopulateBaseEntities.
            EntityStatus = EntityStatus.Init;                    
        }

        #region Abstract Methods

        public abstract override float Progress();

        protected abstract void PopulateBaseEntities();
        
        protected abstract void ReadRecipe();

        protected abstract void PopulateDataEntities();

        #endregion
    }
}
