/*
 * Reads news for a site in two ways: as a light NewsModel list selected by site name, or as full
 * News rows paged by site id and year. It also lists the years that have news. The single item
 * comes through the generic repository. The lists run SQL through IDbContext, and NewsModel's
 * property names match the selected columns so each row maps onto it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.core.Data;
using GalraNo.core.Domain.CMS;

namespace GalraNo.Services.CMS
{
    public class NewsModel
    {
        public int NewsID { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public string URL { get; set; }
        public DateTime Date { get; set; }
    }

    public interface INewsService
    {
        News GetNews(int newsId);
        List<NewsModel> GetNewsList(string site);
        IEnumerable<News> GetNewsList(int page, int pageSize, int siteId, int year);
        IEnumerable<string> GetYearList();
    }

    public class NewsService : INewsService
    {
        private readonly IRepository<News> _newsRepository;
        private readonly IDbContext _dbContext;

        public NewsService(IRepository<News> newsRepository, IDbContext dbContext)
        {
            _newsRepository = newsRepository;
            _dbContext = dbContext;
        }

        public News GetNews(int newsId)
        {
            return _newsRepository.GetById(newsId);
        }

        public List<NewsModel> GetNewsList(string site)
        {
            // The Site join filters on name, so an unknown name gives an empty list. Items with
            // the same Date come back with the higher NewsID first.
            return _dbContext.SqlQuery<NewsModel>("select n.NewsID, n.Title, n.Summary, n.URL, n.Date from News n join Site s on s.SiteID = n.SiteID "
                + "where s.Name = @site order by n.Date desc, n.NewsID desc", new { site }).ToList();
        }

        /// <summary>
        /// One page (counted from 1) of the site's news of the year, newest first.
        /// </summary>
        public IEnumerable<News> GetNewsList(int page, int pageSize, int siteId, int year)
        {
            // skip comes from the 1-based page: page 3 with pageSize 10 gives offset 20, which is
            // rows 21 to 30. page must be at least 1, because page 0 gives a negative offset,
            // which PostgreSQL refuses.
            return _dbContext.SqlQuery<News>("select * from News where SiteID = @siteId and extract(year from Date) = @year "
                + "order by Date desc, NewsID desc limit @pageSize offset @skip", new { siteId, year, pageSize, skip = (page - 1) * pageSize });
        }

        public IEnumerable<string> GetYearList()
        {
            // Covers the years of every site, returned as text. The cast through int keeps any
            // fractional part out of the text. The text sort matches numeric order for four-digit
            // years.
            return _dbContext.SqlQuery<string>("select distinct extract(year from Date)::int::text as year from News order by year desc");
        }
    }
}
