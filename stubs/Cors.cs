// Stand-in for Microsoft.Owin.Cors (not served by any registry here): CorsOptions.AllowAll lets
// every origin, method and header through, and answers preflight requests.
using System.Web;
using Owin;

namespace Microsoft.Owin.Cors
{
    public class CorsOptions
    {
        /// <summary>
        /// Here CorsOptions carries no settings and UseCors fixes the behavior. In
        /// Microsoft.Owin.Cors, by contrast, the options expose PolicyProvider and CorsEngine.
        /// </summary>
        public static readonly CorsOptions AllowAll = new CorsOptions();
    }

    public static class CorsExtensions
    {
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            return app.Use(context =>
            {
                HttpRequestBase request = context.HttpContext.Request;
                HttpResponseBase response = context.HttpContext.Response;
                var origin = request.Headers["Origin"];
                if (string.IsNullOrEmpty(origin))
                {
                    return false;
                }
                response.AppendHeader("Access-Control-Allow-Origin", origin);
                response.AppendHeader("Access-Control-Allow-Credentials", "true");
                var requestedMethod = request.Headers["Access-Control-Request-Method"];
                if (request.HttpMethod != "OPTIONS" || string.IsNullOrEmpty(requestedMethod))
                {
                    return false;
                }
                response.AppendHeader("Access-Control-Allow-Methods", requestedMethod);
                var requestedHeaders = request.Headers["Access-Control-Request-Headers"];
                if (!string.IsNullOrEmpty(requestedHeaders))
                {
                    response.AppendHeader("Access-Control-Allow-Headers", requestedHeaders);
                }
                response.StatusCode = 200;
                return true;
            });
        }
    }
}
