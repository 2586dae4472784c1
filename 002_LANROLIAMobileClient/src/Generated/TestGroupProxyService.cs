/*
 * Fetches the current user's test group from api/testGroup, returning null when the call throws or
 * the status is not a success.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace LANROLIA.MobileClient.Generated
{
	public class TestGroupProxyService 
	{
		HttpClient _client;
		public TestGroupProxyService(HttpClient client) {
 		_client = client;
		}

		///<summary>
		/// Get the test group for the current user
		///</summary>
		/// <param name="">TestGroupProxy</param>
		public async Task<TestGroupProxy> Get()
		{
			var data = (TestGroupProxy)null;
			var uri = "api/testGroup";
			try {
				// No user id is sent; the request carries only the default headers of the shared
				// client, such as an Authorization header.
				var response = await _client.GetAsync(uri);
				if (response.IsSuccessStatusCode)
				{
					data = JsonConvert.DeserializeObject<TestGroupProxy>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}
	}
}
