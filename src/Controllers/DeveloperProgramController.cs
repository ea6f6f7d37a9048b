/*
 * Handles developer program signups. The bound form is flattened to CSV by ToLongCsv, the base
 * controller's dev program mail settings are filled using the company name, and the mail is sent
 * with that CSV. Any exception in these steps is logged with the request and turned into HTTP 500,
 * so callers get either "success" or a 500.
 */
using System;
using System.Web.Http;
using API.GalraNo.com.Tools;
using System.Net.Http.Formatting;
using System.Net;
using API.GalraNo.com.Helper;

namespace API.GalraNo.com.Controllers
{
    public class DeveloperProgramController : BaseController
    {
        [Route("api/v1/devportal")]
        public string Index(DeveloperProgramForm form)
        {
            try
            {
                string csvValues = form.ToLongCsv();
                
                // send mail
                PopulateDevProgramEmailProps(form.CompanyName);
                // Has to follow the populate call, because SendEmail reads the properties that
                // call set.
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
