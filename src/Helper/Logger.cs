/*
 * Wraps one log4net logger so that each write first stamps context into LogicalThreadContext
 * properties (app name, stack trace, referer, target site, profile id, link), then logs, then
 * frees the call-context slot named for those properties. Context values come from thread-static
 * properties that callers set beforehand or, in the HttpRequestMessage overloads, from the request
 * URI plus the exception or message. The static constructor loads log4net's XML configuration
 * before any method here can log.
 */
using log4net;
using System;
using System.Configuration;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using System.Runtime.Remoting.Messaging;

namespace API.GalraNo.com.Helper
{
    public static class Logger
    {
        /// <summary>
        /// The initializer names the logger after Logger; the static constructor reassigns it to
        /// the same name, which readonly allows inside a static constructor.
        /// </summary>
        public static readonly ILog Log = log4net.LogManager.GetLogger
            (MethodBase.GetCurrentMethod().DeclaringType);

        static Logger()
        {
            // Configure with no arguments reads the log4net section of the application's config
            // file.
            Log = LogManager.GetLogger(typeof(Logger));
		   	 log4net.Config.XmlConfigurator.Configure();
        }
        /// <summary>
        /// ThreadStatic on the backing field gives each thread its own value; a value set on a
        /// pooled thread stays there until overwritten and is logged by later writes on that
        /// thread.
        /// </summary>
        [field: ThreadStatic]
        public static string RawUrl { get; set; }
        [field: ThreadStatic]
        public static string StackTrace { get; set; }
        [field: ThreadStatic]
        public static string RefererUrl { get; set; }
        [field: ThreadStatic]
        public static string TargetSite { get; set; }
        /// <summary>
        /// Defaults to 0 on a thread that never set it, and 0 is logged as is.
        /// </summary>
        [field: ThreadStatic]
        public static int Ng_ProfileId { get; set; }
        [field: ThreadStatic]
        public static string RefererIP { get; set; }

        public static void Debug(object msg)
        {
            SetContextProperties();
            Log.Debug(msg);
            // Freeing the slot after each write drops every logical-thread property, including any
            // set elsewhere, so nothing stamped here carries into later logging on the same call
            // context.
            CallContext.FreeNamedDataSlot("log4net.Util.LogicalThreadContextProperties");
        }

        public static void Error(object msg)
        {
            SetContextProperties();
            Log.Error(msg);
            CallContext.FreeNamedDataSlot("log4net.Util.LogicalThreadContextProperties");
        }
        public static void Error(object msg, Exception ex)
        {
            SetContextProperties();
            Log.Error(msg, ex);
            CallContext.FreeNamedDataSlot("log4net.Util.LogicalThreadContextProperties");
        }

        public static void Error(Exception ex)
        {
            SetContextProperties();
            // The exception's message becomes the log message, and the exception itself supplies
            // the logged details.
            Log.Error(ex.Message, ex);
            CallContext.FreeNamedDataSlot("log4net.Util.LogicalThreadContextProperties");
        }

        public static void Error(HttpRequestMessage request, Exception ex)
        {
            // WARNING: This error logging is intended for API message controllers.
            SetContextProperties(request, ex);
            Log.Error(ex.Message, ex);
            CallContext.FreeNamedDataSlot("log4net.Util.LogicalThreadContextProperties");
        }

        public static void Info(object msg)
        {
            SetContextProperties();
            Log.Info(msg);
            CallContext.FreeNamedDataSlot("log4net.Util.LogicalThreadContextProperties");
        }

        public static void Info(HttpRequestMessage request, string msg)
        {
            SetContextProperties(request, msg);
            Log.Info(msg);
            CallContext.FreeNamedDataSlot("log4net.Util.LogicalThreadContextProperties");
        }

        private static void SetContextProperties()
        {
            // Empty or null thread-static values become "" so layouts print a blank; AppName is
            // passed through unchanged and is null when the setting is missing.
            LogicalThreadContext.Properties["AppName"] = ConfigurationManager.AppSettings["AppName"];//Need to configure this in the config file.
            LogicalThreadContext.Properties["StackTrace"] = (string.IsNullOrEmpty(StackTrace) ? "" : StackTrace);
            LogicalThreadContext.Properties["RefererURL"] = (string.IsNullOrEmpty(RefererUrl) ? "" : RefererUrl);
            LogicalThreadContext.Properties["RefererIP"] = (string.IsNullOrEmpty(RefererIP) ? "" : RefererIP);
            LogicalThreadContext.Properties["TargetSite"] = (string.IsNullOrEmpty(TargetSite) ? "" : TargetSite);
            LogicalThreadContext.Properties["NG_ProfileID"] = Ng_ProfileId;
            LogicalThreadContext.Properties["Link"] = (string.IsNullOrEmpty(RawUrl) ? "" : RawUrl);
        }

        private static void SetContextProperties(HttpRequestMessage request, Exception ex)
        {
            // With a request, only AppName, StackTrace, NG_ProfileID and Link are set: Link is the
            // request URI and StackTrace is the exception's trace, or "" when ex is null. Without
            // a request, the thread-static values are used instead.
            if (request != null)
            {
                LogicalThreadContext.Properties["AppName"] = ConfigurationManager.AppSettings["AppName"];//Need to configure this in the config file.
                LogicalThreadContext.Properties["StackTrace"] = (ex != null ? ex.StackTrace : "");
                LogicalThreadContext.Properties["NG_ProfileID"] = Ng_ProfileId;
                LogicalThreadContext.Properties["Link"] = request.RequestUri.ToString();
            }
            else
            {
                SetContextProperties();
            }
        }

        private static void SetContextProperties(System.Net.Http.HttpRequestMessage request, string msg)
        {
            if (request != null)
            {
                LogicalThreadContext.Properties["AppName"] = ConfigurationManager.AppSettings["AppName"];//Need to configure this in the config file.
                // Here the StackTrace property carries the message text rather than a trace; a
                // null or empty message gives "".
                LogicalThreadContext.Properties["StackTrace"] = (string.IsNullOrEmpty(msg) ? "" : msg);
                LogicalThreadContext.Properties["NG_ProfileID"] = Ng_ProfileId;
                LogicalThreadContext.Properties["Link"] = request.RequestUri.ToString();
            }
            else
            {
                SetContextProperties();
            }
        }

    }
}
