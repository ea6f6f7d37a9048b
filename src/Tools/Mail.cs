/*
 * Holds email settings for two kinds of mail, the developer program and the marketplace, as static
 * fields read from app settings and grouped in nested classes.
 */
using System.Configuration;
using System.Web;
using System.Net.Mail;
using API.GalraNo.com.Tools;

namespace API.GalraNo.com.Tools
{
    public class Mail {
        public Mail() {
        }

        /// <summary>
        /// Api Developer Program
        /// </summary>
        public class DevProgram
        {
            /// <summary>
            /// Static initializers run once, the first time DevProgram is used, so setting changes
            /// made later in the running app are not picked up. A missing key leaves its field
            /// null, which MailProvider.Validate rejects.
            /// </summary>
            public static string TestReceivers = ConfigurationManager.AppSettings["ApiEmailTestTargets"];
            public static string Receivers = ConfigurationManager.AppSettings["ApiEmailTargets"];
            public static string Subject = ConfigurationManager.AppSettings["ApiEmailSubject"];
            public static string Sender = ConfigurationManager.AppSettings["EmailSender"];
            public static string Body = ConfigurationManager.AppSettings["ApiEmailBody"];
        }

        /// <summary>
        /// API Marketplace
        /// </summary>
        public class Marketplace{
            public static string TestReceivers = ConfigurationManager.AppSettings["MPEmailTestTargets"];
            public static string Receivers = ConfigurationManager.AppSettings["MPEmailTargets"];
            public static string Subject = ConfigurationManager.AppSettings["MPEmailSubject"];
            /// <summary>
            /// Both groups read the same EmailSender key for the sender address.
            /// </summary>
            public static string Sender = ConfigurationManager.AppSettings["EmailSender"];
            public static string Body = ConfigurationManager.AppSettings["MPEmailBody"];
        }        
    }
}
