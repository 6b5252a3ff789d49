/*
 * Requests, reads and disables coaching plans and reads performance predictions through the
 * inherited httpClient. The fetching methods deserialize the reply into a DTO and return null on
 * any failure, while the others return a success flag. GenerateCoachingPlan is the only method
 * that logs its failures, passing the exception and the request JSON to the ILogging dependency
 * service.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Lannetra.Core.DependencyServices;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories.Base;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Lannetra.Core.Repositories
{
    public class CoachingPlanRepository : BaseRepository
    {
        readonly string _repoUrl = "https://fitnessapi.example/api/CoachingPlan";

        /// <summary>
        /// Only the 2xx status is returned; the plan is not read from this reply, and
        /// RetrieveCoachingPlan is the method here that fetches one.
        /// </summary>
        public async Task<bool> GenerateCoachingPlan(CoachingPlanRequirementsDTO coachingPlanDTO)
        {
            var jsonBody = JsonConvert.SerializeObject(coachingPlanDTO);

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(System.IO.Path.Combine(_repoUrl, "GenerateV3"), content);
                httpResponse.EnsureSuccessStatusCode();

                return true;
            }
            catch (Exception e)
            {
                // Logs the exception together with the exact JSON that was sent.
                DependencyService.Get<ILogging>().LogCrash(e, jsonBody);
                return false;
            }

        }

        public async Task<SubCycleDTO> RetrieveCoachingPlan()
        {
            try
            {
                // A reply body holding the JSON literal null also deserializes to null, the same
                // as a failed call.
                HttpResponseMessage httpResponse = await httpClient.GetAsync(System.IO.Path.Combine(_repoUrl, "GetCurrentSubCycleV2"));
                
                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();
                SubCycleDTO response = JsonConvert.DeserializeObject<SubCycleDTO>(contentReq);
                return response;
            }
            catch (Exception)
            {
                return null;
            }


        }

        public async Task<bool> DeleteCoachingPlan(int subCycleId)
        {

            try
            {
                // Uses HTTP DELETE with the id as the last path segment and no body; for example,
                // subCycleId 42 gives .../CoachingPlan/DisableCoachingPlan/42.
                HttpResponseMessage httpResponse = await httpClient.DeleteAsync(System.IO.Path.Combine(_repoUrl, "DisableCoachingPlan", subCycleId.ToString()));
               
                httpResponse.EnsureSuccessStatusCode();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same shape as RetrieveCoachingPlan: a GET, one PerformancePredictionDTO deserialized
        /// from the reply, and null on failure.
        /// </summary>
        public async Task<PerformancePredictionDTO> RequestPerformancePredictions()
        {
            try
            {
                HttpResponseMessage httpResponse = await httpClient.GetAsync(System.IO.Path.Combine(_repoUrl, "GetCurrentPerformancePredictionV2"));

                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();
                PerformancePredictionDTO response = JsonConvert.DeserializeObject<PerformancePredictionDTO>(contentReq);
                return response;
            }
            catch (Exception)
            {
                return null;
            }


        }
    }
}
