/*
 * Fetches one page of defibrillators from api/defibrillators as a list, returning null when the
 * request throws or the status is not a success.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace LANROLIA.MobileClient.Generated
{
	public class DefibrillatorsProxyService 
	{
		HttpClient _client;
		public DefibrillatorsProxyService(HttpClient client) {
 		_client = client;
		}

		///<summary>
		/// Get all defibrillators
		///</summary>
		/// <param name="skip"></param>
		/// <param name="take"></param>
		/// <param name="isoDate"></param>
		/// <param name="">DefibrillatorProxy</param>
		public async Task<System.Collections.Generic.List<DefibrillatorProxy>> Get(System.Int32 skip, System.Int32 take, System.String isoDate)
		{
			var data = (System.Collections.Generic.List<DefibrillatorProxy>)null;
			// For skip 20 and take 10 the query starts skip=20&take=10; string.Format writes a
			// null isoDate as an empty value, so the URI ends in isoDate=.
			var uri = "api/defibrillators?" + string.Format("skip={0}&take={1}&isoDate={2}", skip, take, isoDate);
			try {
				var response = await _client.GetAsync(uri);
				if (response.IsSuccessStatusCode)
				{
					data = JsonConvert.DeserializeObject<System.Collections.Generic.List<DefibrillatorProxy>>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}
	}
}
