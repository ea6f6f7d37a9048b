/*
 * Holds the developer program signup form. Web API binds the posted fields by name onto the string
 * properties, and the controller turns the instance into CSV for mail. Every property is a plain
 * string with no validation, so fields absent from the request stay null. The class also carries a
 * private table of numeric option codes mapped to state names.
 */
using System.Collections.Generic;

namespace API.GalraNo.com
{
    public class DeveloperProgramForm
    {
        /// <summary>
        /// Maps numeric option codes, which rise in steps of 2, to state names; the first code maps
        /// to an empty string.
        /// </summary>
        Dictionary<string, string> states;

        public DeveloperProgramForm()
        {
            // Built in the constructor, so every bound form holds its own 52-entry copy: the empty
            // entry, 50 states and the District of Columbia.
            this.states = new Dictionary<string, string> {
                {"876794", ""}, {"876796", "Alabama"}, {"876798", "Alaska"}, {"876800", "Arizona"}, {"876802", "Arkansas"}, {"876804", "California"}, {"876806", "Colorado"}, {"876808", "Connecticut"}, {"876810", "Delaware"}, {"876812", "District of Columbia"}, {"876814", "Florida"}, {"876816", "Georgia"}, {"876818", "Hawaii"}, {"876820", "Idaho"}, {"876822", "Illinois"}, {"876824", "Indiana"}, {"876826", "Iowa"}, {"876828", "Kansas"}, {"876830", "Kentucky"}, {"876832", "Louisiana"}, {"876834", "Maine"}, {"876836", "Maryland"}, {"876838", "Massachusetts"}, {"876840", "Michigan"}, {"876842", "Minnesota"}, {"876844", "Mississippi"}, {"876846", "Missouri"}, {"876848", "Montana"}, {"876850", "Nebraska"}, {"876852", "Nevada"}, {"876854", "New Hampshire"}, {"876856", "New Jersey"}, {"876858", "New Mexico"}, {"876860", "New York"}, {"876862", "North Carolina"}, {"876864", "North Dakota"}, {"876866", "Ohio"}, {"876868", "Oklahoma"}, {"876870", "Oregon"}, {"876872", "Pennsylvania"}, {"876874", "Rhode Island"}, {"876876", "South Carolina"}, {"876878", "South Dakota"}, {"876880", "Tennessee"}, {"876882", "Texas"}, {"876884", "Utah"}, {"876886", "Vermont"}, {"876888", "Virginia"}, {"876890", "Washington"}, {"876892", "West Virginia"}, {"876894", "Wisconsin"}, {"876896", "Wyoming"}
            };
        }


        /// <summary>
        /// CompanyName also feeds the attachment file name through PopulateDevProgramEmailProps.
        /// </summary>
        public string CompanyName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string CompanyWebsite { get; set; }
        public string ContactName { get; set; }
        public string ContactEmail { get; set; }
        public string IsClient { get; set; }
        public string Discussions { get; set; }
        public string Affiliated { get; set; }
        public string AppDetail { get; set; }
        public string Similar { get; set; }
        public string Distribute { get; set; }
        public string Licensing { get; set; }
        public string DataElements { get; set; }
        public string DataElementsInsert { get; set; }
        public string SupportFHIR { get; set; }
        public string SupportSMART { get; set; }
        public string Deployment { get; set; }
        public string LogonProcess { get; set; }
        public string SSO { get; set; }
        public string Ready { get; set; }
        public string Support { get; set; }
        public string Considerations { get; set; }
        public string Monetize { get; set; }
    }
}
