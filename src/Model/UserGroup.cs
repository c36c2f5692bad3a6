/*
 * Describes a group and a user-to-group assignment. Each is sent to EIS as JSON and stored locally
 * by Entity Framework under a string uuid key. SyncStatus and the local-only name fields are
 * hidden from JSON, and SyncJob deletes assignments found by group name before it deletes their
 * group.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlClient;

namespace jalroTix.Model
{
    /// <summary>
    /// Model for user group resources used by IDalrotiaEISApi to map responses and requests.
    /// </summary>
    public class UserGroup
    {

        [Key]
        public string uuid { get; set; }
        [JsonIgnoreAttribute()]
        public string parent_lookup_organization { get; set; }

        /// <summary>
        /// A unique index, so no two local groups share a name, which the name-based lookups rely
        /// on.
        /// </summary>
        [Index("IX_Name", 1, IsUnique = true)]
        public string name { get; set; }

        [JsonIgnoreAttribute()]
        public SyncStatus SyncStatus { get; set; }

        public UserGroup()
        {
        }
    }



    [Table("UserGroupAssignments")]
    public class UserGroupAssignment
    {
        [Key]
        public string uuid { get; set; }

        public string user { get; set; }
        public string user_group { get; set; }

        /// <summary>
        /// Kept locally next to user_group and never sent to EIS.
        /// </summary>
        [JsonIgnoreAttribute()]
        public string userGroupName { get; set; }

        [JsonIgnoreAttribute()]
        public SyncStatus SyncStatus { get; set; }

        public UserGroupAssignment()
        {
        }
    }
}
