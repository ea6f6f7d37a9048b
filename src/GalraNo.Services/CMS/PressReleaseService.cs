/*
 * Lists press releases joined with their media, so each row carries its image address in MediaURL.
 * Releases can be filtered by site name, or by site id, year and page. It also lists the years
 * that have releases. Every list query starts from the shared Select text, which ends in a space
 * so the appended clauses can follow it directly.
 */
using System;
using System.Collections.Generic;
using GalraNo.core.Data;

namespace GalraNo.Services.CMS
{
    /// <summary>
    /// A press release with the address of its image.
    /// </summary>
    public class PressReleaseMediaModel
    {
        public int PressReleaseID { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public string URL { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string MediaURL { get; set; }
    }

    public interface IPressReleaseService
    {
        IEnumerable<PressReleaseMediaModel> GetAllPressReleaseList(string site);
        IEnumerable<PressReleaseMediaModel> GetPressReleaseListBySite(int page, int pageSize, int siteId, int year);
        IEnumerable<string> GetYearList();
    }

    public class PressReleaseService : IPressReleaseService
    {
        /// <summary>
        /// The left join keeps releases with a null MediaId or with no matching Media row; their
        /// MediaURL is null. The alias MediaURL fills the model property of that name.
        /// </summary>
        private const string Select = "select p.PressReleaseID, p.Title, p.Summary, p.URL, p.ReleaseDate, m.URL as MediaURL "
            + "from PressRelease p left join Media m on m.MediaId = p.MediaId ";

        private readonly IDbContext _dbContext;

        public PressReleaseService(IDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public IEnumerable<PressReleaseMediaModel> GetAllPressReleaseList(string site)
        {
            // The Site join comes after the left join. An unknown site name gives no rows.
            return _dbContext.SqlQuery<PressReleaseMediaModel>(Select + "join Site s on s.SiteID = p.SiteID where s.Name = @site "
                + "order by p.ReleaseDate desc, p.PressReleaseID desc", new { site });
        }

        /// <summary>
        /// One page (counted from 1) of the site's press releases of the year, newest first.
        /// </summary>
        public IEnumerable<PressReleaseMediaModel> GetPressReleaseListBySite(int page, int pageSize, int siteId, int year)
        {
            // Page 2 with pageSize 5 gives offset 5, which is rows 6 to 10. page must be at least
            // 1, since PostgreSQL refuses a negative offset.
            return _dbContext.SqlQuery<PressReleaseMediaModel>(Select + "where p.SiteID = @siteId and extract(year from p.ReleaseDate) = @year "
                + "order by p.ReleaseDate desc, p.PressReleaseID desc limit @pageSize offset @skip", new { siteId, year, pageSize, skip = (page - 1) * pageSize });
        }

        public IEnumerable<string> GetYearList()
        {
            // Covers the release years of every site, as text, newest first.
            return _dbContext.SqlQuery<string>("select distinct extract(year from ReleaseDate)::int::text as year from PressRelease order by year desc");
        }
    }
}
