/*
 * Accepts a marketplace testimonial as raw form data and flattens its fields to CSV with
 * ToLongCsv. It fills the base controller's marketplace mail settings using the AppName field for
 * the subject and file name, then sends the mail. Failures are logged with the request and
 * returned as HTTP 500.
 */
using System;
using System.Web.Http;
using API.GalraNo.com.Tools;
using System.Net.Http.Formatting;
using System.Net.Http;
using System.Net;
using API.GalraNo.com.Helper;

namespace API.GalraNo.com.Controllers
{
    public class MarketplaceController : BaseController
    {
        [Route("api/marketplace/testimonial")]
        public string Testimonial([FromBody]FormDataCollection form)
        {
            try
            {
                string csvValues = form.ToLongCsv();
                
                // send mail
                PopulateMarketplaceEmailProps(form.Get("AppName"));
                // Must run after the populate step. A missing AppName field makes form.Get return
                // null, which removes the {AppName} placeholder from the subject.
                SendEmail(csvValues);
                return "success";
            }
            catch (Exception ex)
            {
                Logger.Error(Request, ex);
                throw new HttpResponseException(HttpStatusCode.InternalServerError);
            }
        }
    }
}
