/*
 * Downloads three ranking lists over the shared HTTP client: the community, monthly and business
 * rankings. Each method follows the same steps. It sends a GET, requires a success status, parses
 * the body as a JSON array and maps the items to DTOs. On any failure it returns an empty list
 * instead of throwing.
 */
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories.Base;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lannetra.Core.Repositories
{
	public class RankingRepository : BaseRepository
	{
		private readonly string _repoUrl = "https://api.trainingapp.example/api/Account/";

		/// <summary>
		/// Newtonsoft.Json maps array items to CommunityUserDTO by property name. Unknown JSON
		/// fields are ignored, and missing ones keep their defaults, such as 0 for IsCurrentUser.
		/// </summary>
		public async Task<List<CommunityUserDTO>> GetCommunityUsers()
		{
			try
			{
				HttpResponseMessage response = await httpClient.GetAsync($"{_repoUrl}Getcommunityranking");
				response.EnsureSuccessStatusCode();
				string responseString = await response.Content.ReadAsStringAsync();
				JArray users = JArray.Parse(responseString);
				return users.ToObject<List<CommunityUserDTO>>();
			}
			catch (Exception ex)
			{
				return new List<CommunityUserDTO>();
			}
		}

		/// <summary>
		/// Uses the same mapping and empty-list fallback as GetCommunityUsers, with only the
		/// endpoint differing, so an empty result can mean an error rather than no entries.
		/// </summary>
		public async Task<List<CommunityUserDTO>> GetMonthlyCommunityUsers()
		{
			try
			{
				HttpResponseMessage response = await httpClient.GetAsync($"{_repoUrl}Getcurrentmonthfitranking");
				response.EnsureSuccessStatusCode();
				string responseString = await response.Content.ReadAsStringAsync();
				JArray users = JArray.Parse(responseString);
				return users.ToObject<List<CommunityUserDTO>>();
			}
			catch (Exception ex)
			{
				return new List<CommunityUserDTO>();
			}
		}

		/// <summary>
		/// Get business users ranking.
		/// </summary>
		public async Task<List<BusinessUserDTO>> GetBusinessUsersRanking()
		{
			try
			{
				// Uses an absolute address instead of _repoUrl, and maps the items to
				// BusinessUserDTO instead of CommunityUserDTO.
				HttpResponseMessage response = await httpClient.GetAsync($"https://api.trainingapp.example/api/Business/GetBusinessRanking");
				response.EnsureSuccessStatusCode();
				string responseString = await response.Content.ReadAsStringAsync();
				JArray users = JArray.Parse(responseString);
				return users.ToObject<List<BusinessUserDTO>>();
			}
			catch (Exception ex)
			{
				return new List<BusinessUserDTO>();
			}
		}
	}
}
