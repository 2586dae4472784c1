/*
 * Typed HTTP wrappers for a JSON REST API, split into five service classes by route prefix:
 * account, alarm engagement, alarm region subscriptions, alarms and area assignments. Each class
 * keeps only the HttpClient handed to its constructor. Every method builds a relative "api/..."
 * URL, may serialize its argument to a UTF-8 JSON body with Newtonsoft.Json, sends one GET, POST,
 * PUT or DELETE, and maps the outcome to a plain value: bool, a deserialized object or list (null
 * on failure), or an int (0 on failure). Exceptions raised while sending or parsing are caught, so
 * transport errors, bad JSON, timeouts and cancellation all look the same to the caller as a
 * non-2xx status. Because the URLs are relative, the shared client must have a BaseAddress; apart
 * from that the classes hold no state, so calls need no particular order.
 */
namespace LANROLIA.MobileClient.Generated {
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Wraps the "api/account" routes. Nine commands (ChangePassword, Register, ConfirmationEmail,
    /// ForgotPassword, SetUserPassword, Update, UpdateUser, Disable, Enable) each come as a pair:
    /// one overload without a token and one that passes a CancellationToken to the request. Four
    /// parameterless GET queries return deserialized objects or a list.
    /// </summary>
    public class AccountProxyService {
        
        /// <summary>
        /// The one shared dependency for this class. Its BaseAddress resolves every relative route,
        /// and any default request headers set on it go out with every call made here.
        /// </summary>
        private System.Net.Http.HttpClient _client;

        /// <summary>
        /// Stores the reference without checking it. A null client does not fail here: it fails at
        /// the first call with a NullReferenceException inside the try, so that call returns false
        /// or null.
        /// </summary>
        public AccountProxyService(System.Net.Http.HttpClient client) {
            this._client = client;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> ChangePassword(ChangePasswordBindingModelProxy model) {
            // Relative route, resolved against the client's BaseAddress by standard URI rules. If
            // the base path does not end in a slash, its last segment is replaced: a base ending
            // in "/v1" loses "v1" instead of gaining "api" after it.
            string baseUrl_ = "api/account/changePassword";
            
            try {
                // Serializes the whole model as the request body. A null model is serialized as
                // the JSON text "null", so it is still posted rather than rejected here.
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // No token is passed, but the client's Timeout still applies. When the timeout
                // fires, the resulting TaskCanceledException is caught below and the method
                // returns false.
                var response_ = await _client.PostAsync(baseUrl_, content_);
                // Only the status code decides the result. Any error text the server puts in a
                // non-2xx body is never read, so the caller learns only that the call failed.
                if ((response_.IsSuccessStatusCode == false))
                    return false;

                // Reached only for a status from 200 to 299. That is the whole range
                // IsSuccessStatusCode accepts, so 204 No Content also counts as success.
                return true;
            }
            catch (Exception) {
                // Catches everything, including serialization and network errors, so this method
                // never throws and false is the only failure signal.
                return false;
            }
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> ChangePassword(ChangePasswordBindingModelProxy model, System.Threading.CancellationToken cancelToken) {
            // Same request as the overload above. The only difference is that the token is passed
            // into PostAsync.
            string baseUrl_ = "api/account/changePassword";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // If the token is cancelled, PostAsync throws OperationCanceledException, which
                // the catch turns into false. A caller that needs to tell cancellation apart from
                // a server refusal must check the token itself.
                var response_ = await _client.PostAsync(baseUrl_, content_, cancelToken);
                if ((response_.IsSuccessStatusCode == false))
                    return false;

                return true;
            }
            catch (Exception) {
                // Cancellation ends here too, so awaiting this task never yields a cancelled task.
                return false;
            }
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> Register(RegisterBindingModelProxy model) {
            // Posts the registration model. As with every bool command in this class, success
            // means only a 2xx status; nothing from the response body is returned.
            string baseUrl_ = "api/account/register";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // Sent without a token; only the client's Timeout bounds how long this await can
                // wait.
                var response_ = await _client.PostAsync(baseUrl_, content_);
                if ((response_.IsSuccessStatusCode == false))
                    return false;

                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> Register(RegisterBindingModelProxy model, System.Threading.CancellationToken cancelToken) {
            // Token overload of Register; it builds the same route and body.
            string baseUrl_ = "api/account/register";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // Cancellation through the token ends in the catch below and becomes false.
                var response_ = await _client.PostAsync(baseUrl_, content_, cancelToken);
                if ((response_.IsSuccessStatusCode == false))
                    return false;

                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> ConfirmationEmail(ConfirmationEmailBindingModelProxy model) {
            // Posts the email confirmation model to its own route. The result is again only
            // whether the status was 2xx.
            string baseUrl_ = "api/account/confirmationEmail";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // The response object is consulted only for its status.
                var response_ = await _client.PostAsync(baseUrl_, content_);
                if ((response_.IsSuccessStatusCode == false))
                    return false;

                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> ConfirmationEmail(ConfirmationEmailBindingModelProxy model, System.Threading.CancellationToken cancelToken) {
            // Token overload of ConfirmationEmail with the same route and body.
            string baseUrl_ = "api/account/confirmationEmail";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // A cancelled token or a timeout both end up as false through the catch.
                var response_ = await _client.PostAsync(baseUrl_, content_, cancelToken);
                if ((response_.IsSuccessStatusCode == false))
                    return false;

                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> ForgotPassword(ForgotPasswordBindingModelProxy model) {
            // Posts the forgot-password model; true means the server answered with a 2xx status,
            // nothing more.
            string baseUrl_ = "api/account/forgotPassword";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // No token here; compare the overload below for a cancellable call.
                var response_ = await _client.PostAsync(baseUrl_, content_);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> ForgotPassword(ForgotPasswordBindingModelProxy model, System.Threading.CancellationToken cancelToken) {
            // Token overload of ForgotPassword with the same route and body.
            string baseUrl_ = "api/account/forgotPassword";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // The token is passed into the request; its cancellation surfaces as false.
                var response_ = await _client.PostAsync(baseUrl_, content_, cancelToken);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> SetUserPassword(SetUserPasswordBindingModelProxy model) {
            // Posts the set-password model to its own route, separate from changePassword above,
            // and keeps the same status-only result.
            string baseUrl_ = "api/account/setUserPassword";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // Any exception from serialization or sending is caught below and turned into
                // false.
                var response_ = await _client.PostAsync(baseUrl_, content_);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> SetUserPassword(SetUserPasswordBindingModelProxy model, System.Threading.CancellationToken cancelToken) {
            // Token overload of SetUserPassword with the same route and body.
            string baseUrl_ = "api/account/setUserPassword";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // Cancelled or timed-out requests are reported as false, like any other failure.
                var response_ = await _client.PostAsync(baseUrl_, content_, cancelToken);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> Update(UpdateBindingModelProxy model) {
            // Posts an UpdateBindingModelProxy to "update", a different route from "updateUser"
            // below, which takes its own model type.
            string baseUrl_ = "api/account/update";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // Only the status of this POST is checked.
                var response_ = await _client.PostAsync(baseUrl_, content_);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> Update(UpdateBindingModelProxy model, System.Threading.CancellationToken cancelToken) {
            // Token overload of Update with the same route and body.
            string baseUrl_ = "api/account/update";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // Cancellation through the token is swallowed by the catch and reported as false.
                var response_ = await _client.PostAsync(baseUrl_, content_, cancelToken);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> UpdateUser(UpdateUserBindingModelProxy model) {
            // Posts an UpdateUserBindingModelProxy to "updateUser"; the result is true only for a
            // 2xx status.
            string baseUrl_ = "api/account/updateUser";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // Sent without a token; only the client's Timeout limits the wait.
                var response_ = await _client.PostAsync(baseUrl_, content_);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> UpdateUser(UpdateUserBindingModelProxy model, System.Threading.CancellationToken cancelToken) {
            // Token overload of UpdateUser with the same route and body.
            string baseUrl_ = "api/account/updateUser";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // The token reaches the request; cancellation ends as false.
                var response_ = await _client.PostAsync(baseUrl_, content_, cancelToken);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<InfoBindingModelProxy> Info() {
            // Starts as null and stays null unless a 2xx response is deserialized, so null stands
            // for every kind of failure.
            InfoBindingModelProxy data = null;

            string baseUrl_ = "api/account/info";
            
            try {
                // Plain GET with no body and no token.
                var response_ = await _client.GetAsync(baseUrl_);
                if (response_.IsSuccessStatusCode) {
                    // Reads the whole body as a string and then deserializes it. A 2xx body of
                    // "null" also yields null, and malformed JSON throws, is caught and yields
                    // null.
                    data = JsonConvert.DeserializeObject<InfoBindingModelProxy>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                // Same value as a non-2xx status, so callers cannot tell a network error from a
                // refusal.
                return null;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<UserInfoBindingModelProxy>> UserInfos() {
            // Null marks failure. A 2xx body of "[]" gives an empty list instead, which lets
            // callers tell "no entries" apart from "call failed".
            System.Collections.Generic.List<UserInfoBindingModelProxy> data = null;

            string baseUrl_ = "api/account/userInfos";
            
            try {
                var response_ = await _client.GetAsync(baseUrl_);
                if (response_.IsSuccessStatusCode) {
                    // Deserializes the whole JSON array into a new list; each element becomes a
                    // UserInfoBindingModelProxy.
                    data = JsonConvert.DeserializeObject<System.Collections.Generic.List<UserInfoBindingModelProxy>>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                // Any failure, including malformed JSON halfway through the array, returns null
                // rather than a partial list.
                return null;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> Disable(UserIdBindingModelProxy model) {
            // Disable and Enable below take the same UserIdBindingModelProxy and differ only in
            // route, so the same model object can be sent to either.
            string baseUrl_ = "api/account/disable";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // Only the status decides the result; the response body is not read.
                var response_ = await _client.PostAsync(baseUrl_, content_);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> Disable(UserIdBindingModelProxy model, System.Threading.CancellationToken cancelToken) {
            // Token overload of Disable with the same route and body.
            string baseUrl_ = "api/account/disable";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // Cancellation through the token is caught and reported as false.
                var response_ = await _client.PostAsync(baseUrl_, content_, cancelToken);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> Enable(UserIdBindingModelProxy model) {
            // Posts the same model type as Disable, to the "enable" route.
            string baseUrl_ = "api/account/enable";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // Success is a 2xx status; nothing else from the response is used.
                var response_ = await _client.PostAsync(baseUrl_, content_);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> Enable(UserIdBindingModelProxy model, System.Threading.CancellationToken cancelToken) {
            // Token overload of Enable with the same route and body.
            string baseUrl_ = "api/account/enable";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(model), System.Text.Encoding.UTF8, "application/json");

                // A cancelled token ends in the catch, so the result is false.
                var response_ = await _client.PostAsync(baseUrl_, content_, cancelToken);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<StatusDTOProxy> CheckStatus() {
            // Null unless a 2xx response deserializes into a StatusDTOProxy. There is no token
            // overload for this query.
            StatusDTOProxy data = null;

            string baseUrl_ = "api/account/checkStatus";
            
            try {
                // GET with no parameters; the only input is whatever the shared client sends by
                // default.
                var response_ = await _client.GetAsync(baseUrl_);
                if (response_.IsSuccessStatusCode) {
                    // A 2xx body that is not valid JSON for StatusDTOProxy throws, is caught below
                    // and gives null.
                    data = JsonConvert.DeserializeObject<StatusDTOProxy>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return null;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<MinimumClientVersionDTOProxy> GetMinimumClientVersion() {
            // Null on any failure, so callers must handle null before reading the version data.
            MinimumClientVersionDTOProxy data = null;

            string baseUrl_ = "api/account/getMinimumClientVersion";
            
            try {
                // Parameterless GET; only the client's Timeout bounds it.
                var response_ = await _client.GetAsync(baseUrl_);
                if (response_.IsSuccessStatusCode) {
                    // Deserializes the body into MinimumClientVersionDTOProxy. JSON members
                    // missing from the body keep the proxy's default values.
                    data = JsonConvert.DeserializeObject<MinimumClientVersionDTOProxy>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return null;
            }
            return data;
        }
    }

    /// <summary>
    /// Wraps the "api/alarmEngagement" routes: a GET by id, a POST that returns an int parsed from
    /// the body, and a PUT that returns bool. POST and PUT each also have a token overload.
    /// </summary>
    public class AlarmEngagementProxyService {
        
        /// <summary>
        /// Same role as in the other services: the only state, and the base for the relative
        /// routes.
        /// </summary>
        private System.Net.Http.HttpClient _client;

        public AlarmEngagementProxyService(System.Net.Http.HttpClient client) {
            this._client = client;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<AlarmEngagementProxy> Get(int id) {
            // Null unless a 2xx response is deserialized, so a missing engagement and a failed
            // call look the same.
            AlarmEngagementProxy data = null;

            // The "{id}" placeholder is filled in on the next line; the route is then resolved
            // against the client's BaseAddress.
            string baseUrl_ = "api/alarmEngagement/{id}";
            // An int's text holds only digits and possibly a minus sign, which EscapeDataString
            // leaves unchanged. Example: id 42 gives "api/alarmEngagement/42", and id -1 gives
            // "api/alarmEngagement/-1".
            baseUrl_ = baseUrl_.Replace("{id}", Uri.EscapeDataString(System.Convert.ToString(id)));
            
            try {
                var response_ = await _client.GetAsync(baseUrl_);
                if (response_.IsSuccessStatusCode) {
                    // Deserialization errors are caught below and give null.
                    data = JsonConvert.DeserializeObject<AlarmEngagementProxy>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return null;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<int> Post(AlarmEngagementProxy engagement) {
            // Posts to the collection route; no id is part of the URL.
            string baseUrl_ = "api/alarmEngagement";

            // 0 is the failure value. It stays 0 on a non-2xx status, and the catch also returns
            // 0.
            int data = 0;

            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(engagement), System.Text.Encoding.UTF8, "application/json");

                var response_ = await _client.PostAsync(baseUrl_, content_);
                if (response_.IsSuccessStatusCode) {
                    // The body must be a bare JSON number. Example: body "17" gives 17, while a
                    // body holding an object makes DeserializeObject throw, and the catch returns
                    // 0.
                    data = JsonConvert.DeserializeObject<int>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                // Catches serialization, transport and parse errors alike.
                return 0;
            }

            return data;
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<int> Post(AlarmEngagementProxy engagement, System.Threading.CancellationToken cancelToken) {
            string baseUrl_ = "api/alarmEngagement";
            // Same 0 failure value as the overload above.
            int data = 0;
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(engagement), System.Text.Encoding.UTF8, "application/json");

                // The token is passed to the request; cancelling it throws, and the catch returns
                // 0.
                var response_ = await _client.PostAsync(baseUrl_, content_, cancelToken);
                if (response_.IsSuccessStatusCode) {
                    data = JsonConvert.DeserializeObject<int>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                // Cancellation ends here as 0, the same value as any other failure.
                return 0;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> Put(AlarmEngagementUpdateProxy engagementUpdate) {
            // The PUT URL carries no id, so the serialized AlarmEngagementUpdateProxy is the only
            // thing sent to say what changes.
            string baseUrl_ = "api/alarmEngagement";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(engagementUpdate), System.Text.Encoding.UTF8, "application/json");

                // Only the status of this PUT decides the result.
                var response_ = await _client.PutAsync(baseUrl_, content_);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> Put(AlarmEngagementUpdateProxy engagementUpdate, System.Threading.CancellationToken cancelToken) {
            // Token overload of Put with the same route and body.
            string baseUrl_ = "api/alarmEngagement";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(engagementUpdate), System.Text.Encoding.UTF8, "application/json");

                // Cancellation through the token is caught and gives false.
                var response_ = await _client.PutAsync(baseUrl_, content_, cancelToken);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }
    }

    /// <summary>
    /// Wraps the "api/alarmRegionSubscriptions" routes: a GET of the list, a POST returning an int
    /// (with a token overload) and a DELETE by id whose bool comes from the response body.
    /// </summary>
    public class AlarmRegionSubscriptionsProxyService {
        
        /// <summary>
        /// Shared client; relative routes resolve against its BaseAddress.
        /// </summary>
        private System.Net.Http.HttpClient _client;

        public AlarmRegionSubscriptionsProxyService(System.Net.Http.HttpClient client) {
            this._client = client;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<AlarmRegionSubscriptionProxy>> Get() {
            // Null marks failure; an empty JSON array on success gives an empty list instead.
            System.Collections.Generic.List<AlarmRegionSubscriptionProxy> data = null;

            string baseUrl_ = "api/alarmRegionSubscriptions";
            
            try {
                var response_ = await _client.GetAsync(baseUrl_);
                if (response_.IsSuccessStatusCode) {
                    // Deserializes the whole array into a new list of
                    // AlarmRegionSubscriptionProxy.
                    data = JsonConvert.DeserializeObject<System.Collections.Generic.List<AlarmRegionSubscriptionProxy>>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return null;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<int> Post(AlarmRegionSubscriptionCreateProxy subscription) {
            // Posts an AlarmRegionSubscriptionCreateProxy, a separate type from the
            // AlarmRegionSubscriptionProxy items returned by Get.
            string baseUrl_ = "api/alarmRegionSubscriptions";

            // 0 is the failure value, returned both for a non-2xx status and from the catch.
            int data = 0;

            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(subscription), System.Text.Encoding.UTF8, "application/json");

                var response_ = await _client.PostAsync(baseUrl_, content_);
                if (response_.IsSuccessStatusCode ) {
                    // The int comes from the body, not the status. Example: a 2xx body of "5"
                    // gives 5.
                    data = JsonConvert.DeserializeObject<int>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return 0;
            }

            return data;
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<int> Post(AlarmRegionSubscriptionCreateProxy subscription, System.Threading.CancellationToken cancelToken) {
            // Token overload of Post with the same route, body and 0 failure value.
            string baseUrl_ = "api/alarmRegionSubscriptions";
            int data = 0;
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(subscription), System.Text.Encoding.UTF8, "application/json");

                // A cancelled token throws here, and the catch returns 0.
                var response_ = await _client.PostAsync(baseUrl_, content_, cancelToken);
                if (response_.IsSuccessStatusCode) {
                    data = JsonConvert.DeserializeObject<int>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return 0;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> Delete(int id) {
            // Same placeholder pattern as the id routes above; the id becomes a path segment.
            string baseUrl_ = "api/alarmRegionSubscriptions/{id}";
            // Digits and a possible minus sign come through EscapeDataString unchanged; id 9 gives
            // "api/alarmRegionSubscriptions/9".
            baseUrl_ = baseUrl_.Replace("{id}", Uri.EscapeDataString(System.Convert.ToString(id)));

            // Unlike most bool methods in this file, the result is read from the response body
            // rather than taken from the status alone.
            bool data = false;
            
            try {
                var response_ = await _client.DeleteAsync(baseUrl_);
                if (response_.IsSuccessStatusCode) {
                    // A 2xx body of "true" gives true, while a 2xx body of "false" gives false
                    // just as a refusal would. A body that is not a JSON boolean throws and is
                    // caught.
                    data = JsonConvert.DeserializeObject<bool>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                // Network, parse and other errors all return false here as well.
                return false;
            }

            return data;
        }
    }

    /// <summary>
    /// Wraps the "api/alarms" routes: list and single GETs in plain and "extended" forms, a GET by
    /// alarm id and validation key, POSTs returning an int, and PUTs returning bool. The
    /// unregistered-user variants use their own routes and proxy types. POST and PUT methods each
    /// have a token overload.
    /// </summary>
    public class AlarmsProxyService {

        /// <summary>
        /// Shared client and the only state of the class.
        /// </summary>
        private System.Net.Http.HttpClient _client;

        public AlarmsProxyService(System.Net.Http.HttpClient client) {
            this._client = client;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<AlarmProxy>> Get() {
            // Null on failure; an empty list when the server returns "[]".
            System.Collections.Generic.List<AlarmProxy> data = null;

            string baseUrl_ = "api/alarms";
            
            try {
                var response_ = await _client.GetAsync(baseUrl_);
                if (response_.IsSuccessStatusCode) {
                    // Items are deserialized as AlarmProxy. The extended queries below use
                    // AlarmDtoExProxy instead.
                    data = JsonConvert.DeserializeObject<System.Collections.Generic.List<AlarmProxy>>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return null;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<AlarmDtoExProxy>> GetAllExtended() {
            // Same list pattern as Get(), but on the "getAllExtended" route with AlarmDtoExProxy
            // items.
            System.Collections.Generic.List<AlarmDtoExProxy> data = null;

            string baseUrl_ = "api/alarms/getAllExtended";
            
            try {
                var response_ = await _client.GetAsync(baseUrl_);
                if (response_.IsSuccessStatusCode) {
                    // Any parse error is caught below and gives null rather than a partial list.
                    data = JsonConvert.DeserializeObject<System.Collections.Generic.List<AlarmDtoExProxy>>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return null;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<AlarmProxy> Get(int id) {
            // Overload chosen by its int argument; Get() above takes no argument and returns the
            // whole list.
            AlarmProxy data = null;

            string baseUrl_ = "api/alarms/{id}";
            // Example: id 8 gives "api/alarms/8".
            baseUrl_ = baseUrl_.Replace("{id}", Uri.EscapeDataString(System.Convert.ToString(id)));
            
            try {
                var response_ = await _client.GetAsync(baseUrl_);
                if (response_.IsSuccessStatusCode) {
                    // A non-2xx status skips this line, so data stays null.
                    data = JsonConvert.DeserializeObject<AlarmProxy>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return null;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<AlarmDtoExProxy> GetExtendedWithId(int id) {
            // Single-item counterpart of GetAllExtended; it returns null on any failure.
            AlarmDtoExProxy data = null;

            string baseUrl_ = "api/alarms/getExtendedWithId/{id}";
            // Unlike Get(int), the id follows a named action segment. Example: id 8 gives
            // "api/alarms/getExtendedWithId/8".
            baseUrl_ = baseUrl_.Replace("{id}", Uri.EscapeDataString(System.Convert.ToString(id)));
            
            try {
                var response_ = await _client.GetAsync(baseUrl_);
                if (response_.IsSuccessStatusCode) {
                    // Deserialized into AlarmDtoExProxy, the same type as the items in
                    // GetAllExtended.
                    data = JsonConvert.DeserializeObject<AlarmDtoExProxy>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return null;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<AlarmProxy> GetUnregisteredAlarm(int alarmId, string validationKey) {
            // Null unless a 2xx response is deserialized into an AlarmProxy.
            AlarmProxy data = null;

            // The URL is built before the try, so a null validationKey makes Uri.EscapeDataString
            // throw ArgumentNullException out of this method instead of producing null. Callers
            // must pass a non-null key.
            string baseUrl_ = "api/alarms/getUnregisteredAlarm?";
            baseUrl_ += "alarmId={0}&";
            baseUrl_ += "validationKey={1}";
            // "{0}" is replaced before "{1}". Since alarmId's text holds only digits and maybe a
            // minus sign, the first Replace cannot create a "{1}" for the second to rewrite.
            // Example: alarmId 15 gives
            // "api/alarms/getUnregisteredAlarm?alarmId=15&validationKey=" followed by
            // validationKey, escaped so that characters such as + / = & # reach the server as
            // they are.
            baseUrl_ = baseUrl_.Replace("{0}", alarmId.ToString()).Replace("{1}", Uri.EscapeDataString(validationKey));
            
            try {
                var response_ = await _client.GetAsync(baseUrl_);
                if (response_.IsSuccessStatusCode) {
                    // A non-2xx status, for example when the key does not match, leaves data null.
                    data = JsonConvert.DeserializeObject<AlarmProxy>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return null;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<int> Post(AlarmProxy alarm) {
            // Posts the alarm to the collection route; the int result is parsed from the body.
            string baseUrl_ = "api/alarms";

            // 0 is returned for a non-2xx status, for an unparsable body and from the catch.
            int data = 0;

            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(alarm), System.Text.Encoding.UTF8, "application/json");

                var response_ = await _client.PostAsync(baseUrl_, content_);
                if (response_.IsSuccessStatusCode) {
                    // The body must be a bare JSON integer such as "23"; anything else throws and
                    // ends as 0.
                    data = JsonConvert.DeserializeObject<int>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return 0;
            }

            return data;
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<int> Post(AlarmProxy alarm, System.Threading.CancellationToken cancelToken) {
            // Token overload of Post with the same route, body and 0 failure value.
            string baseUrl_ = "api/alarms";
            int data = 0;
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(alarm), System.Text.Encoding.UTF8, "application/json");

                // A cancelled token throws here and yields 0 through the catch.
                var response_ = await _client.PostAsync(baseUrl_, content_, cancelToken);
                if (response_.IsSuccessStatusCode) {
                    data = JsonConvert.DeserializeObject<int>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return 0;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<int> AddUnregisteredUserAlarm(AlarmUnregisteredProxy alarm) {
            // A separate route and proxy type for alarms posted through the unregistered-user
            // path; the result handling is the same as in Post.
            string baseUrl_ = "api/alarms/addUnregisteredUserAlarm";

            int data = 0;

            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(alarm), System.Text.Encoding.UTF8, "application/json");

                var response_ = await _client.PostAsync(baseUrl_, content_);
                if (response_.IsSuccessStatusCode) {
                    // Same bare-integer parse as Post; a 2xx body of "31" gives 31.
                    data = JsonConvert.DeserializeObject<int>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return 0;
            }

            return data;
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<int> AddUnregisteredUserAlarm(AlarmUnregisteredProxy alarm, System.Threading.CancellationToken cancelToken) {
            // Token overload of AddUnregisteredUserAlarm with the same route and body.
            string baseUrl_ = "api/alarms/addUnregisteredUserAlarm";
            int data = 0;
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(alarm), System.Text.Encoding.UTF8, "application/json");

                // Cancellation through the token ends as 0.
                var response_ = await _client.PostAsync(baseUrl_, content_, cancelToken);
                if (response_.IsSuccessStatusCode) {
                    data = JsonConvert.DeserializeObject<int>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return 0;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> Put(AlarmUpdateProxy alarm) {
            // PUT to the collection route with no id in the URL; only the serialized
            // AlarmUpdateProxy is sent.
            string baseUrl_ = "api/alarms";

            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(alarm), System.Text.Encoding.UTF8, "application/json");

                // Only the status of this PUT is checked.
                var response_ = await _client.PutAsync(baseUrl_, content_);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> Put(AlarmUpdateProxy alarm, System.Threading.CancellationToken cancelToken) {
            // Token overload of Put with the same route and body.
            string baseUrl_ = "api/alarms";

            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(alarm), System.Text.Encoding.UTF8, "application/json");

                // A cancelled token throws here, and the catch turns it into false.
                var response_ = await _client.PutAsync(baseUrl_, content_, cancelToken);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> UpdateUnregisteredUserAlarm(AlarmUpdateUnregisteredProxy alarm) {
            // PUT counterpart of AddUnregisteredUserAlarm, with its own route and
            // AlarmUpdateUnregisteredProxy body.
            string baseUrl_ = "api/alarms/updateUnregisteredUserAlarm";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(alarm), System.Text.Encoding.UTF8, "application/json");

                // Success is a 2xx status; the body is not read.
                var response_ = await _client.PutAsync(baseUrl_, content_);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> UpdateUnregisteredUserAlarm(AlarmUpdateUnregisteredProxy alarm, System.Threading.CancellationToken cancelToken) {
            // Token overload of UpdateUnregisteredUserAlarm with the same route and body.
            string baseUrl_ = "api/alarms/updateUnregisteredUserAlarm";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(alarm), System.Text.Encoding.UTF8, "application/json");

                // The token reaches the request; cancellation ends as false.
                var response_ = await _client.PutAsync(baseUrl_, content_, cancelToken);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }
    }

    /// <summary>
    /// Wraps the "api/areaAssignments" routes: GETs of the whole list or of one area, POST
    /// returning an int, PUT returning bool (both with token overloads), and a DELETE whose result
    /// depends only on the status.
    /// </summary>
    public class AreaAssignmentsProxyService {

        /// <summary>
        /// Shared client; every route below is relative to its BaseAddress.
        /// </summary>
        private System.Net.Http.HttpClient _client;

        public AreaAssignmentsProxyService(System.Net.Http.HttpClient client) {
            this._client = client;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<AreaAssignmentProxy>> Get() {
            // Parameterless overload: no query string, so the server chooses which assignments to
            // return.
            System.Collections.Generic.List<AreaAssignmentProxy> data = null;

            string baseUrl_ = "api/areaAssignments";
            
            try {
                var response_ = await _client.GetAsync(baseUrl_);
                if (response_.IsSuccessStatusCode) {
                    // Null on failure; an empty list on a 2xx "[]" body.
                    data = JsonConvert.DeserializeObject<System.Collections.Generic.List<AreaAssignmentProxy>>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return null;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<AreaAssignmentProxy>> Get(int areaId) {
            // Overload picked by the int argument; it filters through the query string instead of
            // a path segment.
            System.Collections.Generic.List<AreaAssignmentProxy> data = null;

            string baseUrl_ = "api/areaAssignments?";
            baseUrl_ += "areaId={0}";
            // Example: areaId 7 gives "api/areaAssignments?areaId=7"; escaping leaves an int's
            // digits and minus sign unchanged.
            baseUrl_ = baseUrl_.Replace("{0}", Uri.EscapeDataString(areaId.ToString()));
            
            try {
                var response_ = await _client.GetAsync(baseUrl_);
                if (response_.IsSuccessStatusCode) {
                    // Deserialized the same way as the parameterless Get; any error is caught and
                    // gives null.
                    data = JsonConvert.DeserializeObject<System.Collections.Generic.List<AreaAssignmentProxy>>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return null;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<int> Post(AreaAssignmentCreateProxy assignment) {
            // Posts an AreaAssignmentCreateProxy; the int result is read from the body.
            string baseUrl_ = "api/areaAssignments";

            // 0 is the failure value for a non-2xx status, a bad body or any exception.
            int data = 0;

            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(assignment), System.Text.Encoding.UTF8, "application/json");

                var response_ = await _client.PostAsync(baseUrl_, content_);
                if (response_.IsSuccessStatusCode) {
                    // A 2xx body of "12" gives 12; a body that is not a bare integer throws and
                    // ends as 0.
                    data = JsonConvert.DeserializeObject<int>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return 0;
            }

            return data;
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<int> Post(AreaAssignmentCreateProxy assignment, System.Threading.CancellationToken cancelToken) {
            // Token overload of Post with the same route, body and 0 failure value.
            string baseUrl_ = "api/areaAssignments";
            int data = 0;
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(assignment), System.Text.Encoding.UTF8, "application/json");

                // Cancelling the token throws here, and the catch returns 0.
                var response_ = await _client.PostAsync(baseUrl_, content_, cancelToken);
                if (response_.IsSuccessStatusCode) {
                    data = JsonConvert.DeserializeObject<int>(await response_.Content.ReadAsStringAsync());
                }
            }
            catch (Exception) {
                return 0;
            }
            return data;
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> Put(AreaAssignmentUpdateProxy area) {
            // PUT to the collection route with no id in the URL; the serialized
            // AreaAssignmentUpdateProxy is all that is sent.
            string baseUrl_ = "api/areaAssignments";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(area), System.Text.Encoding.UTF8, "application/json");

                // Only the status decides the result.
                var response_ = await _client.PutAsync(baseUrl_, content_);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <param name="cancelToken">A cancellation token provided by the containing scope. This allows the task to be canceled by external demand.</param>
        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> Put(AreaAssignmentUpdateProxy area, System.Threading.CancellationToken cancelToken) {
            // Token overload of Put with the same route and body.
            string baseUrl_ = "api/areaAssignments";
            
            try {
                var content_ = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(area), System.Text.Encoding.UTF8, "application/json");

                // Cancellation through the token is caught and gives false.
                var response_ = await _client.PutAsync(baseUrl_, content_, cancelToken);
                if ((response_.IsSuccessStatusCode == false))
                    return false;
                return true;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <returns>Success</returns>
        public async System.Threading.Tasks.Task<bool> Delete(int id, int areaId) {
            // Both the assignment id and its area id go into the URL, one as a path segment and
            // one in the query.
            string baseUrl_ = "api/areaAssignments/{id}?";
            baseUrl_ += "areaId={areaId}";
            // Example: id 3 of area 7 becomes "api/areaAssignments/3?areaId=7".
            baseUrl_ = baseUrl_.Replace("{id}", Uri.EscapeDataString(id.ToString())).Replace("{areaId}", Uri.EscapeDataString(areaId.ToString()));
            
            try {
                // Unlike Delete in AlarmRegionSubscriptionsProxyService, the response body is
                // never read; any 2xx status counts as success, including 204 with an empty body.
                var response_ = await _client.DeleteAsync(baseUrl_);
                if ((response_.IsSuccessStatusCode == false))
                    return false;

                return true;
            }
            catch(Exception) {
                // Network errors and a client without a usable BaseAddress both end here as false.
                return false;
            }
        }
    }
}
