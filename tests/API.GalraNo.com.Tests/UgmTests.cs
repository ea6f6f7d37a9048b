/*
 * Seeds user-group-meeting rows (sessions, sponsors, polls, attendees) through SQL and checks the
 * ugm endpoints. GUID-based company names and years keep each test's rows apart from others in the
 * same tables.
 */
using System;
using System.Linq;
using Xunit;

namespace API.GalraNo.com.Tests
{
    public class UgmTests
    {
        /// <summary>
        /// StartTime is the day plus the given time, and SQL sets EndTime one hour later.
        /// </summary>
        static void AddSession(string year, string company, string title, string day, string start)
        {
            Api.Sql("insert into Session (Year, Company, Title, SessionDate, StartTime, EndTime) values (@p0, @p1, @p2, @p3, @p4, @p4 + interval '1 hour')",
                year, company, title, DateTime.Parse(day), DateTime.Parse(day + " " + start));
        }

        [Theory]
        [InlineData("/api/ugm/sessions/2017/")]
        [InlineData("/api/ugm/reduced/sessions/2017/")]
        public void AgendaHasOneEntryPerConfiguredDateWithThatDaysSessions(string route)
        {
            var company = "Company " + Guid.NewGuid();
            AddSession("2017", company, "Late", "2017-08-21", "15:00");
            AddSession("2017", company, "Early", "2017-08-21", "09:00");
            AddSession("2017", company, "Closing", "2017-08-23", "11:00");
            // This row has year 2018 on a 2017 date, and the next one belongs to another company.
            // Neither may appear.
            AddSession("2018", company, "Next year", "2017-08-22", "11:00");
            AddSession("2017", "Other " + company, "Other company", "2017-08-22", "11:00");

            var agenda = Api.Get(route + Uri.EscapeDataString(company)).EnumerateArray().ToList();

            // All three dates appear even though 2017-08-22 has no matching session, so the days
            // come from configuration rather than from sessions.
            Assert.Equal(new[] { "2017-08-21T00:00:00", "2017-08-22T00:00:00", "2017-08-23T00:00:00" }, agenda.Select(a => a.GetProperty("dayDate").GetString()));
            // Sessions within a day are ordered by start time: 09:00 "Early" before 15:00 "Late".
            Assert.Equal(new[] { "Early", "Late" }, Api.Strings(agenda[0].GetProperty("sessions"), "title"));
            Assert.Empty(agenda[1].GetProperty("sessions").EnumerateArray());
            Assert.Equal(new[] { "Closing" }, Api.Strings(agenda[2].GetProperty("sessions"), "title"));
        }

        [Fact]
        public void YearRouteListsTheYearsGalranoSessions()
        {
            // A year value unique to this test, so only its two sessions can match.
            var year = "y" + Guid.NewGuid().ToString("N");
            AddSession(year, "Galrano", "Keynote", "2017-08-21", "09:00");
            AddSession(year, "Other", "Partner talk", "2017-08-21", "10:00");

            var sessions = Api.Get("/api/ugm/sessions/" + year);

            // Only the session of company "Galrano" is listed for the year.
            Assert.Equal(new[] { "Keynote" }, Api.Strings(sessions, "Title"));
            Assert.Equal("2017-08-21T09:00:00", sessions[0].GetProperty("Start").GetString());
            Assert.Equal("2017-08-21T10:00:00", sessions[0].GetProperty("End").GetString());
        }

        [Fact]
        public void CountIsTheNumberOf2016Sessions()
        {
            var before = Api.Get("/api/ugm/sessions/count").GetInt32();
            AddSession("2016", "Galrano", "Counted", "2016-08-21", "09:00");
            AddSession("2016", "Other", "Counted too", "2016-08-21", "10:00");
            AddSession("2017", "Galrano", "Not counted", "2017-08-21", "09:00");

            // Both 2016 sessions count whatever the company; the 2017 one does not.
            Assert.Equal(before + 2, Api.Get("/api/ugm/sessions/count").GetInt32());
        }

        [Fact]
        public void SponsorsAreListed()
        {
            var name = "Sponsor " + Guid.NewGuid();
            Api.Sql("insert into Sponsor (Name, Level) values (@p0, 'Gold')", name);

            Assert.Contains(name, Api.Strings(Api.Get("/api/ugm/sponsors"), "Name"));
        }

        [Fact]
        public void PollIsReturnedById()
        {
            var id = Api.Insert("insert into LivePolling (Question, Answers, Active) values ('Which day?', 'Mon|Tue', true) returning PollID");

            Assert.Equal("Which day?", Api.Get("/api/ugm/polls/" + id).GetProperty("Question").GetString());
        }

        [Fact]
        public void AuthIsTrueOnlyForAStoredAttendeeEmailAndNeedsAToken()
        {
            var email = Guid.NewGuid().ToString("N") + "@attendee.example";
            Api.Sql("insert into Attendee (FirstName, Email) values ('Ann', @p0)", email);
            var token = Api.Token();

            // A stored email gives true and an unknown one false. Both calls need the token, and
            // without it the same call answers 401.
            Assert.True(Api.Get("/api/ugm/auth?email=" + Uri.EscapeDataString(email), token).GetBoolean());
            Assert.False(Api.Get("/api/ugm/auth?email=other." + Uri.EscapeDataString(email), token).GetBoolean());
            Assert.Equal(401, (int)Api.Send(System.Net.Http.HttpMethod.Get, "/api/ugm/auth?email=" + Uri.EscapeDataString(email)).StatusCode);
        }
    }
}
