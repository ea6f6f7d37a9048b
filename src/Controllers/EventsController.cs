/*
 * Serves event data over Web API and lets the content management side create and update events.
 * Read actions pass straight through to IEventsService. Webinar lists are built by appending site
 * 2 results to site 1 results. Services are resolved from a dependency scope opened in the
 * constructor and released in Dispose, so they live exactly as long as the controller. Create and
 * update copy the posted EventsModel onto an Events entity, always set Enabled, Featured and
 * HomePage to false, and record cmsuser as the editor.
 */
using GalraNo.Services;
using GalraNo.core.Domain;

using GalraNo.Services.CMS;
using GalraNo.Services.Configuration;



using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Dependencies;
using System.Web.Http.Results;
using GalraNo.Services.product;
using API.GalraNo.com.Models;
using System.Collections;
using GalraNo.Services.ResourcesManagement;
using System.Linq;
using GalraNo.Services.ResourcesManagement.TagsManagement;
using GalraNo.core.Domain.ResourcesManagement;
using GalraNo.core.Domain.CMS;
using GalraNo.core.Domain.Configuration;
using System;
using GalraNo.Services.MediaManagement;
using System.Web;
using GalraNo.Services.CMS.ContentManagement.Page;

namespace API.GalraNo.com.Controllers
{
    /// <summary>
    ///This class receives requests from Content Management. Based on the type of request perform the actions on Events. 
    /// </summary>
    public class EventsController : ApiController
    {
        private readonly IEventsService _eventsService;
        private readonly IEventsConfigService _eventsConfigServices;
        /// <summary>
        /// The scope owns the resolved services, and disposing it ends their lifetime.
        /// </summary>
        private readonly IDependencyScope _scope;

        public EventsController()
        {
            // Each controller gets its own child scope, and the two services below are resolved
            // from it so that Dispose can release them together.
            _scope = GlobalConfiguration.Configuration.DependencyResolver.BeginScope();
            _eventsService = (IEventsService)_scope.GetService(typeof(IEventsService));
            _eventsConfigServices = (IEventsConfigService)_scope.GetService(typeof(IEventsConfigService));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The scope is released only when disposing is true.
                _scope.Dispose();
            }
            base.Dispose(disposing);
        }


        [Route("api/v1/Events/Site")]
        public IEnumerable<int> Post([FromBody]IEnumerable<int> ids)
        {
            // Maps a posted list of event IDs to site IDs through the service.
            return _eventsService.GetSiteIdsByEventIds(ids);
        }
        [Route("api/v1/Events/UpcomingWebinars/{count}")]
        public object GetUpcomingWebinars(int count)
        {
            
            return _eventsService.GetUpcomingWebinars(count);
        }

        [Route("api/v1/Events/Webinars")]
        public object GetWebinars()
        {
            // Site 1 results come first and site 2 results are appended; nothing here removes
            // duplicates.
            var results = _eventsService.GetEventListBySite("Webinar", 1)
                .ToList();
            results.AddRange(_eventsService.GetEventListBySite("Webinar", 2).ToList());
            return results;
        }
        [Route("api/v1/Events/TradeShows")]
        public object GetTradeShows()
        {

            return _eventsService.GetEventList("Trade Show");
            
        }

        [Route("api/v1/Events/ArchivedWebinars")]
        public object GetArchivedWebinars()
        {
            
            return _eventsService.GetArchivedEventList();
            
        }
        [Route("api/v1/Events")]
        public object Get()
        {
            // Uses the same webinar list as GetWebinars, combined with trade shows and archived
            // events into one anonymous object.
            var webinars = _eventsService.GetEventListBySite("Webinar", 1).ToList();
            webinars.AddRange(_eventsService.GetEventListBySite("Webinar", 2).ToList());

            var tradeShows = _eventsService.GetEventList("Trade Show");
            var archiveEvents = _eventsService.GetArchivedEventList();

            var resource = new
            {
                Webinars = webinars,
                TradeShows = tradeShows,
                ArchivedEvents = archiveEvents
            };
            return resource;
        }

         

        [Route("api/Events/{id}")]
        public JsonResult<Events> Get(int id)
        {
            return Json(_eventsService.GetEventsByID(id));
        }
        [HttpPost]
        [Route("api/Events")]
        public void Post(EventsModel model)
        {
            // HtmlDecode turns encoded markup back into HTML, so "&lt;p&gt;" is stored as "<p>".
            // WebinarType reuses EventType.
            var eventData = new Events()
            {
                EventName = model.EventName,
                EventShortName = model.EventShortName,
                EventType = model.EventType,
                Location = model.Location,
                LongDescription = HttpUtility.HtmlDecode(model.LongDescription),
                EventStatus = model.EventStatus,
                StartDate = model.StartDate,
                StartTime = model.StartTime,
                EndDate = model.EndDate,
                EndTime = model.EndTime,
                WebinarType = model.EventType,
                Enabled = false,
                Featured= false,
                HomePage = false,
                ThirdPartyURL = model.ExternalURL,
                Description = model.Description,
                CreatedBy = "cmsuser",
                UpdatedBy = "cmsuser",
                CreatedDate = DateTime.Now,
                UpdatedDate = DateTime.Now
                

                
            };

           
            // EventID is read from eventData after AddEvent, so the site mapping uses whatever ID
            // the save leaves on the entity.
            _eventsService.AddEvent(eventData);
            var eventConfig = new SiteEventsConfiguration();
            eventConfig.EventID = eventData.EventID;
            // New events are always mapped to site 1, with creator and updater ID 31.
            eventConfig.SiteId = 1;
            eventConfig.CreatedDate = DateTime.Now;
            eventConfig.UpdatedDate = DateTime.Now;
            eventConfig.CreatedID = 31;
            eventConfig.UpdatedID = 31;
            _eventsConfigServices.Add_MapSiteToEvents(eventConfig);

            

        }
        [Route("api/Site/{id}/Events")]
        public JsonResult<List<Events>> GetEventsBySiteId(int id)
        {
            return Json(_eventsService.GetEventListBySiteId(id));
        }

        [Route("api/Site/{id}/UpcomingEnabledEvents")]
        public JsonResult<List<Events>> GetEnabledEventsBySiteId(int id)
        {
            return Json(_eventsService.GetUpcomingEnabledEventListBySiteId(id));
        }

        [HttpPut]
        [Route("api/Events/{id}")]
        public void Put(int id, EventsModel model)
        {

            var eventDetails = _eventsService.GetEventsByID(id);
                      

            // The footer image reference is kept from the stored event and reused as the Media id;
            // a null reference gives MediaId 0.
            int? footerImageRefId = eventDetails.FooterImageRefID;


            eventDetails.EventName = model.EventName;
            eventDetails.EventShortName = model.EventShortName;
            eventDetails.EventType = model.EventType;
            eventDetails.Location = model.Location;
            eventDetails.LongDescription = HttpUtility.HtmlDecode(model.LongDescription);
            eventDetails.EventStatus = model.EventStatus;
            eventDetails.StartDate = model.StartDate;
            eventDetails.StartTime = model.StartTime;
            eventDetails.EndDate = model.EndDate;
            eventDetails.EndTime = model.EndTime;
            eventDetails.WebinarType = model.EventType;
            eventDetails.Enabled = false;
            eventDetails.Featured = false;
            eventDetails.HomePage = false;
            eventDetails.ThirdPartyURL = model.ExternalURL;
            eventDetails.Description = model.Description;
            eventDetails.FooterImageRefID = footerImageRefId;
            eventDetails.UpdatedBy = "cmsuser";
            eventDetails.UpdatedDate = DateTime.Now;
            eventDetails.Media = new MediaModel()
            {
                MediaId = footerImageRefId ?? 0
            };

            
            _eventsService.EditEvent(eventDetails);

        }

        [Route("api/v1/Events/Tags/{id}")]
        public IEnumerable<string> GetTagsByEventId(int id)
        {
            // Only tag names are returned. Select is deferred, so it runs when the response is
            // serialized.
            var results = _eventsService.GetResourceTagsByEvent(id);
            return results.Select(tag => tag.TagName);
        }

    }
}
