using System.Collections;

namespace LEGO.ModelSDK
{
    /// <summary>
    /// Base class for loadable units.
    /// </summary>
    public abstract class Entity
    {
        /// <summary>
        /// Gets the status of the entity.
        /// </summary>
        public EntityStatus EntityStatus { get; set; } = EntityStatus.Init;

        /// <summary>
        /// The callback to notify when the entity is finished.
        /// </summary>
        public EntityResultHandler FinishedCallback { get; set; }

        /// <summary>
        /// Determines whether the entity is required for loading and does an existing material reference model 
        /// need to be loaded if it hasn't been already.
        /// </summary>
        public bool Optional { get; set; }

        /// <summary>
        /// Gets the priority of the entity upon execution.
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Gets the estimated progress of the entity's process function.
        /// </summary>
        public abstract float Progress();

        /// <summary>
        /// Gets the entity process as an <see cref="IEnumerator"/>.
        /// </summary>
        public abstract IEnumerator Process(EntityResultHandler resultCallback);

        /// <summary>
        /// Gets a value indicating whether the entity has completed.
        /// </summary>
        public virtual bool IsComplete()
        {
            // This is an exact equality test. A status that combines Complete with any other flag
            // does not count as complete here, unlike the bit tests below.
            return EntityStatus == EntityStatus.Complete;
        }

        /// <summary>
        /// Gets a value indicating whether the entity has been initialized but has not sent the request yet.
        /// </summary>
        public virtual bool IsInit()
        {
            // Also an exact equality test, so Init combined with any other flag is not reported as
            // init.
            return EntityStatus == EntityStatus.Init;
        }

        /// <summary>
        /// Gets a value indicating whether the entity has been partially completed.
        /// </summary>
        public virtual bool IsPartial()
        {
            // This is a flag test. It is true whenever all bits of Partial are set, whatever other
            // flags are also present.
            return (EntityStatus & EntityStatus.Partial) == EntityStatus.Partial;
        }

        /// <summary>
        /// Gets a value indicating whether the entity has already been completed in a failed manner.
        /// </summary>
        public virtual bool IsFailed()
        {
            // True if either failure flag is set. Both can be set at once.
            return IsFailedNetwork() || IsFailedData();
        }

        /// <summary>
        /// Gets a value indicating whether the entity has failed due to data being returned from the database,
        /// e.g. a missing file or an invalid reference.
        /// </summary>
        public virtual bool IsFailedData()
        {
            // Flag test for FailedData; other flags may be set as well.
            return (EntityStatus & EntityStatus.FailedData) == EntityStatus.FailedData;
        }

        /// <summary>
        /// Gets a value indicating whether the entity has failed due to the network being down and could not 
        /// retrieve the required resources, e.g. a lost connection.
        /// </summary>
        public virtual bool IsFailedNetwork()
        {
            // Flag test for FailedNetwork; other flags may be set as well.
            return (EntityStatus & EntityStatus.FailedNetwork) == EntityStatus.FailedNetwork;
        }

        /// <summary>
        /// Gets a value indicating whether the entity has been marked for execution but has not begun downloading.
        /// </summary>
        public virtual bool IsScheduled()
        {
            // Flag test for Scheduled; other flags may be set as well.
            return (EntityStatus & EntityStatus.Scheduled) == EntityStatus.Scheduled;
        }

        /// <summary>
        /// Gets a value indicating whether the entity is currently downloading content.
        /// </summary>
        public virtual bool IsInProgress()
        {
            // Flag test for Progress; other flags may be set as well.
            return (EntityStatus & EntityStatus.Progress) == EntityStatus.Progress;
        }

        /// <summary>
        /// Gets a value indicating whether the entity was cancelled.
        /// </summary>
        public virtual bool IsCancelled()
        {
            // Flag test for Cancelled; other flags may be set as well.
            return (EntityStatus & EntityStatus.Cancelled) == EntityStatus.Cancelled;
        }

        /// <summary>
        /// Gets a value indicating whether the entity is currently downloading or scheduled to begin downloading.
        /// </summary>
        public virtual bool IsDownloading()
        {
            // True while the entity is either waiting to start or actively running.
            return IsScheduled() || IsInProgress();
        }

        /// <summary>
        /// Unloads any allocated resources used by the entity.
        /// </summary>
        public abstract void UnloadResources();
    }
}
