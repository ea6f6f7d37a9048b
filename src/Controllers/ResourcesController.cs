/*
 * Serves resource listings and details through IResourcesService, resolved from a per-controller
 * dependency scope that is disposed with the controller. The list action combines the galrano and
 * zaldalix "/Events/" resources and then cuts repeated ResourceIDs down to one entry. The other
 * actions map resource ids to site ids, build a detail object with its tags, or return the tags
 * alone.
 */
using GalraNo.core.Domain.ResourcesManagement;
using GalraNo.Services.Resources;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Dependencies;
using System.Web.Http.Results;
using API.GalraNo.com.Helper;

namespace API.GalraNo.com.Controllers
{
    public class ResourcesController : ApiController
    {
        readonly IResourcesService _resourcesService;
        readonly IDependencyScope _scope;
        public ResourcesController()
        {
            _scope = GlobalConfiguration.Configuration.DependencyResolver.BeginScope();
            _resourcesService = (IResourcesService)_scope.GetService(typeof(IResourcesService));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope.Dispose();
            }
            base.Dispose(disposing);
        }
        [Route("api/v1/Resources")]
        public IList<Resource> Get()
        {
            var resources = _resourcesService.GetAllUpdated("/Events/", "galrano").ToList();
            var zaldalixResources = _resourcesService.GetAllUpdated("/Events/", "zaldalix").ToList();

            // A zaldalix resource is added only if no galrano resource has the same ResourceID, so
            // the galrano copy wins.
            foreach (Resource zaldalix in zaldalixResources.Where(zaldalixResource => resources.All(r => r.ResourceID != zaldalixResource.ResourceID)))
            {
                resources.Add(zaldalix);
            }

            // An entry counts as a duplicate when another entry has the same ResourceID, Title and
            // URL; the count includes the entry itself, hence > 1.
            var duplicates = resources.Where(r=> resources.Count(resource => r.ResourceID == resource.ResourceID && r.Title == resource.Title && r.URL == resource.URL) > 1);
            // ToList runs the lazy duplicate query here, before removal starts; if it ran later,
            // it would see the shrinking list.
            var duplicateId = duplicates.Select(r => r.ResourceID).Distinct().ToList();

            // The inner count is by ResourceID alone, so once an id is flagged, every entry with
            // that id except the last is removed, even if its Title or URL differs. Example: id 7
            // "A", id 7 "A", id 7 "B" leaves only the "B" entry.
            foreach (var id in duplicateId)
            {
                // Copies are removed from the front until one remains.
                while (resources.Count(r => r.ResourceID == id) > 1)
                    resources.Remove(resources.Find(r=>r.ResourceID==id));
            }
            return resources;
        }

        /// <summary>
        /// Passes the posted ids straight to the service and returns its site ids.
        /// </summary>
        [Route("api/v1/Resources/Site")]
        public IEnumerable<int> Post([FromBody] IEnumerable<int> ids)
        {
            return _resourcesService.GetSiteIdsByResourceIds(ids);
        }

        /// <summary>
        /// Tags are fetched before the null check, so an unknown id still queries them; a found
        /// resource is copied field by field into the detail, with those tags attached.
        /// </summary>
        [Route("api/Resources/{id}")]
        public JsonResult<Zaldalix.Bridge.MVC.Models.WebResourceDetail> Get(int id)
        {
            Resources oResources = _resourcesService.GetResourceById(id);
            IList<ResourceTags> iListTags = _resourcesService.GetTagsByResourceID(id);
            if (oResources == null)
            {
                Logger.Info(Request, "Resource not found for the ResourceID : " + id);
                //Empty object returned if null
                return Json(new Zaldalix.Bridge.MVC.Models.WebResourceDetail());
            }
            Zaldalix.Bridge.MVC.Models.WebResourceDetail oDetail = new
                Zaldalix.Bridge.MVC.Models.WebResourceDetail()
                {
                    ResourceID = oResources.ResourceID,
                    Title = oResources.Title,
                    PartNumber = oResources.PartNumber,
                    MarketManagerId = oResources.MarketManagerId,
                    URL = oResources.URL,
                    Type = oResources.Type,
                    Status = oResources.Status,
                    SortOrder = oResources.SortOrder,
                    Description = oResources.Description,
                    CreatedID = oResources.CreatedID,
                    CreatedDate = oResources.CreatedDate,
                    UpdatedID = oResources.UpdatedID,
                    UpdatedDate = oResources.UpdatedDate,
                    Tags = iListTags
                };
            return Json(oDetail);
        }

        [Route("api/Resources/{id}/GetTagsForAResource")]
        public JsonResult<IList<ResourceTags>> GetTagsByResourceId(int id)
        {
            return Json(_resourcesService.GetTagsByResourceID(id));
        }
    }
}
