/*
 * Checks the Media endpoints, which require a bearer token, and the error-log endpoint, reading
 * the stored rows back through SQL.
 */
using System;
using System.Net.Http;
using Xunit;

namespace API.GalraNo.com.Tests
{
    public class MediaAndErrorTests
    {
        [Fact]
        public void MediaNeedsValidBearerTokenAndReturnsRow()
        {
            var id = Api.Insert("insert into Media (Title, FileName, URL) values ('Logo', 'logo.png', '/media/logo.png') returning MediaId");

            Assert.Equal(401, (int)Api.Send(HttpMethod.Get, "/api/Media/" + id).StatusCode);
            // A valid token with one extra character appended must also be rejected.
            Assert.Equal(401, (int)Api.Send(HttpMethod.Get, "/api/Media/" + id, token: Api.Token() + "x").StatusCode);
            var media = Api.Get("/api/Media/" + id, Api.Token());
            Assert.Equal("logo.png", media.GetProperty("FileName").GetString());
        }

        [Fact]
        public void PostedMediaUpdatesTheRowOfTheBodysId()
        {
            var id = Api.Insert("insert into Media (Title, FileName) values ('Old', 'old.png') returning MediaId");

            // The route id is 0; the mediaId in the body selects the row to update.
            var response = Api.Send(HttpMethod.Post, "/api/Media/0", new { mediaId = id, title = "New", fileName = "new.png" }, Api.Token());

            Assert.Equal(204, (int)response.StatusCode);
            Assert.Equal("new.png", Api.Sql("select FileName from Media where MediaId = @p0", id));
        }

        [Fact]
        public void PostedErrorIsStoredWithServerTime()
        {
            var message = "failure " + Guid.NewGuid();

            var answer = Api.Post("/api/Error", new { appName = "web", errorMsg = message, errorID = 99, nG_ProfileID = 7 });

            Assert.Equal("Success", answer.GetString());
            var stored = (DateTime)Api.Sql("select ErrorDateTime from ErrorLog where ErrorMsg = @p0 and NG_ProfileID = 7", message);
            // The timestamp comes from the server, so it is only checked to fall within five
            // minutes of local time.
            Assert.InRange(stored, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
        }
    }
}
