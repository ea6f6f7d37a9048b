/*
 * Registers attribute routes, then three convention routes, and switches JSON output to camelCase
 * property names.
 */
using System.Linq;
using System.Web.Http;

namespace API.GalraNo.com
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Attribute routes are mapped before the convention routes, so the Route attributes on
            // controllers are matched ahead of the templates below.
            config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            // Here the controller name comes after the site id, so api/Site/5/Events selects
            // EventsController with id 5.
            config.Routes.MapHttpRoute(
            name: "GetEventsBySite",
           routeTemplate: "api/Site/{id}/{controller}",
            defaults: new { id = RouteParameter.Optional  });

            config.Routes.MapHttpRoute(
               name: "GetTagsByResourceID",
              routeTemplate: "api/Resources/{id}/GetTagsForAResource",
               defaults: new { id = RouteParameter.Optional  });

            var json = config.Formatters.OfType<System.Net.Http.Formatting.JsonMediaTypeFormatter>().First();
            // Every JSON response, including anonymous objects such as the events summary, gets
            // camelCase names, so Webinars is written as webinars.
            json.SerializerSettings.ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();
        }
    }
}
