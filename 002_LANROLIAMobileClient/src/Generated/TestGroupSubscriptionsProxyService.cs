using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
namespace LANROLIA.MobileClient.Generated
{
	public class TestGroupSubscriptionsProxyService 
	{
		HttpClient _client;
		public TestGroupSubscriptionsProxyService(HttpClient client) {
 		_client = client;
		}

		///<summary>
		/// Get all running and upcoming test group subscriptions
		///</summary>
		/// <param name="">TestGroupSubscriptionProxy</param>
		public async Task<System.Collections.Generic.List<TestGroupSubscriptionProxy>> Get()
		{
			// Null means the request failed; an empty list means no running or upcoming
			// subscriptions.
			var data = (System.Collections.Generic.List<TestGroupSubscriptionProxy>)null;
			var uri = "api/testGroupSubscriptions";
			try {
				var response = await _client.GetAsync(uri);
				if (response.IsSuccessStatusCode)
				{
					data = JsonConvert.DeserializeObject<System.Collections.Generic.List<TestGroupSubscriptionProxy>>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}

		///<summary>
		/// Create a new test group subscription
		///</summary>
		/// <param name="subscription"></param>
		/// <param name="">System.Int32</param>
		public async Task<System.Int32> Post(TestGroupSubscriptionProxy subscription)
		{
			var uri = "api/testGroupSubscriptions";
			// The new subscription id comes back as a bare JSON number; 0 means failure.
			var data = default(System.Int32);
			try {
				var httpContent = new StringContent(JsonConvert.SerializeObject(subscription), System.Text.Encoding.UTF8, "application/json");
				var response = await _client.PostAsync(uri, @httpContent);
				if (response.IsSuccessStatusCode)
				{
					data = JsonConvert.DeserializeObject<System.Int32>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}

		///<summary>
		/// Create a new test group subscription
		///</summary>
		/// <param name="subscription"></param>
		/// <param name="cancelToken"></param>
		/// <param name="">System.Int32</param>
		public async Task<System.Int32> Post(TestGroupSubscriptionProxy subscription, CancellationToken cancelToken)
		{
			var uri = "api/testGroupSubscriptions";
			var data = default(System.Int32);
			try {
				var httpContent = new StringContent(JsonConvert.SerializeObject(subscription), System.Text.Encoding.UTF8, "application/json");
				// Cancellation is caught inside the try, so a cancelled call returns 0.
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
		/// Unsubscribe from a test group subscription
		///</summary>
		/// <param name="id">The id of the test group subscription to which the user wants to unsubscribe</param>
		/// <param name="">System.Boolean</param>
		public async Task<System.Boolean> Delete(System.Int32 id)
		{
			var uri = string.Format("api/testGroupSubscriptions/{0}", id);
			// Unlike the other deletes, the result is the boolean in the response body, so a 2xx
			// reply whose body is false still returns false.
			var data = default(System.Boolean);
			try {
				var response = await _client.DeleteAsync(uri);
				if (response.IsSuccessStatusCode)
				{
					// Any exception while reading or parsing the body also leaves the result
					// false.
					data = JsonConvert.DeserializeObject<System.Boolean>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}
	}
}
