/*
 * Wraps the activity endpoints of the fitness API. Each method builds a request on the inherited
 * httpClient, sends it, and turns the JSON reply into an ActivityDTO, a list of DTOs or a list of
 * ids. Request bodies are UTF-8 JSON, and most URLs are formed by Path.Combine on _repoUrl. Every
 * method catches all exceptions, so a network error, a non-2xx status and unreadable JSON all come
 * back as null (or false), and callers cannot tell these cases apart. The class keeps no state of
 * its own, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories.Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lannetra.Core.Repositories
{
    public class ActivityRepository : BaseRepository
    {
        /// <summary>
        /// Every endpoint here except the summary PDF call is built on this base. Path.Combine puts
        /// the directory separator between the parts; where that is '/', this gives, for example,
        /// .../api/Activities/SendActivity.
        /// </summary>
        readonly string _repoUrl = "https://fitnessapi.example/api/Activities";

        /// <summary>
        /// activityJson is posted unchanged, so the caller must pass JSON that is already
        /// serialized. The reply body is read as one ActivityDTO, and a body holding the JSON
        /// literal null also yields null, the same as a failure.
        /// </summary>
        public async Task<ActivityDTO> SendActivity(string activityJson)
        {
            var jsonBody = activityJson;

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(System.IO.Path.Combine(_repoUrl, "SendActivity"), content);
                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();

                ActivityDTO response = JsonConvert.DeserializeObject<ActivityDTO>(contentReq);
                return response;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The ids go out as a JSON array, for example [3,7], and the list parsed from the reply
        /// body is returned. Null means the call failed, while an empty list is a valid reply.
        /// </summary>
        public async Task<List<int>> DeleteActivity(List<int> ids)
        {
            
            var jsonBody = JsonConvert.SerializeObject(ids);

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(System.IO.Path.Combine(_repoUrl, "deleteactivities"), content);
                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();

                var response = JsonConvert.DeserializeObject<List<int>>(contentReq);
                return response;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The server is only asked to build the summary: any 2xx reply gives true and the body is
        /// never read. The URL is absolute and sits under api/Summary, not under _repoUrl.
        /// </summary>
        public async Task<bool> GenerateActivitySummaryPDF()
        {
            try
            {
                HttpResponseMessage httpResponse = await httpClient.GetAsync("https://fitnessapi.example/api/Summary/CreateOnDemandSummary");
                httpResponse.EnsureSuccessStatusCode();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same request and reply handling as DeleteActivity, posted to the path segment
        /// deleteActivities; the returned ids come from the reply body.
        /// </summary>
        public async Task<List<int>> SendActivityIdsForDelete(List<int> ids)
        {
            var jsonBody = JsonConvert.SerializeObject(ids);

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(System.IO.Path.Combine(_repoUrl, "deleteActivities"), content);
                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();

                var response = JsonConvert.DeserializeObject<List<int>>(contentReq);
                return response;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A GET with no body. The reply must be a JSON array of integers, for example [1,2,3];
        /// otherwise deserialization throws and the method returns null.
        /// </summary>
        public async Task<List<int>> GetActivitiesIdsFromApi()
        {
            try
            {
                HttpResponseMessage httpResponse = await httpClient.GetAsync(System.IO.Path.Combine(_repoUrl, "getActivitiesIds"));
                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();

                var response = JsonConvert.DeserializeObject<List<int>>(contentReq);
                return response;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts the wanted ids and reads back a list of full ActivityDTOs. Nothing here checks
        /// that the reply matches the ids sent, in count or in order.
        /// </summary>
        public async Task<List<ActivityDTO>> SyncActivities(List<int> ids)
        {

            var jsonBody = JsonConvert.SerializeObject(ids);

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(System.IO.Path.Combine(_repoUrl, "getActivitiesV2"), content);
                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();

                var response = JsonConvert.DeserializeObject<List<ActivityDTO>>(contentReq);
                return response;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The start point is sent as DateTime.Ticks in the query string. A tick is 100 ns, so a
        /// value one day after DateTime.MinValue sends fromDateTicks=864000000000. Ticks ignore
        /// DateTime.Kind, so a local value and a UTC value with the same clock reading send the
        /// same number.
        /// </summary>
        public async Task<List<ActivityDTO>> SyncActivitiesFromDate(DateTime date)
        {
            try
            {
                HttpResponseMessage httpResponse = await httpClient.GetAsync(System.IO.Path.Combine(
                    _repoUrl,
                    $"GetActivitiesFromDate?fromDateTicks={date.Ticks}"
                ));
                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();

                var response = JsonConvert.DeserializeObject<List<ActivityDTO>>(contentReq);
                return response;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
