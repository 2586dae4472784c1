/*
 * Client for the api/testAlarms endpoints: two list reads, two single reads by id, a create and an
 * update. The plain reads return AlarmProxy, while getAllExtended and getExtendedWithId return
 * AlarmDtoExProxy. Every method sends one request through the constructor's HttpClient and catches
 * every exception, falling back to null, 0 or false when the request throws or the status is not a
 * success. Post and Put also have overloads that take a CancellationToken.
 */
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
	public class TestAlarmsProxyService 
	{
		HttpClient _client;
		public TestAlarmsProxyService(HttpClient client) {
 		_client = client;
		}

		///<summary>
		/// Get all test alarms
		///</summary>
		/// <param name="">AlarmProxy</param>
		public async Task<System.Collections.Generic.List<AlarmProxy>> Get()
		{
			// null means the call failed; a successful reply with an empty JSON array gives an
			// empty list instead.
			var data = (System.Collections.Generic.List<AlarmProxy>)null;
			var uri = "api/testAlarms";
			try {
				var response = await _client.GetAsync(uri);
				if (response.IsSuccessStatusCode)
				{
					data = JsonConvert.DeserializeObject<System.Collections.Generic.List<AlarmProxy>>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}

		///<summary>
		/// Get all test alarm with extended information
		///</summary>
		/// <param name="">AlarmDtoExProxy</param>
		public async Task<System.Collections.Generic.List<AlarmDtoExProxy>> GetAllExtended()
		{
			var data = (System.Collections.Generic.List<AlarmDtoExProxy>)null;
			// The extended list comes from its own route rather than from a query flag on
			// api/testAlarms.
			var uri = "api/testAlarms/getAllExtended";
			try {
				var response = await _client.GetAsync(uri);
				if (response.IsSuccessStatusCode)
				{
					data = JsonConvert.DeserializeObject<System.Collections.Generic.List<AlarmDtoExProxy>>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}

		///<summary>
		/// Get alarm by id
		///</summary>
		/// <param name="id"></param>
		/// <param name="">AlarmProxy</param>
		public async Task<AlarmProxy> Get(System.Int32 id)
		{
			var data = (AlarmProxy)null;
			// For id 12 this is api/testAlarms/12; a 404 or any other error status leaves the
			// result null.
			var uri = string.Format("api/testAlarms/{0}", id);
			try {
				var response = await _client.GetAsync(uri);
				if (response.IsSuccessStatusCode)
				{
					data = JsonConvert.DeserializeObject<AlarmProxy>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}

		///<summary>
		/// Get alarm by id with extended information
		///</summary>
		/// <param name="id"></param>
		/// <param name="">AlarmDtoExProxy</param>
		public async Task<AlarmDtoExProxy> GetExtendedWithId(System.Int32 id)
		{
			var data = (AlarmDtoExProxy)null;
			// The id is a path segment after getExtendedWithId, for example
			// api/testAlarms/getExtendedWithId/12.
			var uri = string.Format("api/testAlarms/getExtendedWithId/{0}", id);
			try {
				var response = await _client.GetAsync(uri);
				if (response.IsSuccessStatusCode)
				{
					data = JsonConvert.DeserializeObject<AlarmDtoExProxy>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}

		///<summary>
		/// Adds a new test alarm
		///</summary>
		/// <param name="alarm"></param>
		/// <param name="">System.Int32</param>
		public async Task<System.Int32> Post(AlarmProxy alarm)
		{
			var uri = "api/testAlarms";
			// Starts at 0 and is replaced only by a successfully parsed integer body, so 0 also
			// stands for failure.
			var data = default(System.Int32);
			try {
				var httpContent = new StringContent(JsonConvert.SerializeObject(alarm), System.Text.Encoding.UTF8, "application/json");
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
		/// Adds a new test alarm
		///</summary>
		/// <param name="alarm"></param>
		/// <param name="cancelToken"></param>
		/// <param name="">System.Int32</param>
		public async Task<System.Int32> Post(AlarmProxy alarm, CancellationToken cancelToken)
		{
			var uri = "api/testAlarms";
			var data = default(System.Int32);
			try {
				var httpContent = new StringContent(JsonConvert.SerializeObject(alarm), System.Text.Encoding.UTF8, "application/json");
				// The token is passed only to PostAsync; the body read that follows takes none. A
				// cancellation is caught and yields 0.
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
		/// Updates a test alarm
		///</summary>
		/// <param name="alarm"></param>
		/// <param name="">System.Boolean</param>
		public async Task<System.Boolean> Put(AlarmUpdateProxy alarm)
		{
			var uri = "api/testAlarms";
			try {
				// Updates send an AlarmUpdateProxy rather than an AlarmProxy, as JSON to the
				// collection path with no id in the URI.
				var httpContent = new StringContent(JsonConvert.SerializeObject(alarm), System.Text.Encoding.UTF8, "application/json");
				var response = await _client.PutAsync(uri, @httpContent);
				if (response.IsSuccessStatusCode)
                {
					return true;
				}
			} catch (Exception e) {
			}
			return false;
		}

		///<summary>
		/// Updates a test alarm
		///</summary>
		/// <param name="alarm"></param>
		/// <param name="cancelToken"></param>
		/// <param name="">System.Boolean</param>
		public async Task<System.Boolean> Put(AlarmUpdateProxy alarm, CancellationToken cancelToken)
		{
			var uri = "api/testAlarms";
			try {
				var httpContent = new StringContent(JsonConvert.SerializeObject(alarm), System.Text.Encoding.UTF8, "application/json");
				// Cancelling makes PutAsync throw; the catch turns that into false, the same value
				// an error status gives.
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
