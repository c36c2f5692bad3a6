/*
 * Wraps the EIS REST API for users, user groups and group assignments behind one process-wide
 * instance that shares a single static HttpClient. Each call first reloads the bearer token from
 * the service configuration into the client's default headers. It then sends a blocking request
 * and, after logging, turns failures into null, false or an empty list instead of throwing; only
 * the two Delete overloads throw, for a missing uuid. Lookups unwrap paged replies shaped with
 * count, results and next. Create and Update serialize the object, send it and copy the reply's
 * fields back onto that same instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using jalroTix.Model;
using NLog;

namespace jalroTix
{
    public class DalrotiaEISApi : IDalrotiaEISApi
    {
        private static DalrotiaEISApi _instance;
        /// <summary>
        /// Built once, when the type is first used, from jalroTixConf.EisUrl. The import job strips
        /// USER_URL_PREFIX and ORGANIZATION_URL_PREFIX from returned resource links to recover bare
        /// uuids, which works only when a link starts with exactly this text.
        /// </summary>
        public static string BASE_URL = jalroTixConf.EisUrl + "/api/";
        public static string USER_URL_PREFIX = BASE_URL + "users/";
        public static string ORGANIZATION_URL_PREFIX = BASE_URL + "organizations/";
        /// <summary>
        /// Sent as per_page on the import job's first page requests; later pages follow whatever
        /// next link the server returns.
        /// </summary>
        public static int RECORDS_PER_PAGE = 100;

        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One client serves every request from this class. Its base address and accept headers are
        /// set once by the private constructor, and its Authorization header is rewritten before
        /// each call, so it carries the most recently loaded token.
        /// </summary>
        public static HttpClient restClient = new HttpClient();
        private static object locker = new object();

        /// <summary>
        /// Organization uuid used as the parent of every group created through Create(UserGroup).
        /// It is empty until the import job assigns the administrator's first organization.
        /// </summary>
        public string DefaultOrganizationForGroups { get; set; }

        private DalrotiaEISApi()
        {
            // HttpClient accepts a BaseAddress only before its first request; that holds here
            // because the singleton constructor runs once.
            restClient.BaseAddress = new Uri(BASE_URL);
            restClient.DefaultRequestHeaders.Accept.Clear();
            restClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            restClient.DefaultRequestHeaders.CacheControl = CacheControlHeaderValue.Parse("no-cache");

            DefaultOrganizationForGroups = string.Empty;
        }

        public static DalrotiaEISApi GetInstance()
        {
            // Double-checked locking: the outer test avoids the lock once the instance exists. The
            // inner test stops a thread that waited on the lock from building a second instance
            // and setting the shared client's headers again.
            if (_instance == null)
            {
                lock(locker)
                {
                    if (_instance == null)
                    {
                        _instance = new DalrotiaEISApi();
                    }
                }
            }
            return _instance;
        }

        public List<String> GetOrganizationsUrls()
        {
            List<String> organizations = new List<string>();
            // Copies the configured organization URLs into a new list. The import job fills
            // OrganizationsOfAdmin from the administrator record, so before that the list may be
            // empty.
            foreach (string org in Configuration.Instance.GetServiceConfiguration().OrganizationsOfAdmin)
            {
                organizations.Add(org);
            }
            return organizations;
        }

        public bool IsEISReachable()
        {
            // The token is reloaded from configuration on every call, so a renewed token is used
            // without rebuilding the client.
            restClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Configuration.Instance.GetServiceConfiguration().GetAccessToken());
            try
            {
                string adminEmail = Configuration.Instance.GetServiceConfiguration().GetAdminEmail();
                // Reachability is tested by looking up the administrator by URL-encoded email;
                // .Result blocks the calling thread until the reply arrives.
                HttpResponseMessage result = restClient.GetAsync("users/?email=" + System.Web.HttpUtility.UrlEncode(adminEmail)).Result;

                if (result.StatusCode == HttpStatusCode.NotFound)
                {
                    logger.Fatal("IsEISReachable failed. Invalid Admin ID " + result.ReasonPhrase);
                }

                // Only 200 counts as reachable. A 404 is logged as an invalid admin, and any other
                // status or any exception also gives false.
                return result.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception e)
            {
                logger.Fatal(e, "IsEISReachable failed. ");
            }

            return false;
        }

        /// <summary>
        /// Reads one page into a list and moves the caller's pageUrl, through ref, to the next page
        /// link, so callers loop until it is empty. Null comes back only for an empty pageUrl. An
        /// error status or an exception gives an empty list and clears pageUrl, which ends the
        /// caller's loop. Relative URLs resolve against BASE_URL, and an absolute URL is used as
        /// given.
        /// </summary>
        public IList<T> FindAllPerPage<T>(ref string pageUrl) where T : class
        {
            if (string.IsNullOrEmpty(pageUrl))
            {
                return null;
            }

            List<T> results = new List<T>();
            restClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Configuration.Instance.GetServiceConfiguration().GetAccessToken());

            try
            {
                HttpResponseMessage result = restClient.GetAsync(pageUrl).Result;
                String response = new System.IO.StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();

                // Clearing pageUrl on a non-200 status makes the caller's do-while loop stop
                // instead of asking for the same page again.
                if (result.StatusCode != HttpStatusCode.OK)
                {
                    logger.Error("FindAllPerPage failed. ");
                    pageUrl = string.Empty;
                    return results;
                }

                var jObj = new JObject();
                // Only a body with a count field is treated as a page; an empty results array
                // leaves results empty, which callers take as the end.
                if (response.Contains("\"count\""))
                {
                    jObj = JObject.Parse(response);
                    if (jObj["results"].Any())
                    {
                        response = jObj["results"].ToString();
                        results = JsonConvert.DeserializeObject<List<T>>(response, new JsonSerializerSettings() { MissingMemberHandling = MissingMemberHandling.Ignore });
                    }
                }
                
                // A JSON null next becomes an empty string through JValue.ToString, which ends the
                // caller's loop. If the body had no count field, jObj is still the empty object
                // created above. jObj["next"] is then null, ToString throws, and the catch clears
                // pageUrl.
                pageUrl = jObj["next"].ToString(); // Don't return yet. Subsequent calls might need 'pageUrl'.
            }
            catch (Exception e)
            {
                pageUrl = string.Empty;
                logger.Error(e, "FindAllPerPage failed");
            }
            
            return results;
        }

        public SyncObject FindOne(long id)
        {
            // Requests users/{id}/; for example, id 42 becomes users/42/.
            return FindOneHelper(string.Format("{0}/", id));
        }

        public SyncObject FindOne(string emailAddress)
        {
            // The encoded email goes into the email filter of the users list, so the reply is a
            // page whose first result is used.
            return FindOneHelper(string.Format("?email={0}", System.Web.HttpUtility.UrlEncode(emailAddress)));
        }

        /// <summary>
        /// Shared by both FindOne overloads. A list-shaped reply is reduced to its first result, a
        /// single-object reply is used directly, and either is merged onto a new SyncObject. A
        /// non-200 status or an exception gives null.
        /// </summary>
        private SyncObject FindOneHelper(string address)
        {
            restClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Configuration.Instance.GetServiceConfiguration().GetAccessToken());
            try
            {
                HttpResponseMessage result = restClient.GetAsync("users/" + address).Result;

                if (result.StatusCode != HttpStatusCode.OK)
                {
                    logger.Error("FindOneHelper failed. " + address);
                    return null;
                }

                String response = new System.IO.StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                // An empty results array leaves the whole page body in response, so an email that
                // matches nobody still yields a non-null SyncObject built from the page object.
                if (response != null && response.Contains("\"count\""))
                {
                    var jObj = JObject.Parse(response);
                    if (jObj["results"].Count() > 0)
                    {
                        response = jObj["results"][0].ToString();
                    }
                }

                SyncObject syncObject = new SyncObject();
                JsonSerializerSettings serializerSettings = new JsonSerializerSettings();
                serializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;
                // Unknown JSON properties are ignored, so extra fields from the API do not stop
                // the merge.
                JsonConvert.PopulateObject(response, syncObject, serializerSettings);

                // Lookups derive provisioning status from is_frozen, whereas Create and Update
                // derive it from active.
                syncObject.provisioningStatus = syncObject.is_frozen ?
                    ProvisioningStatus.PROVISIONED_INACTIVE :
                    ProvisioningStatus.PROVISIONED_ACTIVE;
                // A fetched user is not compared with local state here, so its sync status starts
                // as UNKNOWN.
                syncObject.syncStatus = SyncStatus.UNKNOWN;

                return syncObject;
            }
            catch (Exception e)
            {
                logger.Error(e, "FindOneHelper failed. ");
            }
            return null;
        }

        /// <summary>
        /// Create a <SyncObject> in the web service.
        /// </summary>
        /// <param name="syncObject">The <SyncObject>.</param>
        /// <returns>On success updated <SyncObject> is returned, otherwise <c>null</c>.</returns>
        public SyncObject Create(SyncObject syncObject)
        {
            // The object returned is the argument itself, updated from the reply, or null on
            // failure.
            SyncObject obj = DalrotiaEisRequest<SyncObject>(syncObject, "users/");
            if (obj != null)
            {
                obj.provisioningStatus = obj.active ?
                    ProvisioningStatus.PROVISIONED_ACTIVE :
                    ProvisioningStatus.PROVISIONED_INACTIVE;
                obj.syncStatus = SyncStatus.SYNC_CURRENT;
            }
            return obj;
        }

        /// <summary>
        /// Create a <UserGroup> in the web service.
        /// </summary>
        /// <param name="userGroup">The <UserGroup>.</param>
        /// <returns>On success updated <UserGroup> is returned, otherwise <c>null</c>.</returns>
        public UserGroup Create(UserGroup userGroup)
        {
            // Groups can only be created inside an organization. The import job's Execute sets
            // this property before any group is created.
            if (string.IsNullOrEmpty(this.DefaultOrganizationForGroups))
            {
                logger.Fatal("Error! No organization found for creating user groups.");
                return null;
            }

            // The caller's value is overwritten, so every group lands in the default organization
            // whatever parent_lookup_organization it carried.
            userGroup.parent_lookup_organization = DefaultOrganizationForGroups;

            UserGroup obj = DalrotiaEisRequest<UserGroup>(userGroup, "organizations/" + userGroup.parent_lookup_organization + "/user_groups/");
            if (obj != null)
            {
                obj.SyncStatus = SyncStatus.SYNC_CURRENT;
            }

            return obj;
        }

        /// <summary>
        /// Create a <UserGroupAssignment> in the web service.
        /// </summary>
        /// <param name="userGroupAssignment">The <UserGroupAssignment>.</param>
        /// <returns>On success updated <UserGroupAssignment> is returned, otherwise <c>null</c>.</returns>
        public UserGroupAssignment Create(UserGroupAssignment userGroupAssignment)
        {
            // Assignments are posted to a top-level collection, not under an organization.
            UserGroupAssignment obj = DalrotiaEisRequest<UserGroupAssignment>(userGroupAssignment, "user_group_assignments/");
            if (obj != null)
            {
                obj.SyncStatus = SyncStatus.SYNC_CURRENT;
            }

            return obj;
        }

        public SyncObject Update(SyncObject syncObject)
        {
            // PUT sends the serialized object to users/{uuid}/; null members are left out of the
            // body.
            SyncObject obj = DalrotiaEisRequest<SyncObject>(syncObject, "users/" + syncObject.uuid + "/", HttpMethod.Put);
            if (obj != null)
            {
                obj.provisioningStatus = obj.active ?
                    ProvisioningStatus.PROVISIONED_ACTIVE :
                    ProvisioningStatus.PROVISIONED_INACTIVE;
                obj.syncStatus = SyncStatus.SYNC_CURRENT;
            }

            return obj;
        }

        public bool Delete(SyncObject syncObject)
        {
            // An empty uuid throws SystemException rather than sending a request to users//.
            if (string.IsNullOrEmpty(syncObject.uuid))
            {
                throw new System.SystemException("SyncObject id must not be null/empty.");
            }

            return DalrotiaEisDeleteRequest("users/" + syncObject.uuid + "/");
        }

        public bool Delete(UserGroup userGroup)
        {
            if (string.IsNullOrEmpty(userGroup.uuid))
            {
                throw new System.SystemException("userGroup id must not be null/empty.");
            }

            // The group URL is built from the parent organization, so parent_lookup_organization
            // must be set, as it is for groups loaded by the import job.
            return DalrotiaEisDeleteRequest("organizations/" + userGroup.parent_lookup_organization + "/user_groups/" + userGroup.uuid + "/");
        }

        public bool DeleteUserGroupAssignment(string id)
        {
            // Unlike the two Delete overloads, an empty id is logged and reported as false instead
            // of throwing.
            if (string.IsNullOrEmpty(id))
            {
                logger.Fatal("Can't delete an element with an empty Id.");
                return false;
            }

            return DalrotiaEisDeleteRequest("user_group_assignments/" + id + "/");
        }

        /// <summary>
        /// Sends the object as JSON to address and merges the reply back onto that same object.
        /// Method defaults to POST, and only POST and PUT carry a body. Success is 200 or 201; any
        /// other status logs the reply body and returns null. An exception logs only its message
        /// and returns null.
        /// </summary>
        private T DalrotiaEisRequest<T>(T dalrotiaEisObject, string address, HttpMethod method = null) where T : class
        {
            restClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Configuration.Instance.GetServiceConfiguration().GetAccessToken());
            
            if(method == null)
            {
                method = HttpMethod.Post;
            }

            // Null members are omitted from the body, and reference loops are skipped instead of
            // throwing during serialization.
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            };
            string requestBody = JsonConvert.SerializeObject(dalrotiaEisObject, Formatting.None, settings);

            // The URI is joined as a string with BaseAddress, which ends in /api/, so address must
            // be relative with no leading slash; for example, users/ becomes BASE_URL + users/.
            HttpRequestMessage request = new HttpRequestMessage
            {
                Content = (method == HttpMethod.Post || method == HttpMethod.Put) ? new StringContent(requestBody, Encoding.UTF8, "application/json") : null,
                Method = method,
                RequestUri = new System.Uri(restClient.BaseAddress + address)
            };

            try
            {
                HttpResponseMessage result = restClient.SendAsync(request).Result;

                if (result.StatusCode != HttpStatusCode.OK && result.StatusCode != HttpStatusCode.Created)
                {
                    String response = new System.IO.StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();

                    logger.Error("DalrotiaEisRequest HttpMethod=" + method.ToString() + " failed. " + address + response, result);
                    return default(T);
                }

                String responseContent = new System.IO.StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                // The reply is merged only when it contains a uuid field; otherwise the sent
                // object comes back unchanged.
                if (responseContent != null && responseContent.Contains("\"uuid\""))
                {
                    JsonSerializerSettings serializerSettings = new JsonSerializerSettings();
                    serializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;
                    JsonConvert.PopulateObject(responseContent, dalrotiaEisObject, serializerSettings);
                }

                return dalrotiaEisObject;
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
            }
            return default(T);
        }

        /// <summary>
        /// Sends DELETE to address and treats 204 and 404 as success, so deleting something already
        /// gone returns true. Other statuses and exceptions return false after logging.
        /// </summary>
        private bool DalrotiaEisDeleteRequest(string address)
        {
            restClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Configuration.Instance.GetServiceConfiguration().GetAccessToken());

            HttpRequestMessage request = new HttpRequestMessage
            {
                Content = null,
                Method = HttpMethod.Delete,
                RequestUri = new System.Uri(restClient.BaseAddress + address)
            };

            try
            {
                HttpResponseMessage result = restClient.SendAsync(request).Result;

                if (result.StatusCode != HttpStatusCode.NoContent && result.StatusCode != HttpStatusCode.NotFound)
                {
                    String response = new System.IO.StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();

                    logger.Error("DalrotiaEisRequest HttpMethod=DELETE failed. " + address + response, result);
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
            }

            return false;
        }        
    }
}
