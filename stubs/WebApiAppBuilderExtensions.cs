// Stand-in for Microsoft.AspNet.WebApi.Owin (not served by any registry here): UseWebApi hands
// each request that reaches it to Web API through one HttpServer built on the given configuration.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.WebHost;
using System.Web.Routing;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            var server = new HttpServer(configuration);
            var handler = new RouteDataClearingHandler { InnerHandler = server };
            return app.Use(context =>
            {
                context.HttpContext.RemapHandler(new HttpControllerHandler(new RouteData(), handler));
                return false;
            });
        }

        /// <summary>
        /// The controller handler puts its own (empty) route data on the request; clearing it lets
        /// the configuration's routes match.
        /// </summary>
        class RouteDataClearingHandler : DelegatingHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var requestContext = request.GetRequestContext();
                if (requestContext != null)
                {
                    requestContext.RouteData = null;
                }
                request.Properties.Remove("MS_HttpRouteData");
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
