/*
 * Registers the data context, repositories and application services with an Autofac
 * ContainerBuilder and builds the container. The DbContext and the generic repositories are
 * InstancePerRequest, so each request-tagged lifetime scope shares one context. Autofac therefore
 * requires them to be resolved inside such a scope. Every other registration keeps Autofac's
 * default of a new instance per resolve.
 */
using GalraNo.core;
using GalraNo.core.Caching;
using GalraNo.core.Data;
using GalraNo.core.Domain.ResourcesManagement;
using GalraNo.core.Events;
using GalraNo.Data;
using GalraNo.Services.CMS;
using GalraNo.Services.Configuration;
using GalraNo.Services.Logging;
using GalraNo.Services.MediaManagement;
using GalraNo.Services.ProfileManagement;
using GalraNo.Services.Resources;
using GalraNo.Services.UGM;
using Autofac;


namespace API.GalraNo.com.IoC
{
    public class DependencyRegistrar
    {
        /// <summary>
        /// The builder is consumed by Build, which Autofac allows only once per builder, and the
        /// caller receives the finished container.
        /// </summary>
        public static IContainer RegisterServices(ContainerBuilder builder)
        {
            //Data Context      
            builder.Register<IDbContext>(c => new NopObjectContext("NGWebSqlConnection")).InstancePerRequest();

            //Events
            builder.RegisterType<SubscriptionService>().As<ISubscriptionService>();
            // Only the interface mapping is given here, so the default per-resolve lifetime
            // applies.
            builder.RegisterType<EventPublisher>().As<IEventPublisher>();

            //Media
            builder.RegisterType<MediaService>().As<IMediaService>();

            //News
            builder.RegisterType<NewsService>().As<INewsService>();

            //Site
            builder.RegisterType<SiteService>().As<ISiteService>();

            //SystemSetting
            builder.RegisterType<MediaConfigService>().As<IMediaConfigService>();

            //UGM
            builder.RegisterType<AppChangeLogService>().As<IAppChangeLogService>();

            //Resources
            builder.RegisterType<ResourcesService>().As<IResourcesService>();

            //Events
            builder.RegisterType<EventsService>().As<IEventsService>();

            //Caching

            builder.RegisterType<MemoryCacheManager>().As<ICacheManager>();

            //UGM
            builder.RegisterType<SessionService>().As<ISessionService>();
            // The session, live polling, attendee and sponsor registrations back the service
            // lookups made by the agenda controller.
            builder.RegisterType<LivePollingService>().As<ILivePollingService>();
            builder.RegisterType<AttendeeService>().As<IAttendeeService>();
            builder.RegisterType<ProfileService>().As<IProfileService>();
            builder.RegisterType<ConnectQuestionService>().As<IConnectQuestionService>();
            builder.RegisterType<ExhibitorService>().As<IExhibitorService>();

            //Press Release
            builder.RegisterType<PressReleaseService>().As<IPressReleaseService>();
            // Resolved per call by the sponsor list action through its own dependency scope.
            builder.RegisterType<SponsorService>().As<ISponsorService>();
            builder.RegisterType<CompanyService>().As<ICompanyService>();

            //Web
            builder.RegisterType<WebHelper>().As<IWebHelper>();

            //Log
            builder.RegisterType<DefaultLogger>().As<ILogger>();

            //Events Config
            builder.RegisterType<EventsConfigService>().As<IEventsConfigService>();

            //repositories
            builder.RegisterGeneric(typeof(EfRepository<>)).As(typeof(IRepository<>)).InstancePerRequest();


            // Registrations made after Build would not reach this container, so all of them must
            // come before this line.
            return builder.Build();
        }
    }
}
