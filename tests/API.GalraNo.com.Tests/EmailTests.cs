/*
 * Drives the API's mail-sending endpoints over HTTP and checks the messages that land as .eml
 * files in the shared mail directory. Each test instance records its start time and a short random
 * id. Mails reads only files written since that start and decodes their encoded parts. Mail then
 * picks the newest message holding a marker built from the id, so one test does not pick up
 * another test's mail. Sent checks the envelope, the subject and a body fragment of a message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace API.GalraNo.com.Tests
{
    public class EmailTests
    {
        /// <summary>
        /// Suffix every attachment name must end with: an underscore, six dash-separated two-digit
        /// groups, then ".csv". The DevPortal test expects it to differ between two sends made more
        /// than a second apart.
        /// </summary>
        const string Stamp = @"_\d\d-\d\d-\d\d-\d\d-\d\d-\d\d\.csv";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test filters mail by its own start
        /// time.
        /// </summary>
        readonly DateTime _since = DateTime.UtcNow;
        /// <summary>
        /// First 8 hex characters of a GUID, put into markers so a test finds its own messages.
        /// </summary>
        readonly string _id = Guid.NewGuid().ToString("N").Substring(0, 8);

        // The sink's messages since the test began, newest first, base64 and quoted-printable parts decoded.
        string[] Mails()
        {
            // Files are kept by write time and ordered newest first, so Mail returns the latest
            // match.
            return new DirectoryInfo(Path.Combine(Api.SharedDir, "mail")).GetFiles("*.eml")
                .Where(f => f.LastWriteTimeUtc >= _since).OrderByDescending(f => f.LastWriteTimeUtc)
                .Select(f => Decode(File.ReadAllText(f.FullName))).ToArray();
        }

        /// <summary>
        /// Fails the test, naming the marker, when no message since the test began contains it.
        /// </summary>
        string Mail(string marker)
        {
            var mail = Mails().FirstOrDefault(m => m.Contains(marker));
            Assert.True(mail != null, "no mail with " + marker);
            return mail;
        }

        static string Decode(string raw)
        {
            // After CRLF is normalized to LF, the text is split at blank lines. Each chunk after
            // the first is a body whose encoding is read from the chunk before it.
            var c = raw.Replace("\r\n", "\n").Split("\n\n");
            // The loop walks backwards, so each header test on c[i - 1] runs before that chunk
            // could itself be decoded. Chunk 0, the top headers, is never decoded.
            for (var i = c.Length - 1; i > 0; i--)
            {
                if (Regex.IsMatch(c[i - 1], "encoding: base64", RegexOptions.IgnoreCase))
                    c[i] = Encoding.UTF8.GetString(Convert.FromBase64String(c[i]));
                else if (Regex.IsMatch(c[i - 1], "encoding: quoted-printable", RegexOptions.IgnoreCase))
                    c[i] = Regex.Replace(Regex.Replace(c[i], "=\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString());
            }
            return string.Join("\n\n", c);
        }

        /// <summary>
        /// The "\n" after each header value forces an exact full value, so "To: a" does not match a
        /// line that reads "To: a, b". The body only has to appear somewhere.
        /// </summary>
        static void Sent(string mail, string to, string subject, string body)
        {
            Assert.Contains("X-Envelope-From: webteam@mail.example\n", mail);
            Assert.Contains("X-Envelope-To: " + to + "\n", mail);
            Assert.Contains("Subject: " + subject + "\n", mail);
            Assert.Contains(body, mail);
        }

        [Fact]
        public void SessionPresenterFormMailsBothReviewers()
        {
            Api.Post("/api/v1/sessionpresenterform", new { names = "Ann " + _id, email = "ann@x.example", company = "Co", title = "Talk", objectives = "O", description = "D" });

            var mail = Mail("Ann " + _id);
            // Both reviewer addresses are expected on one envelope line, joined by ", ".
            Sent(mail, "presenter-review@mail.example, events-team@mail.example", "Session Presenter Submission", "Session Title: Talk");
            Assert.Contains("From: \"GalraNo Web Team\" <webteam@mail.example>", mail);
        }

        [Fact]
        public void EmailTestSendsOnlyWithTheCodesPassword()
        {
            // A wrong password still gets a success status but must send nothing.
            Assert.True(Api.Send(HttpMethod.Post, "/api/v1/emailtest?pass=wrong").IsSuccessStatusCode);
            Assert.DoesNotContain(Mails(), m => m.Contains("Subject: test\n"));

            Assert.True(Api.Send(HttpMethod.Post, "/api/v1/emailtest?pass=YOUR_TEST_PASSWORD").IsSuccessStatusCode);
            // Single: exactly one "test" message may exist after the right password.
            Sent(Assert.Single(Mails(), m => m.Contains("Subject: test\n")), "presenter-review@mail.example", "test", "test");
        }

        [Fact]
        public void MeetingInviteCarriesCalendarEventAndNeedsAToken()
        {
            var invite = new { subject = "Meet " + _id, body = "Agenda", recipients = "bob@x.example,cy@x.example", location = "Hall B", chosenStart = "2030-03-05T14:00:00Z", chosenEnd = "2030-03-05T15:30:00Z" };
            // Without a bearer token the endpoint answers 401 and no mail at all is written.
            Assert.Equal(401, (int)Api.Send(HttpMethod.Post, "/api/v1/himmsformemail", invite).StatusCode);
            Assert.Empty(Mails());
            Api.Send(HttpMethod.Post, "/api/v1/himmsformemail", invite, Api.Token());

            var mail = Mail("Subject: Meet " + _id);
            Sent(mail, "bob@x.example, cy@x.example", "Meet " + _id, "content-type: text/calendar; method=REQUEST");
            // The start "2030-03-05T14:00:00Z" must appear as DTSTART:20300305T140000Z. Each
            // attendee line carries RSVP=TRUE.
            foreach (var line in new[] { "DTSTART:20300305T140000Z", "DTEND:20300305T153000Z", "LOCATION:Hall B", "SUMMARY:Meet " + _id, "ORGANIZER:MAILTO:webteam@mail.example", "RSVP=TRUE:mailto:bob@x.example" })
                Assert.Contains(line, mail);
        }

        [Fact]
        public void DevPortalAttachesFormAsCsvNamedByCompany()
        {
            // The company "Acme, Inc. <id>" gives the name part "acme-inc-<id>". In the CSV body
            // its value is quoted because it contains a comma.
            Assert.Equal("success", Api.Post("/api/v1/devportal", new { CompanyName = "Acme, Inc. " + _id, FirstName = "Ann", Email = _id + "@x.example" }).GetString());
            var mail = Mail("Email," + _id + "@x.example");
            Sent(mail, "api-program-test@mail.example", "API developer program application", "A new API developer program application is attached.");
            Assert.Matches("filename=api_onboarding_acme-inc-" + _id + Stamp, mail);
            Assert.Contains("CompanyName,\"Acme, Inc. " + _id + "\"\n", mail);
            Assert.Contains("FirstName,Ann\n", mail);

            // Without CompanyName the file name falls back to "api_onboarding_info".
            Api.Post("/api/v1/devportal", new { FirstName = "NoCo" + _id });
            Assert.Matches("filename=api_onboarding_info" + Stamp, Mail("FirstName,NoCo" + _id));

            // Waits over a second so the stamp of the next send can differ from the first.
            Thread.Sleep(1100);
            Api.Send(HttpMethod.Post, "/api/v1/devportal", new { FirstName = "Remote" + _id }, baseUrl: Api.Url.Replace("localhost", "127.0.0.1"));
            var remote = Mail("FirstName,Remote" + _id);
            Assert.Contains("X-Envelope-To: api-program@mail.example, partners@mail.example\n", remote);
            Assert.NotEqual(Regex.Match(mail, Stamp).Value, Regex.Match(remote, Stamp).Value);
        }

        [Fact]
        public void FormFailureIsAServerErrorWithoutDetails()
        {
            // An empty POST makes both form endpoints fail. The response must carry no " at "
            // text, such as stack frames.
            foreach (var path in new[] { "/api/v1/devportal", "/api/marketplace/testimonial" })
            {
                var response = Api.Send(HttpMethod.Post, path);
                Assert.Equal(500, (int)response.StatusCode);
                Assert.DoesNotContain(" at ", response.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void TestimonialAttachesFieldsWithoutScFields()
        {
            // scAction and scController are posted as form fields and must not appear in the
            // attached CSV.
            var response = Api.PostForm("/api/marketplace/testimonial", new Dictionary<string, string>
            {
                { "AppName", "My App " + _id }, { "Quote", "great, really" }, { "scAction", "a" }, { "scController", "b" }
            });

            Assert.Equal("success", Api.Json(response).GetString());
            var mail = Mail("AppName,My App " + _id);
            Sent(mail, "marketplace-test@mail.example", "Marketplace testimonial for My App " + _id, "A new marketplace testimonial is attached.");
            Assert.Matches("filename=marketplace_my-app-" + _id + Stamp, mail);
            Assert.Contains("Quote,\"great, really\"\n", mail);
            Assert.DoesNotContain("scAction", mail);
            Assert.DoesNotContain("scController", mail);
        }
    }
}
