/*
 * Sends a plain-text email, optionally with a CSV attachment, through an SMTP client built from
 * the mailSettings/current configuration section. Callers set From, To, Subject and Body, then
 * call one of the SendEmail overloads. Each overload first checks that all four fields hold
 * non-whitespace text and throws a field error otherwise. Any failure while sending is written to
 * a timestamped file under App_Data/Logs and then rethrown.
 */
using API.GalraNo.com.Tools;
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Web;
using System.Web.Hosting;

namespace API.GalraNo.com.Providers
{
    public class MailProvider {
        private MailMessage mail;

        public string From { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        /// <summary>
        /// These field initializers read HttpContext.Current, so an instance can only be created
        /// while a request is being handled. The host test is a substring match.
        /// </summary>
        private bool isTest = HttpContext.Current.Request.Url.Host.Contains("webservicestest");
        private bool isLocal = HttpContext.Current.Request.Url.Host.Contains("localhost");

        public MailProvider() {
            mail = new MailMessage();
        }

        public void SendEmail() {
            Validate();

            try {
                using(SmtpClient smtpServer = GetSettings()) {
                    // A fresh message is built from the four properties on each send and is
                    // disposed along with the client.
                    using(MailMessage msg = new MailMessage(From, To, Subject, Body)) {
                        smtpServer.Send(msg);
                    }
                }
            }
            catch(Exception ex) {
                SaveErrorMessage(ex);
                // A bare throw keeps the original stack trace after the error has been logged.
                throw;
            }
        }

        public void SendEmail(string csvContents, string fileName) {
            Validate();
            try {
                using(MemoryStream stream = new MemoryStream()) {
                    using(StreamWriter sw = new StreamWriter(stream)) {
                        using(SmtpClient smtpServer = GetSettings()) {
                            using(MailMessage msg = new MailMessage(From, To, Subject, Body)) {
                                // The CSV text is written and flushed into the memory stream, then
                                // the stream is rewound to position 0 so the attachment reads from
                                // the start. The nesting keeps the stream open until Send
                                // completes.
                                sw.WriteLine(csvContents);
                                sw.Flush();
                                stream.Position = 0;
                                // With null or whitespace contents, the message is sent with no
                                // attachment.
                                if(csvContents.HasValue()) {
                                    msg.Attachments.Add(new Attachment(stream, fileName, "text/csv"));
                                }

                                smtpServer.Send(msg);
                            }
                        }
                    }
                }
            }
            catch(Exception ex) {
                SaveErrorMessage(ex);
                throw;
            }
        }

        /// <summary>
        /// The checks run in this order, so only the first empty field is reported.
        /// </summary>
        private void Validate() {
            if(From.IsEmpty()) {
                throw Utils.FieldError("From");
            }
            if(To.IsEmpty()) {
                throw Utils.FieldError("To");
            }
            if(Subject.IsEmpty()) {
                throw Utils.FieldError("Subject");
            }
            if(Body.IsEmpty()) {
                throw Utils.FieldError("Body");
            }
        }

        private void AddReceivers() {
            // Splits a semicolon-separated list and drops empty entries, such as the one after a
            // trailing semicolon.
            string[] receivers = To.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            foreach(string receiver in receivers) {
                mail.To.Add(receiver);
            }
        }

        private void SaveErrorMessage(Exception ex) {
            string path = HostingEnvironment.MapPath("~/App_Data/Logs/");
            string errorStr = ex.Message + "\n" + ex.StackTrace;

            // The file name is EmailError- followed by Utils.DateTimeStamp. WriteAllText replaces
            // any existing file with the same name.
            File.WriteAllText(path + "EmailError-" + Utils.DateTimeStamp + ".txt", errorStr);
        }

        private static SmtpClient GetSettings() {
            // Host, port, credentials, delivery method and SSL all come from this section. The
            // caller disposes the returned client.
            var settings = (System.Net.Configuration.SmtpSection)System.Configuration.ConfigurationManager.GetSection("mailSettings/current");

            var smtpServer = new SmtpClient(settings.Network.Host, settings.Network.Port);
            smtpServer.UseDefaultCredentials = settings.Network.DefaultCredentials;
            smtpServer.Credentials = new NetworkCredential(settings.Network.UserName, settings.Network.Password);
            smtpServer.DeliveryMethod = settings.DeliveryMethod;
            smtpServer.EnableSsl = settings.Network.EnableSsl;

            return smtpServer;
        }
    }
}
