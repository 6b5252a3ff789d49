/*
 * Reads the fit-point reference lists from the account API: ranks, per-activity point
 * distributions and bonus distributions. Each method sends a GET to a fixed absolute URL, parses
 * the reply as a JSON array and maps it to a list of DTOs. Any failure, including a reply that is
 * a JSON object rather than an array, returns an empty list. The class sends no request bodies and
 * keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories.Base;
using Newtonsoft.Json.Linq;

namespace Lannetra.Core.Repositories
{
    /// <summary>
    /// This class has no _repoUrl field; all three URLs are written out in full and sit under
    /// api/Account.
    /// </summary>
    public class FitsRepository : BaseRepository
    {
        /// <summary>
        /// Get all fit ranks
        /// </summary>
        public async Task<List<FitRankDTO>> GetAllFitRanks()
        {
            try
            {
                HttpResponseMessage httpResponse = await httpClient.GetAsync(
                    "https://fitnessapi.example/api/Account/getfitranks"
                );

                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();

                // JArray.Parse throws unless the body is a top-level array. A reply of [] gives an
                // empty list, which looks the same as a failure.
                var jsonArray = JArray.Parse(contentReq);
                var response = jsonArray.ToObject<List<FitRankDTO>>();

                return response;
            }
            catch (Exception)
            {
                return new List<FitRankDTO>();
            }
        }

        /// <summary>
        /// Get the distribution of fit points awarded for each activity
        /// </summary>
        public async Task<List<FitPointsDistributionDTO>> GetFitsDistributionAsync()
        {
            try
            {
                HttpResponseMessage httpResponse = await httpClient.GetAsync(
                    "https://fitnessapi.example/api/Account/getfitpointsdistributions"
                );

                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();

                // Same parsing as GetAllFitRanks, mapped to FitPointsDistributionDTO.
                var jsonArray = JArray.Parse(contentReq);
                var response = jsonArray.ToObject<List<FitPointsDistributionDTO>>();

                return response;
            }
            catch (Exception)
            {
                return new List<FitPointsDistributionDTO>();
            }
        }

        /// <summary>
        /// Get the distribution of bonus fit points
        /// </summary>
        public async Task<List<BonusFitPointsDistributionDTO>> GetBonusFitsDistributionAsync()
        {
            try
            {
                HttpResponseMessage httpResponse = await httpClient.GetAsync(
                    "https://fitnessapi.example/api/Account/getbonusfitpointsdistributions"
                );

                httpResponse.EnsureSuccessStatusCode();

                var contentReq = await httpResponse.Content.ReadAsStringAsync();

                // Same parsing again, mapped to BonusFitPointsDistributionDTO; an empty list on
                // any failure.
                var jsonArray = JArray.Parse(contentReq);
                var response = jsonArray.ToObject<List<BonusFitPointsDistributionDTO>>();

                return response;
            }
            catch (Exception)
            {
                return new List<BonusFitPointsDistributionDTO>();
            }
        }
    }
}
