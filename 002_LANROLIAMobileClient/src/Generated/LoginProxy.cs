/*
 * Signs a user in by posting a password-grant form to the Token endpoint and returns a TokenProxy
 * holding either the access token or a classified error. On success the token is also set as a
 * Bearer Authorization header on the HttpClient passed in, so requests made through that same
 * instance afterwards carry it.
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
	public class LoginProxy 
	{
		HttpClient _client;
		public LoginProxy(HttpClient client) {
 		_client = client;
		}
		
		public async Task<TokenProxy> Login(UserCredentialProxy userCredential)
		{
			// Created before the try so the catch can attach an error, and the method returns this
			// object rather than null on every path.
			TokenProxy tokenProxy = new TokenProxy();
			try
			{
				var nvc = new List<KeyValuePair<string, string>>();

				nvc.Add(new KeyValuePair<string, string>("grant_type", "password"));
				nvc.Add(new KeyValuePair<string, string>("username", userCredential.Username));
				nvc.Add(new KeyValuePair<string, string>("password", userCredential.Password));

				// FormUrlEncodedContent turns the three pairs into an
				// application/x-www-form-urlencoded body.
				var content = new FormUrlEncodedContent(nvc);

				var response = await _client.PostAsync("Token", content);

                if (response.IsSuccessStatusCode)
                {
                    var obj = JsonConvert.DeserializeObject<JObject>(await response.Content.ReadAsStringAsync());

                    tokenProxy.AccessToken = (string) obj["access_token"];

                    _client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", tokenProxy.AccessToken);
                }
                else
                {
                    // Only these two exact, case-sensitive error_description texts map to specific
                    // error types. Any other text, including a missing one, falls through to
                    // UnknownError with the message built as error: description.
                    string loginErrorMsg = "The user name or password is incorrect.";
                    string emailErrorMsg = "Email is not confirmed";
                    // An empty or non-JSON error body makes this parse or the indexing below
                    // throw, and the catch then reports InternalError.
                    var obj = JsonConvert.DeserializeObject<JObject>(await response.Content.ReadAsStringAsync());

                    var error_description = (string) obj["error_description"];

                    if (loginErrorMsg.Equals(error_description))
                    {
                        tokenProxy.Error = new ServerErrorProxy()
                        {
                            Id = ServerErrorType.LoginIncorrect, 
                            Message = error_description
                        };
                    }
                    else if (emailErrorMsg.Equals(error_description))
                    {
                        tokenProxy.Error = new ServerErrorProxy()
                        {
                            Id = ServerErrorType.EmailNotConfirmed, 
                            Message = error_description
                        };
                    }
                    else
                    {
                        var error = (string) obj["error"];
                        tokenProxy.Error = new ServerErrorProxy()
                        {
                            Id = ServerErrorType.UnknownError, 
                            Message = error + ": " + error_description
                        };
                    }
                    
                }
                
            }
            catch (Exception e)
            {
                // Keeps an error that was already classified. Otherwise the exception message
                // becomes an InternalError, which also covers a null userCredential or an
                // unreachable server.
                if (tokenProxy.Error == null)
                {
                    tokenProxy.Error = new ServerErrorProxy()
                    {
                        Id = ServerErrorType.InternalError, 
                        Message = e.Message
                    };
                }
            }

			return tokenProxy;
		}
		
	}
}
