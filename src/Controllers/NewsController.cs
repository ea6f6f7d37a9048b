/*
 * Serves news items through INewsService, which each controller instance resolves from its own
 * dependency scope in the constructor and releases in Dispose. Single items are looked up by id,
 * the plain list is for the galrano site, and paged requests merge results from several sites.
 */
using GalraNo.Data;
using GalraNo.Services.CMS;
using GalraNo.core.Domain.CMS;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Dependencies;
using System.Web.Http.Results;
using API.GalraNo.com.Helper;
using API.GalraNo.com.Models;

namespace API.GalraNo.com.Controllers
{
    public class NewsController : ApiController
    {
        readonly INewsService _newsService;
        readonly IDependencyScope _scope;

        public NewsController()
        {
            _scope = GlobalConfiguration.Configuration.DependencyResolver.BeginScope();
            _newsService = (INewsService)_scope.GetService(typeof(INewsService));
        }

        /// <summary>
        /// The scope is disposed only when disposing is true, which releases the resolved service
        /// together with the controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope.Dispose();
            }
            base.Dispose(disposing);
        }

        // GET /api/News/{id}
        [Route("api/News/{id}")]
        public JsonResult<News> Get(int id)
        {
            Logger.Debug("Request for News Id : " + id);
            return Json(_newsService.GetNews(id));
        }

        [Route("api/v1/News")]
        public JsonResult<List<NewsModel>> Get()
        {
            return Json(_newsService.GetNewsList("galrano"));
        }

        [Route("api/v1/News/Paged")]
        public IEnumerable<News> Post([FromBody] PagedNewsPressReleaseRequestModel pagedNewsPressReleaseRequest)
        {
            var newsList = new List<News>();

            // Each site is queried with the same Page, PageSize and Year, and the lists are
            // concatenated, so paging happens per site, not over the merged list; an empty Sites
            // list gives an empty result.
            foreach (var siteId in pagedNewsPressReleaseRequest.Sites)
            {
                newsList.AddRange(_newsService.GetNewsList(pagedNewsPressReleaseRequest.Page, pagedNewsPressReleaseRequest.PageSize, siteId, pagedNewsPressReleaseRequest.Year).ToList());
            }

            // Sorting after the merge interleaves sites by Date, newest first.
            return newsList.OrderByDescending(n => n.Date);
        }

        [Route("api/v1/News/Years")]
        public IEnumerable<string> GetYears()
        {
            return _newsService.GetYearList();
        }
    }
}
