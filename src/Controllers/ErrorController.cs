/*
 * Receives an error report as an ErrorLogModel, copies its fields into an ErrorLog and stores it
 * through ErrorLogManager. The JSON reply is "Success", or, when that step throws, the exception's
 * message after the exception is logged.
 */
using System;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Results;
using API.GalraNo.com.Models;
using log4net;
using GalraNo.Services.ErrorLogManagement;

namespace API.GalraNo.com.Controllers
{
    [RoutePrefix("api/Error/{id}")]
    public class ErrorController : ApiController
    {
        readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public JsonResult<string> Post(ErrorLogModel errorLog)
        {
            try
            {
                // ErrorDateTime comes from the server's local clock, not from the report, so it
                // records when the report arrived rather than when the error happened.
                var err = new ErrorLog
                {
                    AppName = errorLog.AppName,
                    ErrorDateTime = DateTime.Now,
                    ErrorID = errorLog.ErrorID,
                    ErrorMsg = errorLog.ErrorMsg,
                    ErrorSource = errorLog.ErrorSource,
                    Link = errorLog.Link,
                    NG_ProfileID = errorLog.NG_ProfileID,
                    RefererIP = errorLog.RefererIP,
                    RefererURL = errorLog.RefererURL,
                    StackTrace = errorLog.StackTrace,
                    TargetSite = errorLog.TargetSite,
                };

                ErrorLogManager.Add(err);
                return Json("Success");
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return Json(ex.Message);
            }
        }
    }
}
