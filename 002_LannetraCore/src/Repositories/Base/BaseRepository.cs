/*
 * Gives each repository the shared HttpClient from Context.Instance. The client is read once, when
 * the repository is constructed, so any configuration on it applies to every request.
 */
using Plugin.BLE.Abstractions.Contracts;
using System.Net.Http;

namespace Lannetra.Core.Repositories.Base
{
	public class BaseRepository
	{
		protected HttpClient httpClient;
		public BaseRepository()
		{
			this.httpClient = Helpers.Context.Instance.HttpClient;
		}
	}
}
