/*
 * Queues Entity downloads, both single assets and compound entities, into numbered priority tiers
 * and starts their Process coroutines from Update. Entities enter through ScheduleSingle or
 * ScheduleMany. Update starts scheduled entities while the asset counter allows, and
 * OnEntityComplete, handed to each Process call, removes the entity from its tier and frees its
 * slot. ScheduleMany tallies each result with a local handler and calls one final callback once
 * every entity has succeeded, failed, failed as optional or been cancelled. The stop methods
 * cancel queued work, and SetPriority moves an entity and its sub-entities between tiers. Instance
 * lazily creates the operator, which also backs the Asset and BundleAsset disposal and unload
 * hooks with its coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LEGO.ModelSDK.Assets;
using UnityEngine;
using UnityEngine.Networking;

namespace LEGO.ModelSDK
{
    public class RequestOperator : MonoBehaviour
    {
        // ReSharper disable once InconsistentNaming
        [SerializeField] private float defaultTimeoutInterval = 20f;
        /// <summary>
        /// Checked in Update before starting each scheduled entity; only assets add to the count.
        /// </summary>
        [SerializeField] private int maxSimultaneousAssetsInProgress = 5;

        /// <summary>
        /// Tiers are numbered 1 to numberOfQueues, and a priority passed to ScheduleSingle must
        /// fall in that range to be used as a key.
        /// </summary>
        [SerializeField] private int numberOfQueues = 3;

        /// <summary>
        /// Each tier holds entities that are scheduled or in progress. Entries leave through
        /// OnEntityComplete or the stop methods.
        /// </summary>
        private Dictionary<int, HashSet<Entity>> _tieredQueues;
        /// <summary>
        /// Assets started by Update and not yet completed or stopped.
        /// </summary>
        private int _currentAssetDownloads;

        private static RequestOperator _instance;

        public static RequestOperator Instance
        {
            get
            {
                // On first access with no operator set, a new GameObject carrying the operator is
                // created.
                if (_instance == null)
                {
                    GameObject operatorObj = new GameObject("RequestOperator");
                    _instance = operatorObj.AddComponent<RequestOperator>();
                }

                return _instance;
            }
        }

        private void Awake()
        {
            // The static hooks on Asset and BundleAsset are pointed at this operator's coroutines,
            // so whichever operator woke last hosts them.
            Asset.DisposeRequestWhenDone = (obj) => StartCoroutine(DelayedWebRequestDisposal(obj));
            BundleAsset.DelayedBundleUnload = (obj) => StartCoroutine(DelayedAssetBundleUnloadRoutine(obj));

            // Copied once at Awake; later changes to the serialized field do not reach Asset.
            Asset.DefaultTimeoutInterval = defaultTimeoutInterval;

            //  Build the data structure that holds the tiers
            _tieredQueues = new Dictionary<int, HashSet<Entity>>(numberOfQueues);

            for (int i = 1; i <= numberOfQueues; ++i) //  Tier starts at 1 because 0 means not scheduled
            {
                _tieredQueues[i] = new HashSet<Entity>();
            }
        }

        private IEnumerator DelayedAssetBundleUnloadRoutine(BundleAsset asset)
        {
            yield return new WaitForSeconds(0.15f); //  Delay bundle unload by a small amount for consistency
            if (asset != null)
            {
                asset.Unload();
            }
        }

        private IEnumerator DelayedWebRequestDisposal(UnityWebRequest req)
        {
            // Polls once per frame until the request is done, so disposal happens only after the
            // request has finished.
            while (!req.isDone)
            {
                yield return null;
            }

            //Dispose will halt a requests operation and reclaim all memory associated with it
            req?.Dispose();
        }

        /// <summary>
        /// Super basic scheduling of a single entity
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="callback"></param>
        /// <param name="priority"></param>
        public void ScheduleSingle(Entity entity, EntityResultHandler callback, int priority = 1)
        {
            // Priority is set first so that an entity already queued is moved to the new tier
            // before anything else happens.
            SetPriority(entity, priority);

            //  If asset is not complete, schedule it
            if (!entity.IsComplete())
            {
                //  If asset is in the scheduled list, just return
                if (entity.IsDownloading())
                {
                    // An entity already scheduled or in progress is not queued again. Its
                    // callbacks are chained so every caller hears the result.
                    entity.FinishedCallback += callback;
                }
                else
                {
                    //  Normally, ScheduledCallback should be null during first time scheduling... in order to double-schedule or trigger
                    //  a scheduling lower level entity...
                    entity.FinishedCallback = callback;

                    // Assets hold a single status value, so it is replaced. Compound entities keep
                    // flag bits, and Scheduled is added to them.
                    if (entity is Asset)
                    {
                        entity.EntityStatus = EntityStatus.Scheduled;
                    }
                    else if (entity is CompoundEntity)
                    {
                        entity.EntityStatus |= EntityStatus.Scheduled;
                    }

                    // The tier is a HashSet, so adding the same entity twice leaves one entry.
                    _tieredQueues[priority].Add(entity);
                }
            }
            else
            {
                // Already complete entities report at once and are never queued.
                callback?.Invoke(EntityStatus.Complete, entity); //  Entity is already complete, proceed to next stage
            }
        }

        /// <summary>
        /// Scheduling operator, loads the root ldrs... Once root ldrs are
        /// loaded into memory, element filters are created, visible elements
        /// are downloaded... this goes on until all elements are downloaded
        /// </summary>
        public void ScheduleMany(IEnumerable<Entity> entities, EntityResultHandler EachEntityCallback,
            int priority, Action<EntityStatus> FinishAllCallback = null, bool stopAllOnFail = true)
        {
            // A null sequence fails the whole batch with FailedData immediately.
            if (entities == null)
            {
                LEGOLogger.LogWarning("Entity array is null");
                FinishAllCallback?.Invoke(EntityStatus.FailedData);
                return;
            }

            // All priorities are set before any scheduling, so every entity and its children share
            // the tier.
            foreach (Entity entity in entities)
            {
                SetPriority(entity, priority);
            }

            // The local DownloadResult handler captures these variables, so every callback in the
            // batch updates the same counters, even after this method has returned.
            int successful = 0, cancelled = 0, failed = 0, optional = 0;
            // entities is enumerated several times, so a lazy sequence must yield the same items
            // each time.
            int total = entities.Count();

            EntityStatus failedStatus = EntityStatus.None;

            // An empty batch reports Complete at once, and the loop below has nothing to process.
            if (total == 0)
            {
                FinishAllCallback?.Invoke(EntityStatus.Complete);
            }

            foreach (Entity entityToDownload in entities)
            {
                // Null entries shrink the expected total and re-run the check. For example, a
                // complete entity followed by a null first reports 1 of 2; the null then drops the
                // total to 1, and this check finishes the batch.
                if (entityToDownload == null)
                {
                    //  count will be off because entity == null
                    total--;
                    CheckAndCompleteAll(failed, cancelled, successful, total, optional, FinishAllCallback,
                        failedStatus);

                    continue;
                }

                // Delegate addition runs EachEntityCallback first and then the batch tally. A null
                // EachEntityCallback leaves only DownloadResult.
                ScheduleSingle(entityToDownload, EachEntityCallback + new EntityResultHandler(DownloadResult),
                    priority);

                //  Check if a download call is complete (including a draftentity call, SUCCESS or NEXT) by knowing when the total files from the call are processed
                void DownloadResult(EntityStatus status, Entity onSingleResultEntity)
                {
                    // The outcome is read from the entity itself; status is used only as the
                    // failure status the batch may report.
                    if (onSingleResultEntity.IsComplete())
                    {
                        CheckAndCompleteAll(failed, cancelled, ++successful, total, optional, FinishAllCallback,
                            failedStatus);
                    }
                    else if (onSingleResultEntity.IsFailed())
                    {
                        // Optional failures count toward the total but never make the batch fail.
                        if (onSingleResultEntity.Optional)
                        {
                            CheckAndCompleteAll(failed, cancelled, successful, total, ++optional, FinishAllCallback,
                                failedStatus);
                        }
                        else
                        {
                            ++failed;

                            // The first non-optional failure's status is the one the batch
                            // reports.
                            if (failedStatus == EntityStatus.None)
                            {
                                failedStatus = status;
                            }

                            // The check runs before the other entities are stopped. Their
                            // cancellations are then counted, but failed > 0 keeps failedStatus as
                            // the batch result.
                            CheckAndCompleteAll(failed, cancelled, successful, total, optional, FinishAllCallback,
                                failedStatus);

                            if (stopAllOnFail)
                            {
                                foreach (Entity otherEntityToDownload in entities)
                                {
                                    // entityToDownload is the entity this handler was created for,
                                    // so only the others are stopped.
                                    if (otherEntityToDownload != null && otherEntityToDownload != entityToDownload)
                                    {
                                        if (otherEntityToDownload is Asset)
                                        {
                                            StopSingleAsset(otherEntityToDownload);
                                        }
                                        else if (otherEntityToDownload is CompoundEntity)
                                        {
                                            // Compound entities are stopped together with their
                                            // children, which also cancels assets downloading
                                            // inside them.
                                            StopSingleDraftEntity(otherEntityToDownload, true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (onSingleResultEntity.IsCancelled())
                    {
                        CheckAndCompleteAll(failed, ++cancelled, successful, total, optional, FinishAllCallback,
                            failedStatus);
                    }
                }
            }
        }

        /// <summary>
        /// Counts arrive by value, so this only compares them. It fires once the four outcomes add
        /// up to total, with failure taking precedence over cancellation and cancellation over
        /// success. For example, with total 4: 3 successful plus 1 optional reports Complete, while
        /// 2 successful, 1 cancelled and 1 failed reports the first failure status.
        /// </summary>
        private void CheckAndCompleteAll(int failed, int cancelled, int successful, int total, int optional,
            Action<EntityStatus> FinishAllCallback, EntityStatus failedStatus)
        {
            if (failed + successful + cancelled + optional == total)
            {
                if (failed > 0)
                {
                    if (FinishAllCallback != null)
                    {
                        FinishAllCallback(failedStatus);
                    }
                }
                else if (cancelled > 0)
                {
                    if (FinishAllCallback != null)
                    {
                        FinishAllCallback(EntityStatus.Cancelled);
                    }
                }
                else
                {
                    if (FinishAllCallback != null)
                    {
                        FinishAllCallback(EntityStatus.Complete);
                    }
                }
            }
        }

        /// <summary>
        /// Passing no tiers means all tiers. Assets in every requested tier are stopped before any
        /// compound entity, and tier numbers with no queue are ignored.
        /// </summary>
        public void StopDownloads(params int[] tiers)
        {
            if (tiers.Length == 0)
            {
                foreach (KeyValuePair<int, HashSet<Entity>> tierSet in _tieredQueues)
                {
                    StopAssetsInTier(tierSet.Value);
                }

                foreach (KeyValuePair<int, HashSet<Entity>> tierSet in _tieredQueues)
                {
                    StopDraftsInTier(tierSet.Value);
                }
            }
            else
            {
                foreach (int tier in tiers)
                {
                    if (_tieredQueues.ContainsKey(tier))
                    {
                        StopAssetsInTier(_tieredQueues[tier]);
                    }
                }

                foreach (int tier in tiers)
                {
                    if (_tieredQueues.ContainsKey(tier))
                    {
                        StopDraftsInTier(_tieredQueues[tier]);
                    }
                }
            }
        }

        private void StopAssetsInTier(HashSet<Entity> tierEntries)
        {
            // Iterates over a copy because stopping an asset removes it from the set.
            List<Entity> tierEntriesList = new List<Entity>(tierEntries);

            foreach (Entity asset in tierEntriesList)
            {
                if (asset is Asset)
                {
                    StopSingleAsset(asset);
                }
            }
        }

        private void StopDraftsInTier(HashSet<Entity> tierEntries)
        {
            List<Entity> tierEntriesList = new List<Entity>(tierEntries);

            foreach (Entity draftEntity in tierEntriesList)
            {
                if (draftEntity is CompoundEntity)
                {
                    StopSingleDraftEntity(draftEntity);
                }
            }
        }

        /// <summary>
        /// A compound entity in progress is not cancelled itself. With stopChildren, its assets are
        /// stopped first and then its nested compound entities, recursively. Only a compound entity
        /// that is merely scheduled is flagged cancelled and removed from its tier.
        /// </summary>
        private void StopSingleDraftEntity(Entity entity, bool stopChildren = false)
        {
            if (_tieredQueues.ContainsKey(entity.Priority))
            {
                if (!entity.IsComplete())
                {
                    HashSet<Entity> tierEntries = _tieredQueues[entity.Priority];

                    if (entity.IsInProgress())
                    {
                        if (stopChildren)
                        {
                            List<Entity> allChildren = (entity as CompoundEntity).GetAllSubEntities();

                            //  First stop all the assets in the subentities
                            foreach (Entity subChildEntity in allChildren)
                            {
                                if (subChildEntity is Asset)
                                {
                                    StopSingleAsset(subChildEntity);
                                }
                            }

                            //  Then stop other draft entities in the subentity
                            foreach (Entity subChildEntity in allChildren)
                            {
                                if (subChildEntity is CompoundEntity)
                                {
                                    StopSingleDraftEntity(subChildEntity, stopChildren: true);
                                }
                            }
                        }
                    }
                    else if (entity.IsScheduled())
                    {
                        // XOR toggles the Scheduled bit and OR adds Cancelled, keeping any other
                        // flag bits.
                        entity.EntityStatus ^= EntityStatus.Scheduled;
                        entity.EntityStatus |= EntityStatus.Cancelled;
                        entity.FinishedCallback?.Invoke(EntityStatus.Cancelled, entity);
                        // The callback is replaced with a no-op after firing, so the chained
                        // handlers are not invoked through it again.
                        entity.FinishedCallback = (result, entity1) => { };
                        tierEntries.Remove(entity);
                    }
                }
            }
            else
            {
                LEGOLogger.LogWarning(
                    "Trying to stop a '{0}' DrafEntity without a tier",
                    new string[] {entity.GetType().FullName});
            }
        }

        private void StopSingleAsset(Entity entity)
        {
            if (_tieredQueues.ContainsKey(entity.Priority))
            {
                if (!entity.IsComplete())
                {
                    HashSet<Entity> tierEntries = _tieredQueues[entity.Priority];
                    //  If it is in the middle of a request processing, this will stop it
                    //  If its not, it will simply assign a ClientStatus of REMOVED, and the callback will manage this
                    Asset asset = (Asset) entity;

                    // Only Scheduled or Progress assets are cancelled; an asset with any other
                    // status is left alone.
                    switch (asset.EntityStatus)
                    {
                        case EntityStatus.Scheduled: //  Special case where it has not started download yet
                            asset.EntityStatus = EntityStatus.Cancelled;
                            asset.FinishedCallback?.Invoke(EntityStatus.Cancelled, asset);
                            asset.FinishedCallback = null;

                            tierEntries.Remove(entity);
                            break;

                        case EntityStatus.Progress:
                            asset.EntityStatus = EntityStatus.Cancelled;
                            asset.FinishedCallback?.Invoke(EntityStatus.Cancelled, asset);
                            asset.FinishedCallback = null;

                            tierEntries.Remove(entity);
                            // Only an asset that had already started frees a download slot.
                            _currentAssetDownloads--;
                            break;
                    }
                }
            }
            else
            {
                LEGOLogger.LogWarning("Trying to stop a '{0}' asset without a tier", entity.GetType().FullName);
            }
        }

        /// <summary>
        /// An entity already scheduled or in progress is moved between tier sets, so later lookups
        /// by Priority find it. The new priority is then pushed down to every sub-entity.
        /// </summary>
        public void SetPriority(Entity entity, int newPriority)
        {
            if (entity != null)
            {
                if (entity.IsDownloading())
                {
                    //  We need to readjust the tier if its already between scheduling/progress so set is referenced correctly
                    _tieredQueues[entity.Priority].Remove(entity);
                    _tieredQueues[newPriority].Add(entity);
                }

                entity.Priority = newPriority;

                if (entity is CompoundEntity)
                {
                    foreach (Entity childEntity in (entity as CompoundEntity).GetAllSubEntities())
                    {
                        SetPriority(childEntity, newPriority);
                    }
                }
            }
        }

        /// <summary>
        /// Passed to every Process call. Each finished asset frees a slot, and an entity that is no
        /// longer in its tier only logs.
        /// </summary>
        public void OnEntityComplete(EntityStatus status, Entity entity)
        {
            if (entity is Asset)
            {
                _currentAssetDownloads--;
            }

            if (_tieredQueues[entity.Priority].Contains(entity))
            {
                _tieredQueues[entity.Priority].Remove(entity);

                return;
            }

            LEGOLogger.LogInfo("Trying to stop an orphaned entity!");
        }

        /// <summary>
        /// Walks the tiers and starts every scheduled entity that passes the slot check. Compound
        /// entities drop their Scheduled bit here so later frames do not start them again.
        /// </summary>
        private void Update()
        {
            foreach (KeyValuePair<int, HashSet<Entity>> tier in _tieredQueues)
            {
                if (tier.Value.Count > 0)
                {
                    List<Entity> assetsToProcess = new List<Entity>();

                    foreach (Entity entity in tier.Value)
                    {
                        if (entity.IsScheduled())
                        {
                            if (_currentAssetDownloads <= maxSimultaneousAssetsInProgress)
                            {
                                if (entity is Asset)
                                {
                                    _currentAssetDownloads++;
                                }
                                else if (entity is CompoundEntity)
                                {
                                    entity.EntityStatus ^= EntityStatus.Scheduled;
                                }

                                assetsToProcess.Add(entity);
                            }
                        }
                    }

                    //  Two loops so it does not modify the original, when complete which would cause a collection modified while itterating error
                    foreach (Entity entity in assetsToProcess)
                    {
                        StartCoroutine(entity.Process(OnEntityComplete));
                    }

                    // A tier still holding any asset, scheduled or running, keeps later tiers from
                    // starting anything this frame. A tier holding only compound entities lets the
                    // next tier proceed.
                    if (tier.Value.Any(d => (d is Asset)))
                    {
                        //  BREAK! request ways in order from the queue
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// This function returns the normalized progress of multiple entities
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        public static float GetNormalizedEntityProgress(params Entity[] entities)
        {
            // Optional entities count only once complete, so an unfinished optional one neither
            // lowers the average nor adds to it. Null entries stay in the divisor but add nothing.
            // Example: required entities at 1, 0.5 and 0 plus an incomplete optional one give (1 +
            // 0.5 + 0) / 3 = 0.5.
            if (entities != null && entities.Length > 0)
            {
                float progress = 0;

                IEnumerable<Entity> consideredEntities =
                    entities.Where(d => d == null || d.Optional == false || d.EntityStatus == EntityStatus.Complete);

                //  assetsConsidered: We do this so we dont consider optional assets as part of the sum
                float scale = 1f / consideredEntities.Count();

                foreach (Entity entity in consideredEntities)
                {
                    if (entity != null)
                    {
                        progress += entity.Progress() * scale;
                    }
                }

                return Mathf.Clamp01(progress);
            }

            return 0f;
        }

        /// <summary>
        /// Logs the active asset download count and every queued entity with its tier and status.
        /// </summary>
        public void PrintTiers()
        {
            LEGOLogger.LogInfo("<< PRINTING OPERATOR TIERS >>");
            LEGOLogger.LogInfo("Current progress downloads -> " + _currentAssetDownloads);

            foreach (KeyValuePair<int, HashSet<Entity>> tier in _tieredQueues)
            {
                foreach (Entity asset in tier.Value)
                {
                    LEGOLogger.LogInfo("Tier " + tier.Key + " asset -> " + asset.GetType() + " Status -> " +
                                       asset.EntityStatus);
                }
            }
        }
    }
}
