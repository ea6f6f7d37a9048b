/*
 * Serves press releases through IPressReleaseService, resolved from a dependency scope that the
 * controller opens when constructed and disposes with itself. It returns a site's full list, a
 * paged list merged across sites, and the list of years.
 */
using GalraNo.Services.CMS;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Dependencies;
using API.GalraNo.com.Models;

namespace API.GalraNo.com.Controllers
{
    public class PressReleaseController : ApiController
    {
        readonly IPressReleaseService _releaseService;
        readonly IDependencyScope _scope;

        public PressReleaseController()
        {
            _scope = GlobalConfiguration.Configuration.DependencyResolver.BeginScope();
            _releaseService = (IPressReleaseService)_scope.GetService(typeof(IPressReleaseService));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope.Dispose();
            }
            base.Dispose(disposing);
        }

        public List<PressReleaseMediaModel> Get(string site)
        {
            return _releaseService.GetAllPressReleaseList(site).ToList();
        }

        [Route("api/v1/PressRelease/Paged")]
        public IEnumerable<PressReleaseMediaModel> Post([FromBody] PagedNewsPressReleaseRequestModel pagedRequest)
        {
            var pressreleases = new List<PressReleaseMediaModel>();

            // Each site gets the same Page, PageSize and Year, and the lists are concatenated, so
            // paging happens per site and the merged result can hold more than PageSize items.
            foreach (var siteID in pagedRequest.Sites)
            {
                pressreleases.AddRange(
                    _releaseService.GetPressReleaseListBySite(pagedRequest.Page, pagedRequest.PageSize, siteID,
                        pagedRequest.Year).ToList());
            }
                
           // The newest ReleaseDate comes first, and ties keep the order of Sites.
           return pressreleases.OrderByDescending(pr => pr.ReleaseDate);
        }

        [Route("api/v1/PressRelease/Years")]
        public IEnumerable<string> GetYears()
        {
            return _releaseService.GetYearList();
        }
    }
}
