/*
 * Reads and updates Media records for authenticated callers, resolving IMediaService from a
 * dependency scope that is disposed with the request.
 */
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Results;
using GalraNo.core.Domain.MediaManagement;
using GalraNo.Data;
using GalraNo.Services.MediaManagement;

namespace API.GalraNo.com.Controllers
{
    [Authorize]
    [RoutePrefix("api/Media/{id}")]
    public class MediaController : ApiController
    {
        [Route("")]
        public JsonResult<Media> Get(int id)
        {
            // Each call opens its own scope to resolve the media service; it ends with the request.
            var scope = GlobalConfiguration.Configuration.DependencyResolver.BeginScope();
            Request.RegisterForDispose(scope);

            var mediaService = (IMediaService)scope.GetService(typeof(IMediaService));
            return Json(mediaService.GetMediaById(id));
        }

        /// <summary>
        /// Shares the api/Media/{id} route with Get, but the id segment is not bound here; the
        /// Media from the body is passed whole to UpdateMedia, and the reply carries no content.
        /// </summary>
        [Route("")]
        public void Post(Media media)
        {
            var scope = GlobalConfiguration.Configuration.DependencyResolver.BeginScope();
            Request.RegisterForDispose(scope);

            var mediaService = (IMediaService)scope.GetService(typeof(IMediaService));
            mediaService.UpdateMedia(media);
        }
    }
}
