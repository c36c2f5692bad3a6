/*
 * Obtains and keeps an OAuth bearer token for the EIS endpoint. Logon posts a password grant and
 * then checks that the user is an admin, while Refresh posts a refresh_token grant. Both replace
 * the stored AdmAccessToken and set the UTC time after which access_Token refreshes again. Every
 * request goes through one static HttpClient that carries Basic client credentials and blocks on
 * .Result, and Logon, Refresh and access_Token report failure as false or an empty string rather
 * than throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using NLog;

namespace jalroTix
{
	class EISToken
	{
		/// <summary>
		/// Static, so all instances share it, and each constructor overwrites its default
		/// Authorization header, so the most recently constructed instance's credentials apply to
		/// every request.
		/// </summary>
		static HttpClient _httpClient = new HttpClient();
		string _clientId;
		string _clientSecret;

		/// <summary>
		/// Shape of the token endpoint's JSON reply; property names match its keys, and expires_in
		/// is kept as a string and parsed later.
		/// </summary>
		[DataContract]
		public class AdmAccessToken
		{
			[DataMember]
			public string access_token { get; set; }

			[DataMember]
			public string refresh_token { get; set; }

			[DataMember]
			public string token_type { get; set; }

			[DataMember]
			public string expires_in { get; set; }

			[DataMember]
			public string scope { get; set; }
		}

		private AdmAccessToken _jwtToken;
		readonly string _eisUrl;
		/// <summary>
		/// new DateTime() is DateTime.MinValue, so until a successful Logon or Refresh sets this,
		/// every read of access_Token refreshes.
		/// </summary>
		private DateTime _dtNextRefresh;

		private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

		public string refresh_Token
		{
			get
			{
				return _jwtToken.refresh_token;
			}
		}

		public string token_Type
		{
			get
			{
				return _jwtToken.token_type;
			}
		}

		public EISToken(string eisUrl, string clientId, string clientSecret, string refreshToken = "")
		{
			_clientId = clientId;
			_clientSecret = clientSecret;

			_httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
				Convert.ToBase64String(
					System.Text.Encoding.ASCII.GetBytes(string.Concat(_clientId, ":", _clientSecret))));

			_httpClient.DefaultRequestHeaders.CacheControl = CacheControlHeaderValue.Parse("no-cache");

			_jwtToken = new AdmAccessToken();

			_jwtToken.refresh_token = refreshToken;
			_eisUrl = eisUrl;
			_dtNextRefresh = new DateTime();

			// Refresh's result is ignored here; on failure the given refresh token simply stays
			// stored for a later attempt.
			if (!string.IsNullOrEmpty(refreshToken))
			{
				Refresh();
			}
		}

		public bool Logon(string username, string password)
		{
			try
			{
				MultipartFormDataContent requestContent = new MultipartFormDataContent();
				requestContent.Add(new StringContent("password"), "grant_type");
				requestContent.Add(new StringContent(username), "username");
				requestContent.Add(new StringContent(password), "password");
				requestContent.Add(new StringContent("identity:read"), "scope");

				HttpResponseMessage httpResponse = _httpClient.PostAsync(_eisUrl + "/oauth/access_token/", requestContent).Result;
				if (!httpResponse.IsSuccessStatusCode)
					return false;

				DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(AdmAccessToken));
				// The whole token, refresh token included, is replaced before the admin check, so
				// a non-admin logon returns false with these tokens already stored.
				_jwtToken = (AdmAccessToken)ser.ReadObject(httpResponse.Content.ReadAsStreamAsync().Result);

				// we are getting the userinfo to test that the admin account has admin permissions
				var user = DalrotiaPortalApi.GetInstance().GetDalrotiaPortalUser(_jwtToken.access_token);

				if (!user.is_admin) {
					return false;
				}

				int tokenValidity;
				// Example: expires_in "3600" schedules the refresh 3540 s from now, and Math.Max
				// keeps values under 60 from landing in the past; if parsing fails the previous
				// time is kept.
				if (int.TryParse(_jwtToken.expires_in, out tokenValidity))
				{
					_dtNextRefresh
						= DateTime.UtcNow + new TimeSpan(0, 0, Math.Max(0, tokenValidity - 60));
					// update token 1 min before it expires
				}

				return true;
			}
			catch (Exception)
			{
				// Network, JSON and null-user exceptions all end here as a plain false with
				// nothing logged.
				return false;
			}
		}

		public bool Refresh(string refreshToken = "")
		{
			// A non-empty argument replaces the stored refresh token even if the request then
			// fails.
			if (!string.IsNullOrEmpty(refreshToken))
			{
				_jwtToken.refresh_token = refreshToken;
			}

			if (string.IsNullOrEmpty(_jwtToken.refresh_token))
			{
				return false;
			}
			
			try
			{
				MultipartFormDataContent requestContent = new MultipartFormDataContent();
				requestContent.Add(new StringContent("refresh_token"), "grant_type");
				requestContent.Add(new StringContent(_jwtToken.refresh_token), "refresh_token");

				HttpResponseMessage httpResponse = _httpClient.PostAsync(_eisUrl + "/oauth/access_token/", requestContent).Result;

				if (!httpResponse.IsSuccessStatusCode)
					return false;

				DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(AdmAccessToken));
				_jwtToken = (AdmAccessToken)ser.ReadObject(httpResponse.Content.ReadAsStreamAsync().Result);

				int tokenValidity;
				if (int.TryParse(_jwtToken.expires_in, out tokenValidity))
				{
					// Unlike Logon there is no floor: expires_in "30" gives a time 30 s in the
					// past, so the next access_Token read refreshes again.
					_dtNextRefresh = System.DateTime.UtcNow.AddSeconds(tokenValidity - 60); // update token 1 min before it expires
					_logger.Debug($"Access token will be refreshed at UTC time: {_dtNextRefresh.ToLongTimeString()}");
				}
				else
				{
					_logger.Warn("Invalid token refresh expiry duration, hence will refresh token on every EIS request.");
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public string access_Token
		{
			get
			{
				// A failed refresh yields an empty string, not the old token, so callers must
				// treat "" as having no token.
				if (DateTime.UtcNow > _dtNextRefresh)
				{
					if (!Refresh())
					{
						return "";
					}
				}
				return _jwtToken.access_token;
			}
		}
	}
}
