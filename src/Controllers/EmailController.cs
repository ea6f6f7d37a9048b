/*
 * Sends mail for web forms and calendar invites using SMTP settings from the mailSettings/current
 * config section. Plain messages go through SendEmails, which takes the sender from app settings
 * and adds each recipient and an optional attachment. If the send fails, it writes the error and
 * stack trace to a timestamped file under App_Data/Logs and returns HTTP 500. The authorized
 * invite endpoint parses start and end times, and SendInvite attaches iCalendar text from
 * GenerateInvite as a text/calendar alternate view. Both paths get their SmtpClient from
 * GetSettings.
 */
using System;
using System.Net.Mail;
using  GalraNo.core.Domain;
using GalraNo.Services;
using GalraNo.Services.CMS;
using System.Web.Http;
using System.Configuration;
using System.Text;
using GalraNo.Services.ResourcesManagement;
using System.Web.Hosting;
using System.Globalization;
using System.Net.Mime;
using API.GalraNo.com.Models;
using API.GalraNo.com.Tools;
using System.Web;


namespace API.GalraNo.com.Controllers
{
    public class EmailController : ApiController
    {
        /// <summary>
        /// Body of the invite request, bound from JSON into public fields. recipients is a
        /// comma-separated list, and the two times are strings parsed by HimssFormEmail.
        /// </summary>
        public class HIMSSEMAIL
        {
            public string subject;
            public string body;
            public string recipients;
            public string location;
            public string chosenStart;
            public string chosenEnd;
        }

        [Route("api/v1/sessionpresenterform")]
        public void SessionPresenterFormSubmission(SessionPresenterFormModel formData)
        {
            // Each field becomes one labelled line of a plain-text body; string.Format writes null
            // fields as empty text.
            var body = string.Format("Presenter(s): {0}\nContact Email: {1}\nCompany: {2}\nSession Title: {3}\nObjectives: {4}\nDescription: {5}", formData.Names, formData.Email, formData.Company, formData.Title, formData.Objectives, formData.Description);
            // The recipients are fixed here and are not taken from the form.
            SendEmails("Session Presenter Submission", body, new string[] {"presenter-review@mail.example", "events-team@mail.example"});
        }
        [Route("api/v1/emailtest")]
        public void EmailTest(string pass){
            // Mail goes out only when pass equals this literal; otherwise the action returns
            // without sending anything.
            if (pass == "YOUR_TEST_PASSWORD")
            {
                SendEmails("test", "test", new string[] { "presenter-review@mail.example" });
            }
            
        }

        /// <summary>
        /// Authorize requires an authenticated caller; none of the other actions in this controller
        /// carry it.
        /// </summary>
        [Authorize]
        [Route("api/v1/himmsformemail")]
        public void HimssFormEmail([FromBody]HIMSSEMAIL himssemail)
        {
            // Parse throws on null or unreadable text, and nothing here catches it, so the caller
            // gets a server error.
            DateTime chosenStart = DateTime.Parse(himssemail.chosenStart, CultureInfo.InvariantCulture);
            DateTime chosenEnd = DateTime.Parse(himssemail.chosenEnd, CultureInfo.InvariantCulture);
            SendInvite(himssemail.subject, himssemail.body,himssemail.recipients, himssemail.location, chosenStart, chosenEnd);
            
        }


        private void SendInvite(string subject, string body, string toAddress, string location, DateTime startTime, DateTime endTime)
        {
            var appDataPath = HostingEnvironment.MapPath("~/App_Data/Logs/");
            System.IO.File.WriteAllText(appDataPath + "EmailError-" + Utils.DateTimeStamp + ".txt", subject);

            using (MailMessage mailMessage = new MailMessage())
            {
                mailMessage.From = new MailAddress("webteam@mail.example", "GalraNo Web Team");

                // Each comma-separated part becomes a To address. MailAddress throws on any part
                // that is not an address, such as the empty entry left by a trailing comma.
                foreach (string address in toAddress.Split(','))
                {
                    mailMessage.To.Add(new MailAddress(address));
                }

                // The Content-class header marks the message as a calendar message for clients
                // that check it.
                mailMessage.Headers.Add("Content-class", "urn:content-classes:calendarmessage");

                mailMessage.Subject = subject;
                mailMessage.Body = body;
                // GenerateInvite reads Body, Subject, From and the first To entry, so all of them
                // must be set before this call.
                string calendarInvite = GenerateInvite(mailMessage, startTime, endTime, location);

                // The config section is cast to SmtpSection; GetSettings reads host, port,
                // credentials, delivery method and SSL from it.
                var smtpSettings = (System.Net.Configuration.SmtpSection)ConfigurationManager.GetSection("mailSettings/current");

                using (var smtpClient = GetSettings(smtpSettings))
                {
                    ContentType contype = new ContentType("text/calendar");
                    // method=REQUEST matches METHOD:REQUEST in the calendar text, so mail clients
                    // present the message as an invitation.
                    contype.Parameters.Add("method", "REQUEST");
                    contype.Parameters.Add("name", "Meeting.ics");

                    AlternateView avCal = AlternateView.CreateAlternateViewFromString(calendarInvite, contype);
                    mailMessage.AlternateViews.Add(avCal);

                    // Unlike SendEmails, a failure here is neither caught nor written to a log
                    // file.
                    smtpClient.Send(mailMessage);
                }
            }
        }

        /// <summary>
        /// Builds the iCalendar text one line at a time, with InvariantCulture keeping the
        /// formatted values culture-neutral. A new GUID gives every invite its own UID, so each
        /// send is a distinct event rather than an update to an earlier one.
        /// </summary>
        private string GenerateInvite(MailMessage mailMessage, DateTime startTime, DateTime endTime, string location)
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine("BEGIN:VCALENDAR");
            str.AppendLine("PRODID:-//Schedule a Meeting");
            str.AppendLine("VERSION:2.0");
            str.AppendLine("METHOD:REQUEST");
            str.AppendLine("BEGIN:VEVENT");
            // DateTime.Parse without a zone gives Unspecified kind, and ToUniversalTime treats
            // that as server local time before the Z suffix is written.
            str.AppendLine(string.Format(CultureInfo.InvariantCulture, "DTSTART:{0:yyyyMMddTHHmmssZ}", startTime.ToUniversalTime()));
            str.AppendLine(string.Format(CultureInfo.InvariantCulture, "DTSTAMP:{0:yyyyMMddTHHmmssZ}", DateTime.UtcNow));
            str.AppendLine(string.Format(CultureInfo.InvariantCulture, "DTEND:{0:yyyyMMddTHHmmssZ}", endTime.ToUniversalTime()));
            str.AppendLine(string.Format(CultureInfo.InvariantCulture, "LOCATION:{0}", location));
            str.AppendLine(string.Format(CultureInfo.InvariantCulture, "UID:{0}", Guid.NewGuid()));
            str.AppendLine(string.Format(CultureInfo.InvariantCulture, "DESCRIPTION:{0}", mailMessage.Body));
            str.AppendLine(string.Format(CultureInfo.InvariantCulture, "X-ALT-DESC;FMTTYPE=text/html:{0}", mailMessage.Body));
            str.AppendLine(string.Format(CultureInfo.InvariantCulture, "SUMMARY:{0}", mailMessage.Subject));
            str.AppendLine(string.Format(CultureInfo.InvariantCulture, "ORGANIZER:MAILTO:{0}", mailMessage.From.Address));

            // Only the first recipient is listed as attendee. DisplayName is empty for addresses
            // parsed without a name, which gives CN="".
            str.AppendLine(string.Format(CultureInfo.InvariantCulture, "ATTENDEE;CN=\"{0}\";RSVP=TRUE:mailto:{1}", mailMessage.To[0].DisplayName, mailMessage.To[0].Address));

            str.AppendLine("BEGIN:VALARM");
            // The reminder fires 15 minutes before the start time.
            str.AppendLine("TRIGGER:-PT15M");
            str.AppendLine("ACTION:DISPLAY");
            str.AppendLine("DESCRIPTION:Reminder");
            str.AppendLine("END:VALARM");
            str.AppendLine("END:VEVENT");
            str.AppendLine("END:VCALENDAR");
            return str.ToString();
        }

        /// <summary>
        /// An empty filePath, the default, means no attachment is added.
        /// </summary>
        private void SendEmails(string subject, string body, string[] recipients, string filePath = "")
        {
            var mailMessage = new MailMessage();
            // The sender address and display name come from the EmailSender and smtpDisplayName
            // app settings.
            mailMessage.From = new MailAddress(ConfigurationManager.AppSettings["EmailSender"],
                ConfigurationManager.AppSettings["smtpDisplayName"]);


            foreach (var recipient in recipients)
            {
                mailMessage.To.Add(recipient);
            }

            var smtpSettings = (System.Net.Configuration.SmtpSection)ConfigurationManager.GetSection("mailSettings/current");

            using (var smtpClient = GetSettings(smtpSettings))
            {

                mailMessage.Subject = subject;
                mailMessage.Body = body;

                if (!string.IsNullOrEmpty(filePath))
                {
                    mailMessage.Attachments.Add(new Attachment(filePath));
                }

                // Only the send is guarded; exceptions thrown while building the message above
                // propagate without being logged.
                try
                {
                    smtpClient.Send(mailMessage);
                }
                catch (Exception e)
                {
                    var appDataPath = HostingEnvironment.MapPath("~/App_Data/Logs/");
                    var emailmessage = e.Message + "\n" + e.StackTrace;
                    // Writes one file per failure, named with Utils.DateTimeStamp; WriteAllText
                    // overwrites any existing file with the same stamp.
                    System.IO.File.WriteAllText(appDataPath + "EmailError-" + Utils.DateTimeStamp + ".txt", emailmessage);
                    throw new HttpResponseException(System.Net.HttpStatusCode.InternalServerError);
                }
            }
        }

        /// <summary>
        /// Creates a new client from the section's Network settings on each call; callers dispose
        /// it through using.
        /// </summary>
        private static SmtpClient GetSettings(System.Net.Configuration.SmtpSection smtpSettings)
        {
            return new SmtpClient(smtpSettings.Network.Host, smtpSettings.Network.Port)
            {
                UseDefaultCredentials = smtpSettings.Network.DefaultCredentials,
                Credentials = new System.Net.NetworkCredential(smtpSettings.Network.UserName, smtpSettings.Network.Password),
                DeliveryMethod = smtpSettings.DeliveryMethod,
                EnableSsl = smtpSettings.Network.EnableSsl
            };
        }
    }
}
