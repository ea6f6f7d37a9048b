/*
 * Payer list data as a RESPONSE array of entries; both payer list creators write NPAY, CFRM and
 * the five type flags and skip KUID.
 */
namespace API.GalraNo.com.Models
{
    public class PayerList
    {
        public RESPONSE[] RESPONSE { get; set; }
    }

    public class RESPONSE
    {
        public string NPAY { get; set; }
        public string KUID { get; set; }
        public string CFRM { get; set; }
        public string PROFESSIONAL { get; set; }
        public string INSTITUTIONAL { get; set; }
        public string DENTAL { get; set; }
        public string ERA { get; set; }
        public string ELIGIBILITY { get; set; }
    }
}
