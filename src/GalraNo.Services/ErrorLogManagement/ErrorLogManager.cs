/*
 * Logs an error by writing an ErrorLog row without any injected dependencies. Each static Add
 * builds a new NopObjectContext for the name NGWebSqlConnection and an EfRepository over ErrorLog,
 * then inserts the row. The insert sets errorLog.ErrorID to the generated key. If that name is not
 * configured, the name itself is used as the connection string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using GalraNo.Data;

namespace GalraNo.Services.ErrorLogManagement
{
    public class ErrorLog
    {
        [Key]
        public int ErrorID { get; set; }
        public string AppName { get; set; }
        public DateTime ErrorDateTime { get; set; }
        public string ErrorMsg { get; set; }
        public string ErrorSource { get; set; }
        public string Link { get; set; }
        public int? NG_ProfileID { get; set; }
        public string RefererIP { get; set; }
        public string RefererURL { get; set; }
        public string StackTrace { get; set; }
        public string TargetSite { get; set; }
    }

    public static class ErrorLogManager
    {
        public static void Add(ErrorLog errorLog)
        {
            new EfRepository<ErrorLog>(new NopObjectContext("NGWebSqlConnection")).Insert(errorLog);
        }
    }
}
