/*
 * A news row. NewsID is the generated key, and SiteID ties the item to the site whose lists
 * include it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GalraNo.core.Domain.CMS
{
    public class News
    {
        [Key]
        public int NewsID { get; set; }
        public int SiteID { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public string Body { get; set; }
        public string URL { get; set; }
        public DateTime Date { get; set; }
    }
}
