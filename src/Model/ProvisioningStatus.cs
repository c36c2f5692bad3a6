using System;

namespace jalroTix.Model
{
    /// <summary>
    /// Enumeration of the provisioning status.
    /// </summary>
    public enum ProvisioningStatus 
    {
        /// <summary>Tool has not started processing the object yet.</summary>
        UNKNOWN = 1,
        /// <summary>Object exists in tool, but not in EIS.</summary>
        NOT_PROVISIONED = 2,
        /// <summary>Object exists in both tool and EIS.</summary>
        PROVISIONED_ACTIVE = 3,
        /// <summary>Object exists in both tool and EIS, but is inactive in EIS.</summary>
        PROVISIONED_INACTIVE = 4

    }
}
