using Newtonsoft.Json;

namespace jalroTix.Model
{
    /// <summary>
    /// Model for User resources used by IDalrotiaEISApi to map responses and requests.
    /// </summary>
    public class DalrotiaPortalUser
    {
        public string id { get; set; }
        public string username { get; set; } 
        public bool enabled { get; set; }
        public bool licensed { get; set; }
        public bool is_admin { get; set; }

        public DalrotiaPortalUser()
        {
        }
    }
}
