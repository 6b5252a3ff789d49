/*
 * Fetches the partnership list and enrols the user in a partner trial, both over the shared HTTP
 * client. The read swallows every failure and returns an empty list. The enrolment call reports a
 * server rejection by throwing an Exception whose message is picked from the numeric code in the
 * response.
 */
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories.Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Lannetra.Core.Repositories
{
	public class PartnershipRepository : BaseRepository
	{
		private readonly string _repoUrl = "https://api.trainingapp.example/api/Partnership";


		/// <summary>
		/// A network error, a non-success status or a body that is not a JSON array all yield a new
		/// empty list, so callers cannot tell an error from having no partnerships.
		/// </summary>
		public async Task<List<PartnershipDTO>> GetPartnerships()
		{
			try
			{
				HttpResponseMessage response = await httpClient.GetAsync(Path.Combine(_repoUrl, "GetPartnerships"));
				response.EnsureSuccessStatusCode();
				string responseString = await response.Content.ReadAsStringAsync();
				JArray partnerships = JArray.Parse(responseString);
				return partnerships.ToObject<List<PartnershipDTO>>();
			}
			catch (Exception ex)
			{
				return new List<PartnershipDTO>();
			}
		}

		/// <summary>
		/// Subscribe to a partnership
		/// </summary>
		public async Task SubscribeToPartnership(PartnershipUserRequestDTO partnership)
		{
			var json = JsonConvert.SerializeObject(partnership);
			var content = new StringContent(json, Encoding.UTF8, "application/json");
			// This call posts to the Subscriptions path, not to _repoUrl. Network failures from
			// PostAsync are not caught here and reach the caller unmapped.
			HttpResponseMessage response = await httpClient.PostAsync(Path.Combine("https://api.trainingapp.example/api/", "Subscriptions", "EnablePartnerTrialSubscriptionV2"), content);

			if (response.IsSuccessStatusCode) return;

			var rawResponse = await response.Content.ReadAsStringAsync();
			int errorCode;

			try
			{
				// The server puts a numeric error code in the "Message" field; a body that is not a
				// JSON object, or a missing or non-numeric value, falls back to 0.
				JObject responseJObject = JObject.Parse(rawResponse);
				errorCode = responseJObject.Value<int>("Message");
			}
			catch
			{
				errorCode = 0;
			}

			var errorMessage = string.Empty;

			// Example: a body of {"Message": 1002} gives code 1002 and throws
			// "error_only_for_first_subscription". A plain-text body fails to parse, gives code 0,
			// and throws "error_unknown_occured".
			switch (errorCode)
			{
				case 1001:
					errorMessage = "error_no_access_feature";
					break;
				case 1002:
					errorMessage = "error_only_for_first_subscription";
					break;
				case 1003:
					errorMessage = "error_error_while_creating_subscription";
					break;
				default:
					errorMessage = "error_unknown_occured";
					break;
			}

			throw new Exception(errorMessage);
		}
	}
}
