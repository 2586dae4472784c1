/*
 * Wraps the server's area endpoints. Each method builds a relative URI under api/areas, sends one
 * request through the HttpClient given to the constructor and turns the reply into a typed result.
 * Reads parse the JSON body into AreaProxy objects, Post reads back an integer, and Put and Delete
 * report only whether the status was a success. HTTP, network and parsing failures never escape:
 * the result falls back to null, 0 or false. The relative URIs work only if the client has a
 * BaseAddress, and any default headers on that instance, such as Authorization, go with every
 * call.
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
	public class AreasProxyService 
	{
		/// <summary>
		/// Stored as given and never disposed here, so its lifetime, base address and default
		/// headers belong to whoever created it.
		/// </summary>
		HttpClient _client;
		public AreasProxyService(HttpClient client) {
 		_client = client;
		}

		///<summary>
		/// Get all areas
		///</summary>
		/// <param name="">AreaProxy</param>
		public async Task<System.Collections.Generic.List<AreaProxy>> Get()
		{
			// Stays null unless a success status arrives and the body parses, so callers get null
			// both for an error status and for a thrown exception.
			var data = (System.Collections.Generic.List<AreaProxy>)null;
			var uri = "api/areas";
			try {
				// A relative URI on a client without BaseAddress makes GetAsync throw; the catch
				// absorbs it and the method returns null.
				var response = await _client.GetAsync(uri);
				if (response.IsSuccessStatusCode)
				{
					data = JsonConvert.DeserializeObject<System.Collections.Generic.List<AreaProxy>>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}

		///<summary>
		/// Find areas by date
		///</summary>
		/// <param name="isoDate"></param>
		/// <param name="">AreaProxy</param>
		public async Task<System.Collections.Generic.List<AreaProxy>> Get(System.String isoDate)
		{
			var data = (System.Collections.Generic.List<AreaProxy>)null;
			// isoDate is concatenated as given; a null value leaves the URI as api/areas?isoDate=
			// with an empty value.
			var uri = "api/areas?isoDate=" + isoDate;
			try {
				var response = await _client.GetAsync(uri);
				if (response.IsSuccessStatusCode)
				{
					// A 2xx reply whose body is not a JSON array of areas throws here, and the
					// result is again null.
					data = JsonConvert.DeserializeObject<System.Collections.Generic.List<AreaProxy>>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}

		///<summary>
		/// Find area by id
		///</summary>
		/// <param name="id"></param>
		/// <param name="">AreaProxy</param>
		public async Task<AreaProxy> Get(System.Int32 id)
		{
			var data = (AreaProxy)null;
			// For id 7 this yields api/areas/7.
			var uri = string.Format("api/areas/{0}", id);
			try {
				var response = await _client.GetAsync(uri);
				if (response.IsSuccessStatusCode)
				{
					data = JsonConvert.DeserializeObject<AreaProxy>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}

		///<summary>
		/// Get all areas for current user
		///</summary>
		/// <param name="onlyWithPolygon"></param>
		/// <param name="">System.Collections.Generic.List`1[AreaProxy]</param>
		public async Task<System.Collections.Generic.List<AreaProxy>> GetAllAreasForCurrentUser(System.Boolean onlyWithPolygon)
		{
			var data = (System.Collections.Generic.List<AreaProxy>)null;
			// A bool formats as True or False, so true gives
			// api/areas/getAllAreasForCurrentUser?onlyWithPolygon=True.
			var uri = "api/areas/getAllAreasForCurrentUser?" + string.Format("onlyWithPolygon={0}", onlyWithPolygon);
			try {
				var response = await _client.GetAsync(uri);
				if (response.IsSuccessStatusCode)
				{
					data = JsonConvert.DeserializeObject<System.Collections.Generic.List<AreaProxy>>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}

		///<summary>
		/// Adds a new area
		///</summary>
		/// <param name="area"></param>
		/// <param name="">System.Int32</param>
		public async Task<System.Int32> Post(AreaProxy area)
		{
			var uri = "api/areas";
			// Stays 0 on any failure, so a failed call cannot be told apart from a server that
			// answers 0.
			var data = default(System.Int32);
			try {
				var httpContent = new StringContent(JsonConvert.SerializeObject(area), System.Text.Encoding.UTF8, "application/json");
				var response = await _client.PostAsync(uri, @httpContent);
				if (response.IsSuccessStatusCode)
				{
					// On success the body must be a bare JSON number such as 42, which becomes the
					// return value.
					data = JsonConvert.DeserializeObject<System.Int32>(await response.Content.ReadAsStringAsync());
				}
			} catch (Exception e) {
			}
			return data;
		}

		///<summary>
		/// Adds a new area
		///</summary>
		/// <param name="area"></param>
		/// <param name="cancelToken"></param>
		/// <param name="">System.Int32</param>
		public async Task<System.Int32> Post(AreaProxy area, CancellationToken cancelToken)
		{
			var uri = "api/areas";
			var data = default(System.Int32);
			try {
				var httpContent = new StringContent(JsonConvert.SerializeObject(area), System.Text.Encoding.UTF8, "application/json");
				// The token is passed only to PostAsync; the body read below takes none. A
				// cancellation throws inside the try and is absorbed, so the caller gets 0 instead
				// of an exception.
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
		/// Updates an area
		///</summary>
		/// <param name="area"></param>
		/// <param name="">System.Boolean</param>
		public async Task<System.Boolean> Put(AreaUpdateProxy area)
		{
			var uri = "api/areas";
			try {
				var httpContent = new StringContent(JsonConvert.SerializeObject(area), System.Text.Encoding.UTF8, "application/json");
				// Only the status counts; the body of the reply is never read.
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
		/// Updates an area
		///</summary>
		/// <param name="area"></param>
		/// <param name="cancelToken"></param>
		/// <param name="">System.Boolean</param>
		public async Task<System.Boolean> Put(AreaUpdateProxy area, CancellationToken cancelToken)
		{
			var uri = "api/areas";
			try {
				var httpContent = new StringContent(JsonConvert.SerializeObject(area), System.Text.Encoding.UTF8, "application/json");
				var response = await _client.PutAsync(uri, @httpContent, cancelToken);
				if (response.IsSuccessStatusCode)
				{
					return true;
				}
			} catch (Exception e) {
			}
			return false;
		}

		///<summary>
		/// Deletes an area
		///</summary>
		/// <param name="id"></param>
		/// <param name="">System.Boolean</param>
		public async Task<System.Boolean> Delete(System.Int32 id)
		{
			// For id 7 this is api/areas/7, the same path the single Get reads.
			var uri = string.Format("api/areas/{0}", id);
			try {
				var response = await _client.DeleteAsync(uri);
				// Any success status returns true, whatever the body holds; an error status or an
				// exception returns false.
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
