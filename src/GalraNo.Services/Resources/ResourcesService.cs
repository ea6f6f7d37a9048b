/*
 * Reads resources in four ways: the light Resource listing for a named site, the site ids of a set
 * of resources, one full Resources row by id, and the tags mapped to a resource. Only the
 * single-row read goes through IRepository<Resources>; the rest run SQL through IDbContext.
 */
using System.Collections.Generic;
using System.Linq;
using GalraNo.core.Data;

namespace GalraNo.Services.Resources
{
    using GalraNo.core.Domain.ResourcesManagement;

    public interface IResourcesService
    {
        IEnumerable<Resource> GetAllUpdated(string path, string site);
        IEnumerable<int> GetSiteIdsByResourceIds(IEnumerable<int> resourceIds);
        Resources GetResourceById(int resourceId);
        IList<ResourceTags> GetTagsByResourceID(int resourceId);
    }

    public class ResourcesService : IResourcesService
    {
        private readonly IRepository<Resources> _resourcesRepository;
        private readonly IDbContext _dbContext;

        public ResourcesService(IRepository<Resources> resourcesRepository, IDbContext dbContext)
        {
            _resourcesRepository = resourcesRepository;
            _dbContext = dbContext;
        }

        /// <summary>
        /// The resources the named site lists whose URL contains the path, one entry per listing.
        /// </summary>
        public IEnumerable<Resource> GetAllUpdated(string path, string site)
        {
            // strpos(r.URL, @path) > 0 is a substring test: the path "/docs" matches
            // "/en/docs/a.pdf". An empty path gives strpos 1, so every resource of the site
            // matches. A resource linked twice to the site in SiteResources appears twice.
            return _dbContext.SqlQuery<Resource>("select r.ResourceID, r.Title, r.URL, r.Type, r.Description from Resources r "
                + "join SiteResources sr on sr.ResourceID = r.ResourceID join Site s on s.SiteID = sr.SiteID "
                + "where s.Name = @site and strpos(r.URL, @path) > 0 order by r.SortOrder, r.ResourceID", new { path, site });
        }

        public IEnumerable<int> GetSiteIdsByResourceIds(IEnumerable<int> resourceIds)
        {
            // Passes the ids as one array for = any(...), so an empty input gives no rows.
            // distinct collapses sites shared by several resources, and results come back in
            // ascending order.
            return _dbContext.SqlQuery<int>("select distinct SiteID from SiteResources where ResourceID = any(@resourceIds) order by SiteID",
                new { resourceIds = resourceIds.ToArray() });
        }

        public Resources GetResourceById(int resourceId)
        {
            return _resourcesRepository.GetById(resourceId);
        }

        public IList<ResourceTags> GetTagsByResourceID(int resourceId)
        {
            // ToList builds the IList the interface returns. A resource with no tags gives an
            // empty list.
            return _dbContext.SqlQuery<ResourceTags>("select t.* from ResourceTags t join ResourceTagsMapping m on m.TagID = t.TagID where m.ResourceID = @resourceId order by t.TagName",
                new { resourceId }).ToList();
        }
    }
}
