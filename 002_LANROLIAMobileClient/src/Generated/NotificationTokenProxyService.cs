/*
 * Sends a notification token for the current user to api/notificationToken with PUT and reports
 * success as a bool; the second overload differs only in passing a CancellationToken to PutAsync.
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
	public class NotificationTokenProxyService 
	{
		HttpClient _client;
		public NotificationTokenProxyService(HttpClient client) {
 		_client = client;
		}

		///<summary>
		/// Save notification token for current user
		///</summary>
		/// <param name="token"></param>
		/// <param name="">System.Boolean</param>
		public async Task<System.Boolean> Put(System.String token)
		{
			var uri = "api/notificationToken";
			try {
				// The string is serialized as a JSON string literal, so abc is sent as "abc" with
				// the quotes and a null token as null.
				var httpContent = new StringContent(JsonConvert.SerializeObject(token), System.Text.Encoding.UTF8, "application/json");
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
		/// Save notification token for current user
		///</summary>
		/// <param name="token"></param>
		/// <param name="cancelToken"></param>
		/// <param name="">System.Boolean</param>
		public async Task<System.Boolean> Put(System.String token, CancellationToken cancelToken)
		{
			var uri = "api/notificationToken";
			try {
				var httpContent = new StringContent(JsonConvert.SerializeObject(token), System.Text.Encoding.UTF8, "application/json");
				// Cancellation and every other exception are caught, so false covers an error
				// status, a failed request and a cancelled one.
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
