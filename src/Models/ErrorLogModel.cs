/*
 * Flat record of one logged error; its AppName, Link, StackTrace, RefererURL, RefererIP,
 * TargetSite and NG_ProfileID fields match the context property names that Logger sets.
 */
namespace API.GalraNo.com.Models
{
    public class ErrorLogModel
    {
        public int ErrorID { get; set; }
        public string AppName { get; set; }
        public string Link { get; set; }
        public string ErrorMsg { get; set; }
        public string ErrorSource { get; set; }
        public string StackTrace { get; set; }
        public string RefererURL { get; set; }
        public string RefererIP { get; set; }
        public string TargetSite { get; set; }
        public int? NG_ProfileID { get; set; }
    
    }
}
