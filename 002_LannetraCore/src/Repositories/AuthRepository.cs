/*
 * Handles sign-in, registration and profile calls against the account API. It keeps the session by
 * writing a bearer token into the default Authorization header of the inherited httpClient. The
 * token methods parse access_token from the JSON reply, set the header and return the token, or
 * return string.Empty on any failure. SignInWithToken, GetUserInformations and UpdateUser send no
 * credentials of their own and rely on that header, and a failed sign-in does not clear a header
 * left by an earlier one. RegisterAsync is the one method that lets errors reach the caller, and
 * UpdateUserSteps also touches preferences, notifications, the shared Context and local file
 * storage.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories.Base;
using Lannetra.Core.Services;
using Lannetra.Core.Services.LocalFileStorage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace Lannetra.Core.Repositories
{
    public class AuthRepository : BaseRepository
    {
        readonly string _repoUrl = "https://fitnessapi.example/api/Account";

        /// <summary>
        /// Sends an OAuth 2.0 password-grant form (grant_type, username, password),
        /// form-URL-encoded, to the /token endpoint rather than to a path under _repoUrl.
        /// </summary>
        public async Task<string> SignInAsync(string email, string password)
        {

            var loginInfo = new Dictionary<string, string>()
            {
                {"grant_type","password" },
                {"username", email },
                {"password", password }
            };

            var content = new FormUrlEncodedContent(loginInfo);
            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync("https://fitnessapi.example/token", content);
                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();
                var jsonObject = JObject.Parse(contentReq);
                // If the reply has no access_token, SelectToken returns null and ToString throws,
                // so the catch turns a missing token into string.Empty.
                var token = jsonObject.SelectToken("access_token").ToString();
                if (token != null)
                {
                    // From here on, every request sent through this httpClient carries the header
                    // "Bearer <token>".
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }
                return token;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses whatever Authorization header is already on httpClient and returns the raw reply
        /// body as an unparsed string, or string.Empty on failure.
        /// </summary>
        public async Task<string> SignInWithToken()
        {
            try
            {
                HttpResponseMessage httpResponse = await httpClient.GetAsync(System.IO.Path.Combine(_repoUrl, "loginWithToken"));
                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();
                return contentReq;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reports failure by throwing: it returns true on a 2xx and otherwise throws an exception
        /// whose message comes from the server's ModelState. Network and parse errors also reach
        /// the caller because the catch rethrows them.
        /// </summary>
        public async Task<bool> RegisterAsync(RegisterDTO registerDTO)
        {

            var jsonBody = JsonConvert.SerializeObject(registerDTO);

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(System.IO.Path.Combine(_repoUrl, "Register"), content);
                if (httpResponse.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    var contentReq = await httpResponse.Content.ReadAsStringAsync();
                    var deserializedContent = JObject.Parse(contentReq);
                    // Takes the first ModelState entry and the first message under it; for
                    // example, {"ModelState":{"Email":["taken"]}} gives the message "taken". A
                    // reply with no ModelState makes this line throw a different exception
                    // instead.
                    throw new Exception(deserializedContent["ModelState"].First.ToObject<JProperty>().First.First.ToString());
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the token and sets it as the Authorization header, like RegisterGoogle and
        /// RegisterExternalApple.
        /// </summary>
        public async Task<string> RegisterExternal(RegisterExternalDTO registerDTO)
        {
            var jsonBody = JsonConvert.SerializeObject(registerDTO);

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(System.IO.Path.Combine(_repoUrl, "RegisterExternalv2"), content);
                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();
                var jsonObject = JObject.Parse(contentReq);
                var token = jsonObject.SelectToken("access_token").ToString();
                // The header is set here without checking for an empty token, so an empty
                // access_token replaces any earlier header with "Bearer " and nothing after it.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                return token;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Same flow as RegisterExternal, sent to the RegisterGoogle endpoint, but the header
        /// changes only for a non-empty token. An empty access_token is returned as "" and the old
        /// header is kept.
        /// </summary>
        public async Task<string> RegisterGoogle(RegisterExternalDTO registerDTO)
        {
            var jsonBody = JsonConvert.SerializeObject(registerDTO);

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(System.IO.Path.Combine(_repoUrl, "RegisterGoogle"),
                    content);
                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();
                var jsonObject = JObject.Parse(contentReq);
                var token = jsonObject.SelectToken("access_token").ToString();
                if (!string.IsNullOrEmpty(token))
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }
                return token;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Posts an AppleAccount instead of a RegisterExternalDTO; the token handling matches
        /// RegisterGoogle.
        /// </summary>
        public async Task<string> RegisterExternalApple(AppleAccount account)
        {
            var jsonBody = JsonConvert.SerializeObject(account);

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(System.IO.Path.Combine(_repoUrl, "RegisterExternalApple"),
                    content);
                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();
                var jsonObject = JObject.Parse(contentReq);
                var token = jsonObject.SelectToken("access_token").ToString();
                if (!string.IsNullOrEmpty(token))
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }
                return token;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// provider and key are URL-escaped into the query string, so characters such as '&amp;',
        /// '+' or '=' in them reach the server unchanged.
        /// </summary>
        public async Task<string> LoginExternal(string provider, string key)
        {
            try
            {
                // A GET with both values in the query and no body. The query text is added to the
                // segment before Path.Combine joins it onto _repoUrl, and the token handling after
                // the reply matches RegisterGoogle.
                HttpResponseMessage httpResponse = await httpClient.GetAsync(System.IO.Path.Combine(
                    _repoUrl,
                    "Obtainlocalaccesstoken?provider=" + Uri.EscapeDataString(provider) + "&externalAccessToken=" + Uri.EscapeDataString(key)));
                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();
                var jsonObject = JObject.Parse(contentReq);
                var token = jsonObject.SelectToken("access_token").ToString();
                if (!string.IsNullOrEmpty(token))
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }
                return token;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the profile of the user behind the current Authorization header. The reply must be
        /// a JSON object, because JObject.Parse throws on an array, and any failure yields null.
        /// </summary>
        public async Task<UserDTO> GetUserInformations()
        {
            try
            {
                HttpResponseMessage httpResponse = await httpClient.GetAsync(System.IO.Path.Combine(
                    _repoUrl,
                    "GetUser"));
                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();
                var jsonObject = JObject.Parse(contentReq);
                var user = jsonObject.ToObject<UserDTO>();
                return user;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts the whole UserDTO and returns the user parsed from the server's reply rather than
        /// the object passed in; null on failure.
        /// </summary>
        public async Task<UserDTO> UpdateUser(UserDTO user)
        {
            var jsonBody = JsonConvert.SerializeObject(user);

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(System.IO.Path.Combine(_repoUrl, "UpdateUser"), content);
                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();
                var jsonObject = JObject.Parse(contentReq);
                var userDTO = jsonObject.ToObject<UserDTO>();
                return userDTO;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The step count is wrapped in a StepsDTO before posting. After a 2xx reply the method
        /// stores today's date, shows a step notification, then refetches and caches the user, in
        /// that order. An exception in any of these later steps makes it return false even though
        /// the server has already accepted the steps.
        /// </summary>
        public async Task<bool> UpdateUserSteps(int steps)
        {
            var stepsBody = new StepsDTO<int>(steps);

            var jsonBody = JsonConvert.SerializeObject(stepsBody);

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(System.IO.Path.Combine(
                    _repoUrl, 
                    "updatestepsfits"), 
                    content);
                httpResponse.EnsureSuccessStatusCode();

                // DateTime.Today is local midnight, so the stored value marks the day of the last
                // sync, not its time.
                Preferences.Set("lastStepsSyncDate", DateTime.Today);
                // For steps = 5000 the text is stepsDonePart1 + " 5000 " + stepsDonePart2, and the
                // count is also passed as a separate argument.
                DependencyService.Get<DependencyServices.ILocalNotificationService>()
                    .SendStepCountNotification(Resources.Strings.stepsDonePart1 + " "+steps+" "+ Resources.Strings.stepsDonePart2, steps);
                
                // GetUserInformations handles its own errors and returns null, so a failed refetch
                // only skips the cache update and the method still returns true.
                UserDTO user = await GetUserInformations();
                if(user != null)
                {
                    // CurrentUser is assigned before the save, so the profile that is stored and
                    // the user held in memory are the same object.
                    Context.Instance.CurrentUser = user;
                    LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
