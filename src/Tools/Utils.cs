/*
 * Shared helpers for timestamped CSV file names and paths, request host checks, and field
 * validation errors.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Hosting;

namespace API.GalraNo.com.Tools {
    public static class Utils {
        /// <summary>
        /// Computed from local time on each access, using a 12-hour hour field.
        /// </summary>
        public static string DateTimeStamp { get { return DateTime.Now.ToString("MM-dd-yy-hh-mm-ss"); } }
        /// <summary>
        /// The static initializer runs once, when Utils is first used, so this path keeps that
        /// first timestamp for the life of the app domain. It also needs a hosting environment for
        /// MapPath.
        /// </summary>
        public static string OnBoardingCsvPath = GetPath("developer");

        /// <summary>
        /// Is this call using test ws
        /// </summary>
        public static bool IsTest { get { return HasHost("webservicestest"); } }
        /// <summary>
        /// is this call using local ws
        /// </summary>
        public static bool IsLocal { get { return HasHost("localhost"); } }

        public static Exception FieldError(string fieldName) {
            return new Exception("The " + fieldName + " field is null or empty, please provide a value.");
        }

        public static string GetPath(string contextName) { 
            // For example, GetPath("developer") maps to App_Data/developer_info_<stamp>.csv under
            // the site root.
            return  HostingEnvironment.MapPath("~/App_Data/" + contextName + "_info_" + Utils.DateTimeStamp + ".csv");
        }

        public static string GetFileName(string contextName, string customSuffix = null) {
            // A suffix is lowercased and filtered, so GetFileName("developer", "My Team!") gives
            // developer_my-team_<stamp>.csv. Without a suffix, the name matches the file name
            // GetPath builds.
            if (customSuffix.HasValue()) {
                customSuffix = GetFilteredString(customSuffix);
                return  contextName + "_" + customSuffix + "_" + Utils.DateTimeStamp + ".csv";
            }

            return contextName + "_info_" + Utils.DateTimeStamp + ".csv";
        }

        public static bool HasHost(string hostName) {
            // A substring match on the request host, so any host containing the text matches. It
            // needs an active request.
            return HttpContext.Current.Request.Url.Host.Contains(hostName);
        }

        public static string GetFilteredString(string target) { 
            return target.ToLower().RemoveSymbolsAndSpaces();
        }
    }
}
