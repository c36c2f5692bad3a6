/*
 * Holds one directory user both as a JSON body for EIS and as an Entity Framework row keyed by
 * uuid. Members marked JsonIgnore stay local: the directory GUID, the distinguished name, the
 * group list and the sync bookkeeping. The organizations member is the reverse, since it is sent
 * but not stored.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace jalroTix.Model
{
    [Table("SyncObjects")]
    public class SyncObject
    {
        /// <summary>
        /// A unique index, so the database rejects a second row with the same email.
        /// </summary>
        [Index("IX_Email", IsUnique = true)]
        public string email { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; } 

        /// <summary>
        /// As a public field rather than a property, Json.NET still serializes it but Entity
        /// Framework does not store it. SyncObjectFactory sets it to the opposite of active.
        /// </summary>
        public bool is_frozen;


        /// <summary>
        /// Separator-joined group names, already narrowed by SyncObjectFactory to those in the
        /// configured allowlist.
        /// </summary>
        [JsonIgnore]
        public string groups { get; set; }

        [JsonIgnore]
        [StringLength(64)]
        public string adGuid { get; set; }

        [Key]
        [StringLength(64)]
        public string uuid { get; set; }

        [NotMapped]
        public IList<string> organizations { get; set; }

        [JsonIgnore]
        [Index("IX_DistinguishedName")]
        public string distinguishedName { get; set; }

        [JsonIgnore]
        public ProvisioningStatus provisioningStatus { get; set; }

        [JsonIgnore]
        public SyncStatus syncStatus { get; set; }
        
        [JsonIgnore]
        public bool active { get; set; }




        public SyncObject()
        {
        }


        public override string ToString()
        {
            // The active flag is printed as 1 or 0.
            return String.Format("Resource: email: [{0}], active: [{1}], distinguishedName: [{2}], adGuid: [{3}], uuid:[{4}]",
                email, (active)?1:0, distinguishedName, adGuid, uuid);
        }

        /// <summary>
        /// used as superficial type of validity check. The EIS API cannot post a resource without a valid email.
        /// </summary>
        /// <returns>true if basic properties are set correctly</returns>
        public bool IsDalrotiaValid()
        {
            // Only email is checked, so a user whose names or uuid are null still passes.
            if (!String.IsNullOrEmpty(email))
            {
                return true;
            }
            return false;
        }
    }

}
