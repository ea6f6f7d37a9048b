/*
 * Collects mail settings for form-handling controllers and hands them to a MailProvider. A derived
 * action first calls one of the Populate methods. That method fills the six public email
 * properties from Mail configuration and picks live or test receivers from Utils.IsLocal and
 * Utils.IsTest. The action then calls SendEmail, which copies those properties onto the mailer and
 * passes along the CSV text and file name. The properties are per-instance state, so the populate
 * call must come first on the same controller instance, or the mailer receives nulls.
 */
using System;
using System.Web.Http;
using API.GalraNo.com.Tools;
using API.GalraNo.com.Providers;
using System.Net.Http.Formatting;

namespace API.GalraNo.com.Controllers
{
    public class BaseController : ApiController
    {
        /// <summary>
        /// One MailProvider per controller instance; SendEmail overwrites its From, To, Subject and
        /// Body on every call.
        /// </summary>
        MailProvider mailer;

        public BaseController()
        {
            mailer = new MailProvider();
        }

        public string EmailBody { get; set; }
        public string EmailSubject { get; set; }
        public string EmailFrom { get; set; }
        public string EmailTo { get; set; }
        public string EmailFilePath { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// NonAction stops Web API from exposing this public method as an endpoint. The CSV text
        /// and FileName go straight to MailProvider.SendEmail, and csvValues defaults to null.
        /// </summary>
        [NonAction]
        public void SendEmail(string csvValues = null)
        {
            mailer.From = EmailFrom;
            mailer.To = EmailTo;
            mailer.Subject = EmailSubject;
            mailer.Body = EmailBody;
            mailer.SendEmail(csvValues, FileName);
        }

        [NonAction]
        public void PopulateDevProgramEmailProps(string companyName)
        {
            EmailTo = GetDevProgramReceivers();
            EmailFrom = Mail.DevProgram.Sender;
            EmailSubject = Mail.DevProgram.Subject;
            EmailBody = Mail.DevProgram.Body;
            FileName = Utils.GetFileName(ContextNames.ApiForm, companyName);
        }

        [NonAction]
        public void PopulateMarketplaceEmailProps(string appName)
        {
            EmailTo = GetMarketplaceReceivers();
            EmailFrom = Mail.Marketplace.Sender;
            // Only the subject is templated, and every {AppName} is replaced. A subject "New
            // {AppName}" with appName "Notes" becomes "New Notes", and a null appName simply
            // removes the placeholder.
            EmailSubject = Mail.Marketplace.Subject.Replace("{AppName}", appName);
            EmailBody = Mail.Marketplace.Body;
            FileName = Utils.GetFileName(ContextNames.Marketplace, appName);
        }

        /// <summary>
        /// Live receivers are used only when the app is neither local nor test; either flag
        /// switches to TestReceivers.
        /// </summary>
        string GetDevProgramReceivers()
        {
            if (!Utils.IsLocal && !Utils.IsTest)
                return Mail.DevProgram.Receivers;
            else
                return Mail.DevProgram.TestReceivers;
        }

        string GetMarketplaceReceivers()
        {
            if (!Utils.IsLocal && !Utils.IsTest)
                return Mail.Marketplace.Receivers;
            else
                return Mail.Marketplace.TestReceivers;
        }
    }

    /// <summary>
    /// Labels passed to Utils.GetFileName together with the company or app name when the file name
    /// is built.
    /// </summary>
    public class ContextNames
    {
        public static readonly string ApiForm = "api_onboarding";
        public static readonly string Marketplace = "marketplace";
    }
}
