/*
 * Client for the api/testAlarmEngagement endpoints: fetching one engagement by id, creating one
 * and updating one. Each call goes through the HttpClient given to the constructor and catches
 * every exception. Get therefore yields null, Post yields 0 and Put yields false whenever the
 * request throws or the status is not a success. Post and Put each also have an overload that
 * takes a CancellationToken.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
namespace LANROLIA.MobileClient.Generated
{
	public class TestAlarmEngagementProxyService 
	{
		HttpClient _client;
		public TestAlarmEngagementProxyService(HttpClient client) {
 		_client = client;
		}

		///<summary>
		/// Get test alarm engagement by id
		///</summary>
		/// <param name="id"></param>
		/// <param name="">AlarmEngagementProxy</param>
		public async Task<AlarmEngagementProxy> Get(System.Int32 id)
		{
			var data = (AlarmEngagementProxy)null;
			// For id 3 the request goes to api/testAlarmEngagement/3.
			var uri = string.Format("api/testAlarmEngagement/{0}", id);
			try {
				var response = await _client.GetAsync(uri);
				if (response.IsSuccessStatusCode)
				{
					data = JsonConvert.DeserializeObject<AlarmEngagementProxy>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}

		///<summary>
		/// Adds a new test alarm engagement
		///</summary>
		/// <param name="engagement"></param>
		/// <param name="">System.Int32</param>
		public async Task<System.Int32> Post(AlarmEngagementProxy engagement)
		{
			var uri = "api/testAlarmEngagement";
			var data = default(System.Int32);
			try {
				// The engagement is sent as a UTF-8 JSON body; a serialization error is caught
				// like a network one and also gives 0.
				var httpContent = new StringContent(JsonConvert.SerializeObject(engagement), System.Text.Encoding.UTF8, "application/json");
				var response = await _client.PostAsync(uri, @httpContent);
				if (response.IsSuccessStatusCode)
				{
					// The success body must be a bare JSON integer such as 15. Anything else
					// throws while parsing, and the result stays 0.
					data = JsonConvert.DeserializeObject<System.Int32>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}

		///<summary>
		/// Adds a new test alarm engagement
		///</summary>
		/// <param name="engagement"></param>
		/// <param name="cancelToken"></param>
		/// <param name="">System.Int32</param>
		public async Task<System.Int32> Post(AlarmEngagementProxy engagement, CancellationToken cancelToken)
		{
			var uri = "api/testAlarmEngagement";
			var data = default(System.Int32);
			try {
				var httpContent = new StringContent(JsonConvert.SerializeObject(engagement), System.Text.Encoding.UTF8, "application/json");
				// Cancellation throws inside the try and is absorbed, so a cancelled call returns
				// 0 rather than propagating.
				var response = await _client.PostAsync(uri, @httpContent, cancelToken);
				if (response.IsSuccessStatusCode)
				{
					data = JsonConvert.DeserializeObject<System.Int32>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}

		///<summary>
		/// Updates a test alarm engagement
		///</summary>
		/// <param name="engagementUpdate"></param>
		/// <param name="">System.Boolean</param>
		public async Task<System.Boolean> Put(AlarmEngagementUpdateProxy engagementUpdate)
		{
			var uri = "api/testAlarmEngagement";
			try {
				// Create and update use the same path; they differ only in HTTP method and payload
				// type, and the id travels in the body, not the URI.
				var httpContent = new StringContent(JsonConvert.SerializeObject(engagementUpdate), System.Text.Encoding.UTF8, "application/json");
				var response = await _client.PutAsync(uri, @httpContent);
				if (response.IsSuccessStatusCode)
                {
					// true means only that the server returned a success status; the reply body is
					// ignored.
					return true;
				}
			} catch (Exception e) {
			}
			return false;
		}

		///<summary>
		/// Updates a test alarm engagement
		///</summary>
		/// <param name="engagementUpdate"></param>
		/// <param name="cancelToken"></param>
		/// <param name="">System.Boolean</param>
		public async Task<System.Boolean> Put(AlarmEngagementUpdateProxy engagementUpdate, CancellationToken cancelToken)
		{
			var uri = "api/testAlarmEngagement";
			try {
				var httpContent = new StringContent(JsonConvert.SerializeObject(engagementUpdate), System.Text.Encoding.UTF8, "application/json");
				// The token is passed to PutAsync, so a cancel ends the request and the method
				// returns false.
				var response = await _client.PutAsync(uri, @httpContent, cancelToken);
				if (response.IsSuccessStatusCode)
				{
					return true;
				}
			} catch (Exception e) {
			}
			return false;
		}
	}
}
