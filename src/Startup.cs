/*
 * Builds the OWIN pipeline at application start. The OAuth authorization server and bearer
 * authentication are registered first, then CORS, then Web API with WebApiConfig routes and an
 * exception logger that appends to App_Data/Logs/errors.txt. Because the earlier OAuth middleware
 * answers /token itself, AuthorizationServerProvider sets that endpoint's CORS header. Autofac is
 * then set up with the API controllers of this assembly plus whatever DependencyRegistrar
 * registers.
 */
using System;
using System.Reflection;
using System.Web.Http;
using Microsoft.Owin;
using Owin;
using API.GalraNo.com.Providers;
using Microsoft.Owin.Security.OAuth;
using Microsoft.Owin.Cors;
using Microsoft.Owin.Security.Infrastructure;
using API.GalraNo.com.IoC;
using Autofac;
using Autofac.Integration.WebApi;
using API.GalraNo.com.Helper;
using System.IO;
using System.Web;

namespace API.GalraNo.com {
    public class Startup {
        /// <summary>
        /// Assigned once in ConfigureOAuth, and the same instance is handed to the bearer
        /// authentication middleware.
        /// </summary>
        public static OAuthBearerAuthenticationOptions OAuthBearerOptions { get; private set; }
        public class TraceExceptionLogger : System.Web.Http.ExceptionHandling.ExceptionLogger {
            public override void Log(System.Web.Http.ExceptionHandling.ExceptionLoggerContext context) {
                string path = HttpContext.Current.Server.MapPath("~/App_Data/Logs/errors.txt");
                // Appends the full exception text with no separator between entries, and needs
                // HttpContext.Current to map the path.
                File.AppendAllText(path, context.ExceptionContext.Exception.ToString());
            }
        }

        public void Configuration(IAppBuilder app) {
            Logger.Debug("Application started");
            HttpConfiguration config = new HttpConfiguration();

            ConfigureOAuth(app);

            WebApiConfig.Register(config);
            config.Services.Add(typeof(System.Web.Http.ExceptionHandling.IExceptionLogger), new TraceExceptionLogger());
            app.UseCors(CorsOptions.AllowAll);
            app.UseWebApi(config);

            SetupIoC();
        }

        private void ConfigureOAuth(IAppBuilder app) {
            OAuthBearerOptions = new OAuthBearerAuthenticationOptions();

            // Token requests over plain HTTP are refused, and access tokens expire 30 minutes
            // after issue. The refresh token is the serialized ticket itself, so refreshing only
            // deserializes it and nothing is stored on the server.
            var OAuthServerOptions = new OAuthAuthorizationServerOptions() {
                AllowInsecureHttp = false,
                TokenEndpointPath = new PathString("/token"),
                AccessTokenExpireTimeSpan = TimeSpan.FromMinutes(30),
                Provider = new AuthorizationServerProvider(),
                RefreshTokenProvider = new AuthenticationTokenProvider() {
                    OnCreate = context => context.SetToken(context.SerializeTicket()),
                    OnReceive = context => context.DeserializeTicket(context.Token)
                }
            };

            // Registered ahead of Web API, so /token requests are answered here and never reach
            // controller routing.
            app.UseOAuthAuthorizationServer(OAuthServerOptions);
            app.UseOAuthBearerAuthentication(OAuthBearerOptions);
        }

        /// <summary>
        /// Registers controllers from the executing assembly and lets DependencyRegistrar add
        /// services and build the container. The Autofac resolver is then installed on
        /// GlobalConfiguration.
        /// </summary>
        private static void SetupIoC() {
            // Create the container builder.
            var builder = new ContainerBuilder();

            // Register the Web API controllers.
            builder.RegisterApiControllers(Assembly.GetExecutingAssembly());

            // Build the container.
            var container = DependencyRegistrar.RegisterServices(builder);
            // Create the dependency resolver.
            var resolver = new AutofacWebApiDependencyResolver(container);

            // Configure Web API with the dependency resolver.
            GlobalConfiguration.Configuration.DependencyResolver = resolver;
        }
    }
}
