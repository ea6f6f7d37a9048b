/*
 * Records that an event belongs to a site by inserting a SiteEventsConfiguration row through the
 * generic repository. EventsService's site filters and site-id lookup read these rows.
 */
using GalraNo.core.Data;
using GalraNo.core.Domain.Configuration;

namespace GalraNo.Services.Configuration
{
    public interface IEventsConfigService
    {
        void Add_MapSiteToEvents(SiteEventsConfiguration eventsConfiguration);
    }

    public class EventsConfigService : IEventsConfigService
    {
        private readonly IRepository<SiteEventsConfiguration> _configurationRepository;

        public EventsConfigService(IRepository<SiteEventsConfiguration> configurationRepository)
        {
            _configurationRepository = configurationRepository;
        }

        public void Add_MapSiteToEvents(SiteEventsConfiguration eventsConfiguration)
        {
            _configurationRepository.Insert(eventsConfiguration);
        }
    }
}
