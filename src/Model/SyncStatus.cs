using System;
using System.Linq;

namespace jalroTix.Model
{
    /// <summary>
    /// Enumeration of the current state of a user or user group with respect to synchornization
    /// over the course of one run.
    /// </summary>
    public enum SyncStatus 
    {
        /// <summary>Sync Tool has not started syncing this object yet.</summary>
        UNKNOWN = 1,
        /// <summary>Object exists locally, but hasn't been synced in this iteration, yet.</summary>
        SYNC_STALE = 2,
        /// <summary>Object has been successfully synced in this iteration, yet.</summary>
        SYNC_CURRENT = 3,
        /// <summary>User exists, but groups could not be synced in this iteration.</summary>
        SYNC_PARTIAL_PENDING_GROUPS = 4,
        /// <summary>Object has been imported from EIS.</summary>
        IMPORTED_FROM_EIS = 5,
        /// <summary>Encountered a problem while processing this object in this sync iteration.</summary>
        SYNC_ERROR =  255
    }
}
