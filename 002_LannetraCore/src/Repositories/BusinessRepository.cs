/*
 * Talks to the business endpoints: joining a business by license, listing and joining teams, and
 * asking the server to build a report for a date range. Each method posts or gets through the
 * inherited httpClient and catches every exception. A failure then returns false, or an empty list
 * for GetBusinessTeams, so it looks the same as a refusal or an empty result.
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
    public class BusinessRepository : BaseRepository
    {

        readonly string _repoUrl = "https://fitnessapi.example/api/Business";

        public async Task<bool> JoinUserToBusiness(string license)
        {

            // Serializing a bare string yields a JSON string literal, so abc is sent as "abc",
            // quotes included.
            var jsonBody = JsonConvert.SerializeObject(license);

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(System.IO.Path.Combine(_repoUrl, "SetBusiness"), content);
                httpResponse.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The reply must be a JSON array. Any failure returns a new empty list, so "no teams" and
        /// "request failed" look the same to the caller.
        /// </summary>
        public async Task<List<BusinessTeamDTO>> GetBusinessTeams()
        {
            try
            {
                HttpResponseMessage httpResponse = await httpClient.GetAsync(System.IO.Path.Combine(_repoUrl, "GetTeams"));
                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();
                var jsonArray = JArray.Parse(contentReq);
                var response = jsonArray.ToObject<List<BusinessTeamDTO>>();
                return response;
            }
            catch (Exception)
            {
                return new List<BusinessTeamDTO>();
            }
        }

        /// <summary>
        /// The whole team DTO is posted, not only an id, and true is returned only for a 2xx
        /// status.
        /// </summary>
        public async Task<bool> JoinUserToBusinessTeam(BusinessTeamDTO businessTeam)
        {

            var jsonBody = JsonConvert.SerializeObject(businessTeam);

            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(System.IO.Path.Combine(_repoUrl, "SetTeam"), content);
                httpResponse.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The two dates are wrapped in a DateRangeDTO, which Json.NET writes as ISO 8601 strings
        /// by default. Their order is not checked here, and only the status is reported, never the
        /// report content.
        /// </summary>
        public async Task<bool> GenerateActivityReport(DateTime startDate, DateTime endDate)
        {
            var dateRange = new DateRangeDTO<DateTime, DateTime>(startDate, endDate);

            var jsonBody = JsonConvert.SerializeObject(dateRange);
            var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage httpResponse = await httpClient.PostAsync(
                    System.IO.Path.Combine(_repoUrl, "GenerateWorkGeofencingReportPDF"), 
                    content);
                httpResponse.EnsureSuccessStatusCode();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
