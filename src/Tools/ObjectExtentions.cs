/*
 * Extension methods that turn objects into CSV text and JSON, plus small string checks. Wide CSV
 * puts public property names on a header row and their values on a single row below it. Long CSV
 * writes one name,value line per property or form field. Both escape values with CheckSymbols, and
 * the long forms also flatten line breaks. The JSON helpers use Json.NET with camel-case names by
 * default and return a value on failure instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http.Formatting;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;
using System.Text.RegularExpressions;

namespace API.GalraNo.com.Tools
{
    public static class ObjectExtentions {
        /// <summary>
        /// Properties come from the static type T, not the runtime type, so a derived object passed
        /// as its base type exports only the base properties.
        /// </summary>
        public static string ToWideCsv<T>(this T target) where T:class {
            var type = typeof(T);

            var properties = type.GetProperties().ToArray();
            var csv = new StringBuilder();
            var headString = string.Join(",", properties.Select(x => x.Name).ToArray());
            csv.AppendLine(headString);
            csv.AppendLine(getWideCsvFields(properties, target));

            return csv.ToString();
        }

        private static string getWideCsvFields(PropertyInfo[] properties, object o) {
            var sb = new StringBuilder();
            foreach (var prop in properties)
            {
                if(sb.Length > 0) {
                    sb.Append(",");
                }
                // Each value is escaped by CheckSymbols, and a null value writes no text.
                var propValue = prop.GetValue(o);
                if(propValue != null){
                    sb.Append(CheckSymbols(propValue.ToString()));
                }
            }

            return sb.ToString();
        }

        public static string ToLongCsv<T>(this T target) where T:class {
            var type = typeof(T);
            var propertyInfos = type.GetProperties().ToList();
            var csvdata = new StringBuilder();
            // A null target produces an empty string, because getPropValue returns null for it and
            // no line is appended.
            propertyInfos.ForEach(x => getLongCsvFields(x, target, ref csvdata));
            return csvdata.ToString();
        }

        public static string ToLongCsv(this FormDataCollection target) {
            var csvdata = new StringBuilder();
            var keys = target.ReadAsNameValueCollection().AllKeys;
            foreach(var key in keys)
            {
                // The scAction and scController keys are skipped, so only the remaining form
                // fields become rows.
                if(key == "scAction" || key == "scController"){ continue; }
                // Each row is the key, a comma, and the escaped value with line breaks turned into
                // spaces.
                string row = key + "," + RemoveNewLines(target[key].ToString().CheckSymbols());
                csvdata.AppendLine(row);
            }

            return csvdata.ToString();
        }

        private static void getLongCsvFields(PropertyInfo prop, object o, ref StringBuilder csvdata){
            var propValue = getPropValue(prop, o);
            if(propValue != null){
                csvdata.AppendLine(prop.Name + "," + propValue);
            }
        }

        private static string getPropValue(PropertyInfo prop, object o){
            try{
                if (o == null){ return null; }

                // A null property value becomes an empty string, so the property still gets a
                // "Name," line. When the value is present, GetValue is called twice.
                return prop.GetValue(o) == null
                       ? string.Empty
                       : RemoveNewLines(prop.GetValue(o).ToString().CheckSymbols());
            }
            catch (Exception ex){
                throw ex;
            }
        }

        /// <summary>
        /// Quotes are doubled first, then the value is wrapped in quotes if it contains a comma or
        /// a quote. For example, He said "hi", ok becomes "He said ""hi"", ok".
        /// </summary>
        public static string CheckSymbols(this string target) {
            if (target.Contains("\"")){
                target = target.Replace("\"", "\"\"");
            }

            if (target.Contains(",") || target.Contains("\"")){
                target = string.Format("\"{0}\"", target);
            }

            return target;
        }

        public static string RemoveNewLines(this string target)
        {
            // Only the exact Environment.NewLine sequence is replaced, so a lone line feed on
            // Windows stays in the text.
            return target.Replace(Environment.NewLine, " ");
        }

        public static string ToJson(this object target, bool useCamelCase = true) {
            if (target == null) {
                // A null target returns this fixed JSON message rather than the string null.
                return "{ \"message\": \"target object is null!\"}";
            }
            try {
                if (useCamelCase) {
                    return
                    JsonConvert.SerializeObject(target, getSettigns());
                }
                return
                    JsonConvert.SerializeObject(target);
            }
            catch (Exception ex) {
                // If serialization fails, the exception itself is serialized and returned, so
                // callers always get a string back.
                return JsonConvert.SerializeObject(ex);
            }
        }

        public static T FromJson<T>(this object jsonString, bool useCamelCase = true) where T : class {
            // Anything that is not a non-empty string, including null, returns default(T), which
            // is null because T is a class.
            if (String.IsNullOrEmpty(jsonString as string)) return default(T);
            StreamWriter streamWriter;
            try {
                if (useCamelCase) {
                    return
                        JsonConvert.DeserializeObject<T>(jsonString as string, getSettigns());
                }
                return
                    JsonConvert.DeserializeObject<T>(jsonString as string);
            }
            catch (Exception ex) {
                // Failures are appended to App_Data/Logs/Error.txt with the time, the request URL
                // and the base exception details, and then null is returned. This path needs
                // HttpContext.Current.
                string path = HttpContext.Current.Server.MapPath("~/App_Data/Logs/Error.txt");
                using (streamWriter = File.AppendText(path)) {
                    Exception inner = ex.GetBaseException();
                    streamWriter.WriteLine("\n=============");
                    streamWriter.WriteLine(DateTime.Now);
                    streamWriter.WriteLine(HttpContext.Current.Request.Url);
                    streamWriter.WriteLine(inner.Message);
                    streamWriter.WriteLine(inner.Source);
                    streamWriter.WriteLine(inner.StackTrace);
                }

                return default(T);
            }
        }

        private static JsonSerializerSettings getSettigns() {
            // A new settings object is built on each call. The camel-case resolver maps a property
            // such as FirstName to firstName.
            var settings = new JsonSerializerSettings {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            return settings;
        }

        public static bool HasValue(this string target) {
            // Returns false for null, empty and whitespace-only text. Because it is called as an
            // extension, it accepts a null receiver.
            return !String.IsNullOrEmpty(target) && !String.IsNullOrWhiteSpace(target);
        }

        public static bool IsEmpty(this string target) {
            return !target.HasValue();
        }

        public static string RemoveSymbolsAndSpaces(this string target) {
            // Characters other than ASCII letters, digits, spaces and hyphens are removed, then
            // spaces become hyphens, so My File (v2)! becomes My-File-v2.
            var rgx = new Regex("[^a-zA-Z0-9 -]");
            return rgx.Replace(target, string.Empty).Replace(" ", "-");
        }
    }
}
