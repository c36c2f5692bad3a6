/*
 * Fetches, from the portal API's users/me endpoint, the profile of the user who owns a given
 * access token. It works through one lazily created instance that holds its own static HttpClient.
 * The token passed in is written into that client's default Authorization header before the
 * request and stays there afterwards. A list-shaped reply is reduced to its first result, and the
 * JSON is merged onto a new DalrotiaPortalUser with unknown fields ignored.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using jalroTix.Model;
using System.Net.Http;

namespace jalroTix
{
    public class DalrotiaPortalApi
    {
        private static DalrotiaPortalApi _instance;
        private static HttpClient _restClient = new HttpClient();
        private static object locker = new object();
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        private DalrotiaPortalApi()
        {
            // The portal client has its own base address and headers, separate from the client in
            // DalrotiaEISApi.
            _restClient.BaseAddress = new Uri(jalroTixConf.EisPortalUrl + "/api/");
            _restClient.DefaultRequestHeaders.Accept.Clear();
            _restClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _restClient.DefaultRequestHeaders.CacheControl = CacheControlHeaderValue.Parse("no-cache");
        }

        /// <summary>
        /// Same double-checked locking as DalrotiaEISApi, so the constructor, and the base-address
        /// assignment, run once.
        /// </summary>
        public static DalrotiaPortalApi GetInstance()
        {
            if (_instance == null)
            {
                lock (locker)
                {
                    if (_instance == null)
                    {
                        _instance = new DalrotiaPortalApi();
                    }
                }
            }
            return _instance;
        }

        public DalrotiaPortalUser GetDalrotiaPortalUser(string accessToken)
        {
            _restClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            try
            {
                HttpResponseMessage result = _restClient.GetAsync("users/me/").Result;

                // Any non-200 status, like any exception below, returns null after logging.
                if (result.StatusCode != HttpStatusCode.OK)
                {
                    _logger.Error("GetDalrotiaPortalUser failed.");
                    return null;
                }

                String response = new System.IO.StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                // An empty results array leaves the page object itself in response, so a non-null
                // user is still returned.
                if (response != null && response.Contains("\"count\""))
                {
                    var jObj = JObject.Parse(response);
                    if (jObj["results"].Count() > 0)
                    {
                        response = jObj["results"][0].ToString();
                    }
                }

                DalrotiaPortalUser user = new DalrotiaPortalUser();
                JsonSerializerSettings serializerSettings = new JsonSerializerSettings();
                serializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;
                JsonConvert.PopulateObject(response, user, serializerSettings);

                return user;
            }
            catch (Exception e)
            {
                _logger.Error(e, "GetDalrotiaPortalUser failed. ");
            }
            return null;
        }
    }
}
