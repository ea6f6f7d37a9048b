/*
 * Reads events for the CMS pages with hand-written SQL over Events, SiteEventsConfiguration and
 * EventTags. It loads, inserts and updates single events through the generic repository. The three
 * SQL fragments below are spliced into query strings and need @today or @siteId, so every query
 * that uses one passes the matching value in its anonymous object. Each fragment carries its own
 * leading and trailing space, and the text around it relies on that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.core.Data;
using GalraNo.core.Domain.CMS;
using GalraNo.core.Domain.ResourcesManagement;

namespace GalraNo.Services.CMS
{
    public interface IEventsService
    {
        IEnumerable<int> GetSiteIdsByEventIds(IEnumerable<int> eventIds);
        IEnumerable<Events> GetUpcomingWebinars(int count);
        IEnumerable<Events> GetEventListBySite(string eventType, int siteId);
        IEnumerable<Events> GetEventList(string eventType);
        IEnumerable<Events> GetArchivedEventList();
        Events GetEventsByID(int eventId);
        void AddEvent(Events eventData);
        void EditEvent(Events eventData);
        List<Events> GetEventListBySiteId(int siteId);
        List<Events> GetUpcomingEnabledEventListBySiteId(int siteId);
        IEnumerable<ResourceTags> GetResourceTagsByEvent(int eventId);
    }

    /// <summary>
    /// An event is current until the day it ends (its start day when it has no end date) is over;
    /// the public lists show enabled events only.
    /// </summary>
    public class EventsService : IEventsService
    {
        /// <summary>
        /// Compares the end day, or the start day when EndDate is null, as a date with today. today
        /// comes from the application server's local clock. For example, an event with no EndDate
        /// that starts on day D counts as current through all of day D and as over from day D+1.
        /// </summary>
        private const string Current = " coalesce(e.EndDate, e.StartDate)::date >= @today ";
        private const string Over = " coalesce(e.EndDate, e.StartDate)::date < @today ";
        /// <summary>
        /// An exists test rather than a join, so an event mapped twice to the same site is still
        /// returned once.
        /// </summary>
        private const string InSite = " exists (select 1 from SiteEventsConfiguration c where c.EventID = e.EventID and c.SiteId = @siteId) ";

        private readonly IRepository<Events> _eventsRepository;
        private readonly IDbContext _dbContext;

        public EventsService(IRepository<Events> eventsRepository, IDbContext dbContext)
        {
            _eventsRepository = eventsRepository;
            _dbContext = dbContext;
        }

        public IEnumerable<int> GetSiteIdsByEventIds(IEnumerable<int> eventIds)
        {
            // The ids go in as one array for = any(@eventIds), so an empty input matches no row.
            // distinct collapses sites shared by several events.
            return _dbContext.SqlQuery<int>("select distinct SiteId from SiteEventsConfiguration where EventID = any(@eventIds) order by SiteId",
                new { eventIds = eventIds.ToArray() });
        }

        public IEnumerable<Events> GetUpcomingWebinars(int count)
        {
            // Returns enabled current webinars, earliest first. StartTime and EventID break ties,
            // so equal starts come back in a fixed order. count becomes the SQL limit: 3 returns
            // at most three rows.
            return _dbContext.SqlQuery<Events>("select e.* from Events e where e.Enabled and e.EventType = 'Webinar' and" + Current
                + "order by e.StartDate, e.StartTime, e.EventID limit @count", new { today = DateTime.Today, count });
        }

        public IEnumerable<Events> GetEventListBySite(string eventType, int siteId)
        {
            return _dbContext.SqlQuery<Events>("select e.* from Events e where e.Enabled and e.EventType = @eventType and" + Current + "and" + InSite
                + "order by e.StartDate, e.StartTime, e.EventID", new { today = DateTime.Today, eventType, siteId });
        }

        public IEnumerable<Events> GetEventList(string eventType)
        {
            // The same filter as GetEventListBySite without the site test, so it also returns
            // events mapped to no site.
            return _dbContext.SqlQuery<Events>("select e.* from Events e where e.Enabled and e.EventType = @eventType and" + Current
                + "order by e.StartDate, e.StartTime, e.EventID", new { today = DateTime.Today, eventType });
        }

        public IEnumerable<Events> GetArchivedEventList()
        {
            // Returns enabled events that are over, of every type, newest start first, with ties
            // broken by higher EventID first.
            return _dbContext.SqlQuery<Events>("select e.* from Events e where e.Enabled and" + Over
                + "order by e.StartDate desc, e.EventID desc", new { today = DateTime.Today });
        }

        public Events GetEventsByID(int eventId)
        {
            return _eventsRepository.GetById(eventId);
        }

        public void AddEvent(Events eventData)
        {
            _eventsRepository.Insert(eventData);
        }

        public void EditEvent(Events eventData)
        {
            _eventsRepository.Update(eventData);
        }

        public List<Events> GetEventListBySiteId(int siteId)
        {
            // Unlike the other lists, this one has no Enabled or date filter, so disabled and past
            // events of the site are included. It orders without StartTime.
            return _dbContext.SqlQuery<Events>("select e.* from Events e where" + InSite + "order by e.StartDate, e.EventID",
                new { siteId }).ToList();
        }

        public List<Events> GetUpcomingEnabledEventListBySiteId(int siteId)
        {
            // The same filter as GetEventListBySite but for every event type.
            return _dbContext.SqlQuery<Events>("select e.* from Events e where e.Enabled and" + Current + "and" + InSite
                + "order by e.StartDate, e.StartTime, e.EventID", new { today = DateTime.Today, siteId }).ToList();
        }

        public IEnumerable<ResourceTags> GetResourceTagsByEvent(int eventId)
        {
            // Reaches tags through EventTags and sorts them by name. An event with no tags gives
            // an empty sequence.
            return _dbContext.SqlQuery<ResourceTags>("select t.* from ResourceTags t join EventTags et on et.TagID = t.TagID where et.EventID = @eventId order by t.TagName",
                new { eventId });
        }
    }
}
