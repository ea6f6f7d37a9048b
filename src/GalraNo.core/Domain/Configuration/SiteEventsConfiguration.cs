/*
 * Maps one event to one site, with ID as the generated key. EventsService looks for such a row to
 * put an event on a site's lists.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GalraNo.core.Domain.Configuration
{
    public class SiteEventsConfiguration
    {
        [Key]
        public int ID { get; set; }
        public int SiteId { get; set; }
        public int EventID { get; set; }
        public int CreatedID { get; set; }
        public DateTime CreatedDate { get; set; }
        public int UpdatedID { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
