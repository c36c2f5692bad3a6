// Stands in for the EIS identity service (REST API and OAuth token endpoint):
// the in-memory data, the seed loader and the operations behind each route.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace EisStandIn
{
    internal sealed class Reply
    {
        public static readonly Reply NotFound = Detail(404, "Not found."), NoContent = new Reply(204, null);
        public readonly int Status;
        public readonly JToken Body;

        public Reply(int status, JToken body)
        {
            Status = status;
            Body = body;
        }

        public static Reply Detail(int status, string detail)
        {
            return new Reply(status, new JObject { ["detail"] = detail });
        }

        public static Reply Field(string field, string message)
        {
            return new Reply(400, new JObject { [field] = new JArray(message) });
        }
    }

    internal sealed class UserRec
    {
        public string Uuid, Email, FirstName, LastName, Password;
        public bool IsFrozen, IsAdmin, Licensed;
        public List<string> Orgs = new List<string>();
    }

    internal sealed class GroupRec
    {
        public string Uuid, Org, Name;
    }

    internal sealed class AssignmentRec
    {
        public string Uuid, User, Group;
    }

    internal sealed class TokenRec
    {
        public string User, Scope;
        public DateTime Expires;
    }

    /// <summary>Not thread-safe by itself: the server holds <see cref="Sync"/> around every call.</summary>
    internal sealed class EisStore
    {
        private const string Invalid = "Invalid hyperlink - Object does not exist.";
        private static readonly RandomNumberGenerator Rng = RandomNumberGenerator.Create();
        public readonly object Sync = new object();
        private readonly string _api;
        private string _clientId = "jalroTix", _clientSecret = "standin-secret";
        private int _lifetime = 3600;
        private readonly List<string> _orgs = new List<string>();
        private readonly List<UserRec> _users = new List<UserRec>();
        private readonly List<GroupRec> _groups = new List<GroupRec>();
        private readonly List<AssignmentRec> _assignments = new List<AssignmentRec>();
        private readonly Dictionary<string, TokenRec> _access = new Dictionary<string, TokenRec>();
        private readonly Dictionary<string, TokenRec> _refresh = new Dictionary<string, TokenRec>();

        private EisStore(string baseUrl)
        {
            _api = baseUrl + "/api/";
        }

        /// <summary>Reads the seed (see sample-seed.json); a null or empty path gives an empty store.</summary>
        public static EisStore Load(string seedFile, string baseUrl)
        {
            var store = new EisStore(baseUrl);
            JObject s = string.IsNullOrEmpty(seedFile) ? new JObject() : JObject.Parse(File.ReadAllText(seedFile));
            store._clientId = (string)s["client_id"] ?? store._clientId;
            store._clientSecret = (string)s["client_secret"] ?? store._clientSecret;
            store._lifetime = (int?)s["token_lifetime_seconds"] ?? store._lifetime;
            store._orgs.AddRange(Items(s, "organizations").Select(o => (string)o));
            foreach (JToken u in Items(s, "users"))
            {
                var user = new UserRec
                {
                    Uuid = (string)u["uuid"] ?? NewId(),
                    Email = (string)u["email"],
                    FirstName = (string)u["first_name"],
                    LastName = (string)u["last_name"],
                    IsFrozen = (bool?)u["is_frozen"] ?? false,
                    IsAdmin = (bool?)u["is_admin"] ?? false,
                    Licensed = (bool?)u["licensed"] ?? true,
                    Password = (string)u["password"],
                    Orgs = Items(u, "organizations").Select(o => (string)o).ToList(),
                };
                Check(user.Orgs.All(store._orgs.Contains), "an unknown organization in user " + user.Email);
                Check(!string.IsNullOrEmpty(user.Email) && store.FindEmail(user.Email) == null, "a missing or duplicate email");
                store._users.Add(user);
            }
            foreach (JToken g in Items(s, "user_groups"))
            {
                var group = new GroupRec { Uuid = (string)g["uuid"] ?? NewId(), Org = (string)g["organization"], Name = (string)g["name"] };
                Check(store._orgs.Contains(group.Org), "an unknown organization in group " + group.Name);
                store._groups.Add(group);
            }
            foreach (JToken a in Items(s, "user_group_assignments"))
            {
                var assignment = new AssignmentRec
                {
                    Uuid = (string)a["uuid"] ?? NewId(), User = (string)a["user"], Group = (string)a["user_group"],
                };
                Check(store.FindUser(assignment.User) != null && store._groups.Any(g => g.Uuid == assignment.Group),
                    "an assignment to an unknown user or group");
                store._assignments.Add(assignment);
            }
            return store;
        }

        private static IEnumerable<JToken> Items(JToken parent, string key)
        {
            return parent[key] as JArray ?? new JArray();
        }

        private static void Check(bool ok, string problem)
        {
            if (!ok)
            {
                throw new InvalidDataException("The seed has " + problem + ".");
            }
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("D");
        }

        private static string NewToken()
        {
            var bytes = new byte[24];
            Rng.GetBytes(bytes);
            return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
        }

        // ---- OAuth ----

        public Reply Grant(string clientId, string clientSecret, IDictionary<string, string> form)
        {
            Func<string, string> field = key => form.ContainsKey(key) ? form[key] : null;
            string grant = field("grant_type"), scope = field("scope") ?? string.Empty, refresh = field("refresh_token");
            UserRec user = null;
            TokenRec old;
            if (clientId != _clientId || clientSecret != _clientSecret)
            {
                return OAuthError(401, "invalid_client");
            }
            if (grant == "password")
            {
                user = FindEmail(field("username"));
                if (user == null || user.Password == null || user.Password != field("password") || user.IsFrozen)
                {
                    return OAuthError(401, "invalid_grant");
                }
                refresh = NewToken();
                _refresh[refresh] = new TokenRec { User = user.Uuid, Scope = scope };
            }
            else if (grant == "refresh_token")
            {
                if (refresh == null || !_refresh.TryGetValue(refresh, out old) || (user = FindUser(old.User)) == null || user.IsFrozen)
                {
                    return OAuthError(401, "invalid_grant");
                }
                scope = old.Scope;
            }
            else
            {
                return OAuthError(400, "unsupported_grant_type");
            }
            string access = NewToken();
            _access[access] = new TokenRec { User = user.Uuid, Scope = scope, Expires = DateTime.UtcNow.AddSeconds(_lifetime) };
            return new Reply(200, new JObject
            {
                ["access_token"] = access,
                ["refresh_token"] = refresh,
                ["token_type"] = "Bearer",
                ["expires_in"] = _lifetime.ToString(),
                ["scope"] = scope,
            });
        }

        private static Reply OAuthError(int status, string error)
        {
            return new Reply(status, new JObject { ["error"] = error });
        }

        /// <summary>The unfrozen user owning an unexpired access token, or null.</summary>
        public UserRec Authenticate(string accessToken)
        {
            TokenRec t;
            if (accessToken == null || !_access.TryGetValue(accessToken, out t) || t.Expires <= DateTime.UtcNow)
            {
                return null;
            }
            UserRec user = FindUser(t.User);
            return user == null || user.IsFrozen ? null : user;
        }

        // ---- Rendering ----

        private string OrgUrl(string org)
        {
            return _api + "organizations/" + org + "/";
        }

        public JObject Me(UserRec u)
        {
            return new JObject
            {
                ["id"] = u.Uuid,
                ["username"] = u.Email,
                ["enabled"] = !u.IsFrozen,
                ["licensed"] = u.Licensed,
                ["is_admin"] = u.IsAdmin,
            };
        }

        private JObject Json(UserRec u)
        {
            return new JObject
            {
                ["uuid"] = u.Uuid,
                ["email"] = u.Email,
                ["first_name"] = u.FirstName,
                ["last_name"] = u.LastName,
                ["is_frozen"] = u.IsFrozen,
                ["organizations"] = new JArray(u.Orgs.Select(OrgUrl)),
            };
        }

        private JObject Json(AssignmentRec a)
        {
            GroupRec g = _groups.First(x => x.Uuid == a.Group);
            return new JObject
            {
                ["uuid"] = a.Uuid,
                ["user"] = _api + "users/" + a.User + "/",
                ["user_group"] = OrgUrl(g.Org) + "user_groups/" + g.Uuid + "/",
            };
        }

        // ---- Users ----

        private UserRec FindUser(string uuid)
        {
            return _users.FirstOrDefault(u => u.Uuid == uuid);
        }

        private UserRec FindEmail(string email)
        {
            return _users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public List<JToken> ListUsers(string email)
        {
            return _users.Where(u => email == null || string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase))
                .Select(u => (JToken)Json(u)).ToList();
        }

        public Reply GetUser(string uuid)
        {
            UserRec u = FindUser(uuid);
            return u == null ? Reply.NotFound : new Reply(200, Json(u));
        }

        /// <summary>Without "organizations" in the body the new user joins the creator's organizations.</summary>
        public Reply CreateUser(UserRec creator, JObject body)
        {
            var user = new UserRec { Uuid = NewId(), Orgs = creator.Orgs.ToList(), Licensed = true };
            Reply error = body["email"] == null ? Reply.Field("email", "This field is required.") : ApplyUser(user, body);
            if (error != null)
            {
                return error;
            }
            _users.Add(user);
            return new Reply(201, Json(user));
        }

        public Reply UpdateUser(string uuid, JObject body)
        {
            UserRec user = FindUser(uuid);
            return user == null ? Reply.NotFound : ApplyUser(user, body) ?? new Reply(200, Json(user));
        }

        /// <summary>Validates the fields present in the body, then applies them all; null when done.</summary>
        private Reply ApplyUser(UserRec user, JObject body)
        {
            string email = Text(body, "email") ?? user.Email;
            UserRec other = FindEmail(email);
            if (string.IsNullOrWhiteSpace(email) || (other != null && other != user))
            {
                return Reply.Field("email", other == null ? "This field may not be blank." : "user with this email already exists.");
            }
            List<string> orgs = !Has(body, "organizations") ? user.Orgs
                : ((JArray)body["organizations"]).Select(t => OrgIdOf((string)t)).ToList();
            if (orgs.Contains(null))
            {
                return Reply.Field("organizations", Invalid);
            }
            user.Email = email.Trim();
            user.FirstName = Has(body, "first_name") ? Text(body, "first_name") : user.FirstName;
            user.LastName = Has(body, "last_name") ? Text(body, "last_name") : user.LastName;
            user.IsFrozen = Has(body, "is_frozen") ? (bool)body["is_frozen"] : user.IsFrozen;
            user.Orgs = orgs.Distinct().ToList();
            return null;
        }

        public Reply DeleteUser(string uuid)
        {
            if (_users.RemoveAll(u => u.Uuid == uuid) == 0)
            {
                return Reply.NotFound;
            }
            _assignments.RemoveAll(a => a.User == uuid);
            return Reply.NoContent;
        }

        // ---- User groups ----

        public bool HasOrg(string org)
        {
            return _orgs.Contains(org);
        }

        public List<JToken> ListGroups(string org)
        {
            return _groups.Where(g => g.Org == org).Select(g => (JToken)new JObject { ["uuid"] = g.Uuid, ["name"] = g.Name }).ToList();
        }

        /// <summary>Names are unique within an organization, ignoring case.</summary>
        public Reply CreateGroup(string org, JObject body)
        {
            string name = Text(body, "name")?.Trim();
            if (string.IsNullOrEmpty(name))
            {
                return Reply.Field("name", "This field is required.");
            }
            if (_groups.Any(g => g.Org == org && string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                return Reply.Field("name", "A user group with this name already exists in the organization.");
            }
            var group = new GroupRec { Uuid = NewId(), Org = org, Name = name };
            _groups.Add(group);
            return new Reply(201, new JObject { ["uuid"] = group.Uuid, ["name"] = group.Name });
        }

        public Reply DeleteGroup(string org, string uuid)
        {
            if (_groups.RemoveAll(g => g.Org == org && g.Uuid == uuid) == 0)
            {
                return Reply.NotFound;
            }
            _assignments.RemoveAll(a => a.Group == uuid);
            return Reply.NoContent;
        }

        // ---- User group assignments ----

        public List<JToken> ListAssignments(string org)
        {
            return _assignments.Where(a => org == null || _groups.Any(g => g.Uuid == a.Group && g.Org == org))
                .Select(a => (JToken)Json(a)).ToList();
        }

        /// <summary>user and user_group are URLs (any host) of an existing user and group.</summary>
        public Reply CreateAssignment(JObject body)
        {
            string[] user = ApiPath(Text(body, "user")), group = ApiPath(Text(body, "user_group"));
            if (user.Length != 2 || user[0] != "users" || FindUser(user[1]) == null)
            {
                return Reply.Field("user", Invalid);
            }
            if (group.Length != 4 || group[0] != "organizations" || group[2] != "user_groups"
                || !_groups.Any(g => g.Org == group[1] && g.Uuid == group[3]))
            {
                return Reply.Field("user_group", Invalid);
            }
            if (_assignments.Any(a => a.User == user[1] && a.Group == group[3]))
            {
                return Reply.Field("non_field_errors", "The fields user, user_group must make a unique set.");
            }
            var assignment = new AssignmentRec { Uuid = NewId(), User = user[1], Group = group[3] };
            _assignments.Add(assignment);
            return new Reply(201, Json(assignment));
        }

        public Reply DeleteAssignment(string uuid)
        {
            return _assignments.RemoveAll(a => a.Uuid == uuid) == 0 ? Reply.NotFound : Reply.NoContent;
        }

        // ---- Helpers ----

        private static bool Has(JObject body, string key)
        {
            return body[key] != null && body[key].Type != JTokenType.Null;
        }

        private static string Text(JObject body, string key)
        {
            return Has(body, key) ? (string)body[key] : null;
        }

        /// <summary>An organization id from its URL or a bare id; null when unknown.</summary>
        private string OrgIdOf(string reference)
        {
            string[] path = ApiPath(reference);
            string org = path.Length == 2 && path[0] == "organizations" ? path[1] : reference;
            return org != null && _orgs.Contains(org) ? org : null;
        }

        /// <summary>The path segments after "/api/" of a URL (any host); none without "/api/".</summary>
        private static string[] ApiPath(string url)
        {
            int at = url == null ? -1 : url.IndexOf("/api/", StringComparison.Ordinal);
            return at < 0 ? new string[0]
                : url.Substring(at + 5).Split('?')[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
