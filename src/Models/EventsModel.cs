/*
 * Data shape for an event, with no behaviour of its own. StartDate, CreatedDate and UpdatedDate
 * always hold a value, which is DateTime.MinValue when unset. The end date and both times are
 * nullable and may be absent, and the times are full DateTime values.
 */
using System;

namespace API.GalraNo.com.Models
{
    public class EventsModel
    {
        public int EventID { get; set; }
        public string EventName { get; set; }
        public string EventShortName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Location { get; set; }
        public string EventType { get; set; }
        public string EventStatus { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string ExternalURL { get; set; }
        public string Description { get; set; }
        public string LongDescription { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
