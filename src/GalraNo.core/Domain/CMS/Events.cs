/*
 * The event row in table Events, as read by EventsService's queries. [Key] marks EventID as the
 * generated key. Media is [NotMapped], so inserts and updates leave it out and it stays null when
 * an event is loaded.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GalraNo.core.Domain.CMS
{
    public class Events
    {
        [Key]
        public int EventID { get; set; }
        public string EventName { get; set; }
        public string EventShortName { get; set; }
        public string EventType { get; set; }
        public string WebinarType { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public string LongDescription { get; set; }
        public string EventStatus { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Kept apart from StartDate. The list queries sort by StartDate, then StartTime.
        /// </summary>
        public DateTime? StartTime { get; set; }
        /// <summary>
        /// When this is null, StartDate decides whether the event is still current.
        /// </summary>
        public DateTime? EndDate { get; set; }
        public DateTime? EndTime { get; set; }
        public bool Enabled { get; set; }
        public bool Featured { get; set; }
        public bool HomePage { get; set; }
        public string ThirdPartyURL { get; set; }
        public int? FooterImageRefID { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime UpdatedDate { get; set; }

        [NotMapped]
        public MediaModel Media { get; set; }
    }
}
