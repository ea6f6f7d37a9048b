/*
 * Shared helpers for tests that run against a live service and its PostgreSQL database. Base URLs
 * and the repository root come from environment variables, with local defaults. One HttpClient
 * serves every request. Send builds each call, Get and Post check the status and parse the JSON
 * body, Token gets an access token through the password grant, and Sql and Insert read or change
 * rows directly. The assembly attribute turns off parallel test runs, so tests that share the
 * service, the database and the log files run one after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace API.GalraNo.com.Tests
{
    /// <summary>
    /// The running service (scripts/stack.sh test starts it) and its database.
    /// </summary>
    public static class Api
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("GALRANO_URL") ?? "https://localhost:8443";
        public static readonly string HttpUrl = Environment.GetEnvironmentVariable("GALRANO_HTTP_URL") ?? "http://localhost:8080";
        /// <summary>
        /// With no variable set, this resolves five directories above the test process's working
        /// directory.
        /// </summary>
        public static readonly string Root = Environment.GetEnvironmentVariable("GALRANO_ROOT") ?? Path.GetFullPath("../../../../..");
        public static readonly string SharedDir = Environment.GetEnvironmentVariable("GALRANO_SHARED_DIR") ?? Path.Combine(Root, ".run");
        public const string ConnectionString = "Host=127.0.0.1;Port=54329;Database=galrano;Username=postgres";

        public static readonly HttpClient Client = new HttpClient(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => true
        });

        /// <summary>
        /// A baseUrl argument replaces Url, so a test can reach the plain HTTP endpoint through
        /// HttpUrl. A non-null json object is sent as a UTF-8 application/json body. A token
        /// becomes a Bearer Authorization header. The call is synchronous.
        /// </summary>
        public static HttpResponseMessage Send(HttpMethod method, string path, object json = null, string token = null, string baseUrl = null)
        {
            var request = new HttpRequestMessage(method, (baseUrl ?? Url) + path);
            if (json != null)
            {
                request.Content = new StringContent(JsonSerializer.Serialize(json), Encoding.UTF8, "application/json");
            }
            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            return Client.Send(request);
        }

        public static JsonElement Get(string path, string token = null)
        {
            var response = Send(HttpMethod.Get, path, token: token);
            // Get accepts only an exact 200, while Post below accepts any 2xx status and puts the
            // response text in the failure message.
            Assert.Equal(200, (int)response.StatusCode);
            return Json(response);
        }

        public static JsonElement Post(string path, object json)
        {
            var response = Send(HttpMethod.Post, path, json);
            Assert.True(response.IsSuccessStatusCode, response.ToString());
            return Json(response);
        }

        public static HttpResponseMessage PostForm(string path, IDictionary<string, string> form, string baseUrl = null)
        {
            // No status check is made here, so tests can look at error responses from /token. The
            // call blocks on Result.
            return Client.PostAsync((baseUrl ?? Url) + path, new FormUrlEncodedContent(form)).Result;
        }

        public static JsonElement Json(HttpResponseMessage response)
        {
            var text = response.Content.ReadAsStringAsync().Result;
            // An empty body gives a default JsonElement instead of a parse error. Clone copies the
            // root so it can be used on its own, apart from the parsed document.
            return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement.Clone();
        }

        public static string Token()
        {
            var response = PostForm("/token", new Dictionary<string, string>
            {
                { "grant_type", "password" }, { "username", "apiuser" }, { "password", "apipassword" }, { "client_id", "galrano-web" }
            });
            // If the response is an error body without access_token, GetProperty throws and the
            // calling test fails.
            return Json(response).GetProperty("access_token").GetString();
        }

        /// <summary>Runs SQL with @p0, @p1, ... parameters and returns the first column of the first row.</summary>
        public static object Sql(string sql, params object[] parameters)
        {
            using var connection = new NpgsqlConnection(ConnectionString);
            connection.Open();
            using var command = new NpgsqlCommand(sql, connection);
            for (var i = 0; i < parameters.Length; i++)
            {
                // Names follow the array index, so parameters[0] binds to @p0. A null argument is
                // sent as DBNull.
                command.Parameters.AddWithValue("p" + i, parameters[i] ?? DBNull.Value);
            }
            return command.ExecuteScalar();
        }

        public static int Insert(string sql, params object[] parameters)
        {
            // This expects SQL whose first column is a number, such as an INSERT with RETURNING.
            // If the query returns no row, Sql gives null and Convert.ToInt32 turns that into 0.
            return Convert.ToInt32(Sql(sql, parameters));
        }

        public static string[] Strings(JsonElement array, string property)
        {
            // ToString gives a string's own text without quotes and a number's raw text, so 5
            // becomes "5".
            return array.EnumerateArray().Select(e => e.GetProperty(property).ToString()).ToArray();
        }
    }
}
