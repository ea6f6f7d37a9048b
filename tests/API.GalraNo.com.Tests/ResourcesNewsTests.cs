/*
 * Seeds resources, news and press releases through SQL and checks the endpoints that list them.
 * Each instance has its own marker M, placed in titles and URLs. Mine keeps only returned values
 * containing M, so rows from other tests are ignored. Row writes the date field into News.Date or
 * PressRelease.ReleaseDate, and puts the same date plus M in the title.
 */
using System;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace API.GalraNo.com.Tests
{
    public class ResourcesNewsTests
    {
        readonly string M = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Inserts one resource with title "T"+M and URL path+M, then one SiteResources link per
        /// site given. A repeated site adds a duplicate link.
        /// </summary>
        int Resource(string path, params int[] sites)
        {
            var id = Api.Insert("insert into Resources (Title, URL, PartNumber) values (@p0, @p1, 'PN') returning ResourceID", "T" + M, path + M);
            foreach (var site in sites) Api.Sql("insert into SiteResources (SiteID, ResourceID) values (@p0, @p1)", site, id);
            return id;
        }

        void Tag(int resource) => Api.Sql("with t as (insert into ResourceTags (TagName) values (@p1) returning TagID) "
            + "insert into ResourceTagsMapping select @p0, TagID from t", resource, "tag" + M);

        /// <summary>
        /// News keeps its date in Date, PressRelease in ReleaseDate. The id column is the table
        /// name plus "ID".
        /// </summary>
        int Row(string table, int site, string date) => Api.Insert($"insert into {table} (SiteID, Title, {(table == "News" ? "Date" : "ReleaseDate")}) "
            + $"values (@p0, @p1, @p2::timestamp) returning {table}ID", site, date + M, date);

        string[] Mine(JsonElement list, string property) => Api.Strings(list, property).Where(s => s.Contains(M)).ToArray();

        [Fact]
        public void ResourcesListHoldsEachEventsResourceOnceGalranoFirst()
        {
            Resource("/Events/a", 2, 1); Resource("/Events/b", 2); Resource("/Events/c", 1); Resource("/News/d", 1, 2);

            // Only /Events/ URLs are listed, so /News/d is dropped. Resources linked to site 1 (a,
            // c) come before the site-2-only b, and a appears once despite two links.
            Assert.Equal(new[] { "/Events/a", "/Events/c", "/Events/b" }.Select(u => u + M), Mine(Api.Get("/api/v1/Resources"), "url"));
        }

        [Fact]
        public void ThreeCopiesOfAResourceBecomeOne()
        {
            // Four links, three of them to site 1, still yield one entry.
            Resource("/Events/x", 1, 1, 1, 2);

            Assert.Single(Mine(Api.Get("/api/v1/Resources"), "url"));
        }

        [Fact]
        public void ResourcesSiteAnswersDistinctSiteIds()
        {
            var ids = new[] { Resource("/Events/a", 2, 1), Resource("/Events/b", 2) };

            Assert.Equal(new[] { 1, 2 }, Api.Post("/api/v1/Resources/Site", ids).EnumerateArray().Select(e => e.GetInt32()));
        }

        [Fact]
        public void ResourceDetailHasFieldsAndTagsAndUnknownIdIsEmpty()
        {
            var id = Resource("/Events/a", 1);
            Tag(id);

            var detail = Api.Get("/api/Resources/" + id);
            Assert.Equal("PN", detail.GetProperty("PartNumber").GetString());
            Assert.Equal("T" + M, detail.GetProperty("Title").GetString());
            Assert.Equal(new[] { "tag" + M }, Api.Strings(detail.GetProperty("Tags"), "TagName"));
            // int.MaxValue matches no row. The endpoint answers an object with ResourceID 0 and a
            // null Title rather than null.
            var empty = Api.Get("/api/Resources/2147483647");
            Assert.Equal(0, empty.GetProperty("ResourceID").GetInt32());
            Assert.Equal(JsonValueKind.Null, empty.GetProperty("Title").ValueKind);
        }

        [Fact]
        public void TagsForAResource()
        {
            var id = Resource("/Events/a", 1);
            Tag(id);

            Assert.Equal(new[] { "tag" + M }, Api.Strings(Api.Get($"/api/Resources/{id}/GetTagsForAResource"), "TagName"));
        }

        [Fact]
        public void NewsById()
        {
            var id = Row("News", 2, "1990-02-01");

            Assert.Equal("1990-02-01" + M, Api.Get("/api/News/" + id).GetProperty("Title").GetString());
        }

        [Fact]
        public void NewsListIsGalranosNewestFirst()
        {
            Row("News", 1, "1990-01-01"); Row("News", 1, "1990-03-01"); Row("News", 2, "1990-02-01");

            // Only site 1 rows are listed, newest first; the site 2 row is left out.
            Assert.Equal(new[] { "1990-03-01" + M, "1990-01-01" + M }, Mine(Api.Get("/api/v1/News"), "Title"));
        }

        [Fact]
        public void PressReleasesOfTheNamedSiteNewestFirstWithMedia()
        {
            var id = Row("PressRelease", 2, "1990-01-01"); Row("PressRelease", 2, "1990-03-01"); Row("PressRelease", 1, "1990-02-01");
            Api.Sql("with m as (insert into Media (URL) values (@p1) returning MediaId) update PressRelease set MediaId = (select MediaId from m) where PressReleaseID = @p0", id, "/m" + M);

            // The site named zaldalix returns the two site 2 rows, newest first, with the row's
            // media URL.
            var list = Api.Get("/api/PressRelease?site=zaldalix");
            Assert.Equal(new[] { "1990-03-01" + M, "1990-01-01" + M }, Mine(list, "title"));
            Assert.Contains("/m" + M, Api.Strings(list, "mediaURL"));
        }

        void AssertPaged(string table)
        {
            // y is one more than the table's latest year, and at least 3000. No earlier row can
            // then share year y.
            var y = Api.Insert($"select greatest(2999, max(extract(year from {(table == "News" ? "Date" : "ReleaseDate")}))::int) + 1 from {table}");
            // In year y, site 1 gets months 5, 3 and 1 and site 2 gets months 4 and 2. The row in
            // December of y-1 must not show up.
            foreach (var (site, month) in new[] { (1, 5), (1, 3), (1, 1), (2, 4), (2, 2) }) Row(table, site, $"{y}-0{month}-01");
            Row(table, 1, $"{y - 1}-12-01");

            string[] Page(int page) => Mine(Api.Post($"/api/v1/{table}/Paged", new { year = y, sites = new[] { 1, 2 }, page, pageSize = 2 }), "title");
            // Page 1 merges each site's first two rows (site 1: 5, 3; site 2: 4, 2) newest first.
            // Page 2 holds only site 1's month 1.
            Assert.Equal(new[] { 5, 4, 3, 2 }.Select(m => $"{y}-0{m}-01" + M), Page(1));
            Assert.Equal(new[] { $"{y}-01-01" + M }, Page(2));
        }

        [Fact]
        public void NewsPagedMergesEachSitesPageOfTheYear() => AssertPaged("News");

        [Fact]
        public void PressReleasePagedMergesEachSitesPageOfTheYear() => AssertPaged("PressRelease");

        void AssertYears(string table)
        {
            Row(table, 1, "1991-06-01"); Row(table, 2, "1991-07-01"); Row(table, 1, "1992-01-01");

            var years = Api.Get($"/api/v1/{table}/Years").EnumerateArray().Select(e => e.GetString());
            // Other rows add other years, so only 1991 and 1992 are compared: distinct, newest
            // first.
            Assert.Equal(new[] { "1992", "1991" }, years.Where(y => y == "1991" || y == "1992"));
        }

        [Fact]
        public void NewsYearsAreDistinctNewestFirst() => AssertYears("News");

        [Fact]
        public void PressReleaseYearsAreDistinctNewestFirst() => AssertYears("PressRelease");
    }
}
