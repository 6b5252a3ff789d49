/*
 * Sends purchase, product-link and verification requests to the subscription endpoints over the
 * shared HTTP client. The three calls report failure in different ways: MakePurchase throws,
 * LinkProductId returns false for a non-success status, and CheckSubscription returns null for any
 * error.
 */
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories.Base;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Lannetra.Core.Repositories
{
	public class SubscriptionRepository : BaseRepository
	{
		private readonly string _repoUrl = "https://api.trainingapp.example/api/Subscriptions";
		public async Task MakePurchase(SubscriptionInAppDTO purchase)
		{
			var json = JsonConvert.SerializeObject(purchase);

			HttpContent content = new StringContent(json, Encoding.UTF8, "application/json");

			HttpResponseMessage response = await httpClient.PostAsync(Path.Combine(_repoUrl, "InAppPurchase"), content);

			// A non-success status raises HttpRequestException here, and the response body is
			// never read.
			response.EnsureSuccessStatusCode();
		}

		public async Task<bool> LinkProductId(string productId)
		{
			string url = Path.Combine(_repoUrl, "LinkSubscriptionToProductId?ProductId=" + productId);
			HttpResponseMessage response = await httpClient.PostAsync(url, null);
			// Only the status code is checked. A network failure inside PostAsync still throws
			// rather than returning false.
			return response.IsSuccessStatusCode;
		}


		public async Task<SubscriptionDTO> CheckSubscription(SubscriptionVerificationDTO subscription)
		{
			// Any failure in this block, whether network, status or JSON, becomes a null result.
			// Null also comes back when the body is the JSON literal null, so callers must check
			// for it before use.
			try
			{
				var json = JsonConvert.SerializeObject(subscription);

				HttpContent content = new StringContent(json, Encoding.UTF8, "application/json");

				HttpResponseMessage response = await httpClient.PostAsync(Path.Combine(_repoUrl, "VerifyIAPSubscription"), content);

				response.EnsureSuccessStatusCode();
				var responseString = await response.Content.ReadAsStringAsync();
				var subscriptionDTO = JsonConvert.DeserializeObject<SubscriptionDTO>(responseString);

				return subscriptionDTO;
			}
			catch (Exception ex)
			{
				return null;
			}
		}
	}
}
