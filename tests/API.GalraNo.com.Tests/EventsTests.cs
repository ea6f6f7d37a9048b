/*
 * Seeds events straight into the database and checks how the event endpoints filter and order
 * them. The static fields insert six events once per class, all named after one GUID marker M. Ids
 * then narrows each returned list to that marker, so other rows in the database do not disturb the
 * expected order. The events use two types and two sites, with start and end days set relative to
 * today. Tests that need other data use a fresh marker of their own.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using Xunit;

namespace API.GalraNo.com.Tests
{
    public class EventsTests
    {
        /// <summary>
        /// EventType values stored by Ev and matched by the endpoints.
        /// </summary>
        const string W = "Webinar", T = "Trade Show";
        static readonly string M = Guid.NewGuid().ToString();
        /// <summary>
        /// The arguments are (site, start offset in days, end offset). A is on site 1 at +5, B on
        /// site 2 at +2, C on site 1 at +1, and D on site 1 runs from -10 to -2. S is a trade show
        /// on site 2 at +7, and U a trade show on site 1 at -20.
        /// </summary>
        static readonly int A = Ev(M, W, 1, 5, null), B = Ev(M, W, 2, 2, null), C = Ev(M, W, 1, 1, null),
            D = Ev(M, W, 1, -10, -2), S = Ev(M, T, 2, 7, null), U = Ev(M, T, 1, -20, null);

        /// <summary>
        /// An explicit static constructor makes the C# runtime run the field initializers above
        /// when the class is first used.
        /// </summary>
        static EventsTests() { }

        /// <summary>
        /// One statement inserts the event and its site link through two CTEs and returns the new
        /// EventID. The name is the marker plus the type, so Ids can filter by prefix.
        /// </summary>
        static int Ev(string marker, string type, int site, int start, int? end, bool enabled = true)
        {
            return Api.Insert("with e as (insert into Events (EventName, EventType, StartDate, EndDate, Enabled) values (@p0, @p1, @p2, @p3, @p4) returning EventID), "
                + "c as (insert into SiteEventsConfiguration (SiteId, EventID) select @p5, EventID from e) select EventID from e",
                marker + " " + type, type, DateTime.Today.AddDays(start), end == null ? null : DateTime.Today.AddDays(end.Value), enabled, site);
        }

        /// <summary>
        /// The prefix picks the casing: "eventName"/"eventID" by default, "EventName"/"EventID"
        /// with "Event". An empty marker keeps every item.
        /// </summary>
        static int[] Ids(JsonElement list, string marker, string prefix = "event")
        {
            return list.EnumerateArray().Where(e => e.GetProperty(prefix + "Name").GetString().StartsWith(marker))
                .Select(e => e.GetProperty(prefix + "ID").GetInt32()).ToArray();
        }

        [Fact]
        public void SiteIdsAreTheDistinctSitesOfTheEvents()
        {
            // A and C are both on site 1, giving [1]. Adding B (site 2) and unknown id 0 gives [1,
            // 2], so duplicates collapse and 0 adds nothing.
            Assert.Equal(new[] { 1 }, Api.Post("/api/v1/Events/Site", new[] { A, C }).EnumerateArray().Select(e => e.GetInt32()));
            Assert.Equal(new[] { 1, 2 }, Api.Post("/api/v1/Events/Site", new[] { A, B, C, 0 }).EnumerateArray().Select(e => e.GetInt32()));
        }

        [Fact]
        public void UpcomingWebinarsAreSoonestFirstUpToCount()
        {
            var all = Api.Get("/api/v1/Events/UpcomingWebinars/100000");
            // C (+1), B (+2), A (+5): soonest first across both sites. D is over and the trade
            // shows are excluded.
            Assert.Equal(new[] { C, B, A }, Ids(all, M));
            // A count of 2 returns the first two items of the full list.
            Assert.Equal(Ids(all, "").Take(2), Ids(Api.Get("/api/v1/Events/UpcomingWebinars/2"), ""));
        }

        [Fact]
        public void WebinarsAreSite1sThenSite2sCurrentOnes()
        {
            // Site 1's C (+1) and A (+5) by start, then site 2's B.
            Assert.Equal(new[] { C, A, B }, Ids(Api.Get("/api/v1/Events/Webinars"), M));
        }

        [Fact]
        public void TradeShowsAreCurrentOnesOfAllSites()
        {
            // U is over, so only S remains.
            Assert.Equal(new[] { S }, Ids(Api.Get("/api/v1/Events/TradeShows"), M));
        }

        [Fact]
        public void ArchivedAreOverEventsLatestFirst()
        {
            // D (ended -2) comes before U (started -20), and both event types are archived.
            Assert.Equal(new[] { D, U }, Ids(Api.Get("/api/v1/Events/ArchivedWebinars"), M));
        }

        [Fact]
        public void EventsHoldsTheThreeLists()
        {
            var all = Api.Get("/api/v1/Events");
            Assert.Equal(new[] { C, A, B }, Ids(all.GetProperty("webinars"), M));
            Assert.Equal(new[] { S }, Ids(all.GetProperty("tradeShows"), M));
            Assert.Equal(new[] { D, U }, Ids(all.GetProperty("archivedEvents"), M));
        }

        [Fact]
        public void EventByIdOrNullForUnknownId()
        {
            Assert.Equal(M + " " + W, Api.Get("/api/Events/" + A).GetProperty("EventName").GetString());
            // Unknown id 0 gives a JSON null body.
            Assert.Equal(JsonValueKind.Null, Api.Get("/api/Events/0").ValueKind);
        }

        [Fact]
        public void PostedEventIsStoredDisabledOnSite1()
        {
            var name = Guid.NewGuid().ToString();

            var response = Api.Send(HttpMethod.Post, "/api/Events", new { eventName = name, eventType = W, startDate = DateTime.Today });

            Assert.Equal(204, (int)response.StatusCode);
            Assert.Equal("false 1", Api.Sql("select e.Enabled || ' ' || c.SiteId from Events e join SiteEventsConfiguration c using (EventID) where EventName = @p0", name));
        }

        [Fact]
        public void PutUpdatesTheStoredEvent()
        {
            var id = Ev(Guid.NewGuid().ToString(), W, 2, 1, null);
            // FooterImageRefID is set outside the PUT body so the test can check that the PUT
            // keeps it.
            Api.Sql("update Events set FooterImageRefID = 7 where EventID = @p0", id);
            var name = Guid.NewGuid().ToString();

            var response = Api.Send(HttpMethod.Put, "/api/Events/" + id, new { eventName = name, eventType = T, location = "Oslo", startDate = DateTime.Today.AddDays(3) });

            Assert.Equal(204, (int)response.StatusCode);
            // Expected: new name, type and location, Enabled false ("f"), the new start date, and
            // the footer id 7 still in place.
            Assert.Equal(name + " Trade Show Oslo f " + DateTime.Today.AddDays(3).ToString("yyyy-MM-dd") + " 7",
                Api.Sql("select concat_ws(' ', EventName, EventType, Location, Enabled, StartDate::date, FooterImageRefID) from Events where EventID = @p0", id));
        }

        [Fact]
        public void SiteEventsAreAllOfTheSite()
        {
            // Site 1's full list holds past events and trade shows, ordered by start: U (-20), D
            // (-10), C (+1), A (+5).
            Assert.Equal(new[] { U, D, C, A }, Ids(Api.Get("/api/Site/1/Events"), M, "Event"));
        }

        [Fact]
        public void UpcomingEnabledEventsOfSiteAreItsCurrentOnes()
        {
            // Site 2's current events by start: B (+2), S (+7).
            Assert.Equal(new[] { B, S }, Ids(Api.Get("/api/Site/2/UpcomingEnabledEvents"), M, "Event"));
        }

        [Fact]
        public void TagsAreTheNamesOfTheEventsTags()
        {
            // Tags are inserted as "z…" then "a…"; the endpoint must return them alphabetically.
            Api.Sql("with t as (insert into ResourceTags (TagName) values (@p0), (@p1) returning TagID) insert into EventTags select @p2, TagID from t", "z" + M, "a" + M, A);

            Assert.Equal(new[] { "a" + M, "z" + M }, Api.Get("/api/v1/Events/Tags/" + A).EnumerateArray().Select(e => e.GetString()));
        }

        [Fact]
        public void CurrentUntilEndDateOrElseStartDateIsOver()
        {
            var m = Guid.NewGuid().ToString();
            // An event stays current while its end date, or its start date if it has no end, is
            // today or later. endsToday and startsToday are current; the other two are archived.
            int endsToday = Ev(m, W, 2, -3, 0), startsToday = Ev(m, W, 2, 0, null), startedYesterday = Ev(m, W, 2, -1, null), endedYesterday = Ev(m, W, 2, -5, -1);

            Assert.Equal(new[] { endsToday, startsToday }, Ids(Api.Get("/api/v1/Events/Webinars"), m));
            Assert.Equal(new[] { endsToday, startsToday }, Ids(Api.Get("/api/v1/Events/UpcomingWebinars/100000"), m));
            Assert.Equal(new[] { endsToday, startsToday }, Ids(Api.Get("/api/Site/2/UpcomingEnabledEvents"), m, "Event"));
            Assert.Equal(new[] { startedYesterday, endedYesterday }, Ids(Api.Get("/api/v1/Events/ArchivedWebinars"), m));
        }

        [Fact]
        public void DisabledEventsOnlyInTheSitesFullList()
        {
            var m = Guid.NewGuid().ToString();
            // All three are stored with Enabled false: a webinar at +1, a trade show at +2 and a
            // webinar at -2.
            int webinar = Ev(m, W, 1, 1, null, false), show = Ev(m, T, 1, 2, null, false), over = Ev(m, W, 1, -2, null, false);

            foreach (var path in new[] { "Webinars", "UpcomingWebinars/100000", "TradeShows", "ArchivedWebinars" })
            {
                Assert.Empty(Ids(Api.Get("/api/v1/Events/" + path), m));
            }
            Assert.Empty(Ids(Api.Get("/api/Site/1/UpcomingEnabledEvents"), m, "Event"));
            // The site's full list still shows disabled events, ordered by start: -2, +1, +2.
            Assert.Equal(new[] { over, webinar, show }, Ids(Api.Get("/api/Site/1/Events"), m, "Event"));
        }
    }
}
