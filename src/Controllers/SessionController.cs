/*
 * Serves conference agenda, sponsor, poll and attendee lookups over Web API routes, pulling data
 * from services resolved out of the global dependency resolver. The constructor opens one
 * dependency scope that lives as long as the controller and supplies the session service. The
 * sponsor, poll and attendee actions instead open their own scope per call and register it with
 * the request for disposal. The agenda actions fetch sessions for a year and type, then group them
 * under the dates listed in the UGMDates app setting, so a configured day with no sessions still
 * appears with an empty list.
 */
using API.GalraNo.com.Models;
using GalraNo.core.Domain.UGM;
using GalraNo.Services.UGM;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Dependencies;
using System.Web.Http.Results;

namespace API.GalraNo.com.Controllers {
    public class UGMController : ApiController {
        private readonly ISessionService _sessionService;
        /// <summary>
        /// The scope owns the session service instance and is released in Dispose, so the service
        /// must not be used after the controller is disposed.
        /// </summary>
        private readonly IDependencyScope _scope;
        //------------------------------------
        public UGMController()
        {
            _scope = GlobalConfiguration.Configuration.DependencyResolver.BeginScope();  
            _sessionService = (ISessionService)_scope.GetService(typeof(ISessionService));         
        }
        //------------------------------------
        protected override void Dispose(bool disposing) {
            // The scope is released only when disposing is true; the base class is disposed either
            // way.
            if (disposing) {
                _scope.Dispose();
            }
            base.Dispose(disposing);
        }
        //------------------------------------
        [Route("api/ugm/sessions/{year}/{type}")]
        public List<AgendaModel> GetSessionsByYearAndCompany(string year, string type) {
            // Sessions are matched to configured days by calendar date, with the time ignored;
            // sessions on other dates are dropped. Example: UGMDates "6/1/2016,6/2/2016" yields
            // two entries, and a session on 6/3 appears in neither.
            var sessions = _sessionService.GetSessionListByYear(year, type);
            //// define a list of dates
            var lst = getSessionDates();
            //// Organize the sessions per date in a list of AgendaModel
            return lst.Select(date => new AgendaModel {
                DayDate = date,
                Sessions = sessions.Where(i => i.SessionDate.Date == date.Date).ToList()
            }).ToList();
        }
        ////------------------------------------
        [Route("api/ugm/reduced/sessions/{year}/{type}")]
        public List<AgendaModel> GetSessionsForUgmSite(string year, string type) {
            // Stays null only until the try succeeds; any failure inside the try ends in the throw
            // below, so a null is never returned.
            List<AgendaModel> lstAgenda=null;                   
            try {                
                var sessions = _sessionService.GetSessionsForUgmSite(year, type);               
                lstAgenda = getSessionDates().Select(date => new AgendaModel {
                    DayDate = date,
                    Sessions = sessions.Where(i => i.SessionDate.Date == date.Date).ToList()
                }).ToList();                
            } catch (Exception ex) {
                // On failure the message and inner exception are appended to errors.txt under
                // App_Data/Logs, and the client receives a bare 500 with no details.
                string fileName = HttpContext.Current.Server.MapPath("~/App_Data/Logs/");
                System.IO.File.AppendAllText(fileName + "errors.txt", ex.Message + "\n" + ex.InnerException);
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }

            return lstAgenda;
        }
        ////------------------------------
        ////Reads the dates from the web.config file
        private List<DateTime> getSessionDates() {
            // Dates are parsed with en-US rules, so "06/01/2016" means June 1 whatever the server
            // culture; a missing UGMDates setting makes Split throw.
            IFormatProvider culture = new CultureInfo("en-US");
            var dates = ConfigurationManager.AppSettings["UGMDates"].Split(',');
            return (from date in dates select Convert.ToDateTime(date, culture)).ToList();
        }
        //------------------------------------
        [Route("api/ugm/sessions/{year}")]
        public JsonResult<List<SessionList>> GetSessionsByYearAndCompany(string year) {
            // The company type is fixed to "Galrano" here, and each session is reduced to its
            // title and start and end times before JSON serialization.
            var sessions = _sessionService.GetSessionListByYear(year, "Galrano");
            return Json(sessions.Select(s => new SessionList {
                Title = s.Title,
                Start = s.StartTime,
                End = s.EndTime
            }).ToList());
        }
        //------------------------------------
        //// Return the total number of sessions
          [Route("api/ugm/sessions/count")]
        public int GetSessionCount() {
            // The count is always for "2016"; no route value changes it.
            return _sessionService.SessionCount("2016");
        }

        //------------------------------------
        [Route("api/ugm/sponsors")]
        public JsonResult<List<Sponsor>> GetSponsorList() {
            // A fresh scope per call, registered with the request so Web API disposes it when the
            // request ends.
            var scope = GlobalConfiguration.Configuration.DependencyResolver.BeginScope();
            Request.RegisterForDispose(scope);
            var sponsorService = (ISponsorService)scope.GetService(typeof(ISponsorService));
            return Json(sponsorService.GetSponsorList());
        }
       
        //------------------------------------ 
        [Route("api/ugm/polls/{Id}")]
        public JsonResult<LivePolling> GetPollsById(int Id) {
            // Same per-call scope pattern as the sponsor action; Id is bound from the route
            // segment.
            var scope = GlobalConfiguration.Configuration.DependencyResolver.BeginScope();
            Request.RegisterForDispose(scope);
            var livePollService = (ILivePollingService)scope.GetService(typeof(ILivePollingService));
            return Json(livePollService.GetPollByID(Id));
        }
        //-------------------------------------
        [Authorize]
        [Route("api/ugm/auth")]
        [HttpGet]
        public bool Authenticate(string email) {
            var scope = GlobalConfiguration.Configuration.DependencyResolver.BeginScope();
            Request.RegisterForDispose(scope);
            var attendeeService = (IAttendeeService)scope.GetService(typeof(IAttendeeService));
            var attendee = attendeeService.GetAttendeeByEmail(email);
            return attendee != null;
        }

    }

    //---------------------------
    public class SessionList {
        /// <summary>
        /// Flat projection returned by the year-only route; Start and End copy a session's
        /// StartTime and EndTime.
        /// </summary>
        public string Title { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

}
