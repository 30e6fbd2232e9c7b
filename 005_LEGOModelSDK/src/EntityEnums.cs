using System;

namespace LEGO.ModelSDK
{
    public delegate void EntityResultHandler(EntityStatus status, Entity caller = null);

    /// <summary>
    /// A bit flag set, so statuses can be combined and tested as masks.
    /// </summary>
    [Flags]
    public enum EntityStatus
    {
        None = 0,
        Init = (1 << 0),
        Scheduled = (1 << 1),
        Progress = (1 << 2),
        Partial = (1 << 3),
        FailedNetwork = (1 << 4),
        FailedData = (1 << 5),
        Cancelled = (1 << 6),
        Complete = (1 << 7),
        /// <summary>
        /// All leaves out Complete, so a mask test against All never matches a finished entity.
        /// </summary>
        All = (Init|Scheduled|Progress|Partial|FailedNetwork|FailedData|Cancelled),
        /// <summary>
        /// Further names for the finished states: the success names stand for Complete, the
        /// cancel names for Cancelled, and FAILURE for FailedData, the failure a retry cannot
        /// mend (a network failure stays FailedNetwork).
        /// </summary>
        SUCCESS = Complete,
        LOADED = Complete,
        Ready = Complete,
        CANCELLED = Cancelled,
        CANCELED = Cancelled,
        FAILURE = FailedData
    }

    public enum ContentErrorType
    {
        MissingAsset,
        WrongAsset,
        Inconsistency
    }
}
