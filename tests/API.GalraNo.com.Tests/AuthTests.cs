/*
 * Tests of the live service's /token endpoint, refresh tokens, CORS headers and error logging.
 * Each test sends real requests through Api and checks status codes, headers and the OAuth error
 * codes in the JSON bodies.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Xunit;

namespace API.GalraNo.com.Tests
{
    public class AuthTests
    {
        /// <summary>
        /// With its defaults this builds a valid password grant. Each named argument swaps in one
        /// wrong field to produce one failing case.
        /// </summary>
        static Dictionary<string, string> PasswordForm(string clientId = "galrano-web", string password = "apipassword")
        {
            return new Dictionary<string, string>
            {
                { "grant_type", "password" }, { "username", "apiuser" }, { "password", password }, { "client_id", clientId }
            };
        }

        [Fact]
        public void PasswordGrantIssuesBearerTokenWithTicketProperties()
        {
            var response = Api.PostForm("/token", PasswordForm());
            var body = Api.Json(response);

            Assert.Equal(200, (int)response.StatusCode);
            // The request has no Origin header, and the service answers with the wildcard.
            Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
            Assert.Equal("bearer", body.GetProperty("token_type").GetString());
            // 1800 seconds is a 30-minute lifetime. The lower bound allows a few seconds to pass
            // between issuing the token and computing expires_in.
            Assert.InRange(body.GetProperty("expires_in").GetInt32(), 1790, 1800);
            // These two fields are ticket properties that the service adds to the token response
            // body.
            Assert.Equal("galrano-web", body.GetProperty("as:client_id").GetString());
            Assert.Equal("apiuser", body.GetProperty("userName").GetString());
        }

        [Fact]
        public void TokenIsRefusedForWrongClientWrongPasswordAndPlainHttp()
        {
            Assert.Equal("invalid_clientId", Api.Json(Api.PostForm("/token", PasswordForm(clientId: "other"))).GetProperty("error").GetString());
            Assert.Equal("invalid_grant", Api.Json(Api.PostForm("/token", PasswordForm(password: "wrong"))).GetProperty("error").GetString());

            var overHttp = Api.PostForm("/token", PasswordForm(), Api.HttpUrl);
            // Over plain HTTP, /token is not found at all, instead of returning an OAuth error.
            Assert.Equal(404, (int)overHttp.StatusCode);
        }

        [Fact]
        public void RefreshTokenYieldsAccessTokenForItsClientOnly()
        {
            var refreshToken = Api.Json(Api.PostForm("/token", PasswordForm())).GetProperty("refresh_token").GetString();
            var form = new Dictionary<string, string> { { "grant_type", "refresh_token" }, { "refresh_token", refreshToken }, { "client_id", "galrano-web" } };

            var refreshed = Api.Json(Api.PostForm("/token", form));
            // The access token from the refresh must be accepted by a protected call.
            Assert.Equal(200, (int)Api.Send(HttpMethod.Get, "/api/Media/0", token: refreshed.GetProperty("access_token").GetString()).StatusCode);

            form["client_id"] = "other";
            // The refresh token is bound to the client that got it, so another client id is
            // refused.
            Assert.Equal("invalid_clientId", Api.Json(Api.PostForm("/token", form)).GetProperty("error").GetString());
            form["client_id"] = "galrano-web";
            form["refresh_token"] = refreshed.GetProperty("access_token").GetString();
            // An access token given as refresh_token must be refused as invalid_grant.
            Assert.Equal("invalid_grant", Api.Json(Api.PostForm("/token", form)).GetProperty("error").GetString());
        }

        [Fact]
        public void CrossOriginRequestsAndPreflightsAreAllowed()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, Api.Url + "/api/ugm/sessions/count");
            request.Headers.Add("Origin", "https://www.example");
            // When the request has an Origin header, its value is echoed back instead of the
            // wildcard.
            Assert.Equal("https://www.example", Api.Client.Send(request).Headers.GetValues("Access-Control-Allow-Origin").Single());

            var preflight = new HttpRequestMessage(HttpMethod.Options, Api.Url + "/api/Media/1");
            preflight.Headers.Add("Origin", "https://www.example");
            preflight.Headers.Add("Access-Control-Request-Method", "POST");
            var answer = Api.Client.Send(preflight);
            Assert.Equal(200, (int)answer.StatusCode);
            // The preflight answers with exactly the method that was asked for.
            Assert.Equal("POST", answer.Headers.GetValues("Access-Control-Allow-Methods").Single());
        }

        [Fact]
        public void UnhandledActionErrorIsAppendedToErrorLog()
        {
            var log = Path.Combine(Api.Root, "src/App_Data/Logs/errors.txt");
            // The length before the call is recorded so that only text added by this request is
            // searched. A missing file counts as 0.
            var before = File.Exists(log) ? new FileInfo(log).Length : 0;

            // The action for id -1 must fail with a NullReferenceException. The test depends on
            // that exception reaching both the 500 response and the log.
            var response = Api.Send(HttpMethod.Put, "/api/Events/-1", new { eventName = "none", startDate = "2030-01-01" });

            Assert.Equal(500, (int)response.StatusCode);
            Assert.Contains("NullReferenceException", File.ReadAllText(log).Substring((int)before));
        }
    }
}
