/*
 * Rows read by the UGM services: sessions, sponsors, live polls and attendees, each with a [Key]
 * id. Year is stored as text. Sessions are listed by SessionDate, then StartTime, which are
 * separate DateTime values.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GalraNo.core.Domain.UGM
{
    public class Session
    {
        [Key]
        public int SessionID { get; set; }
        public string Year { get; set; }
        public string Company { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Room { get; set; }
        public DateTime SessionDate { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public class Sponsor
    {
        [Key]
        public int SponsorID { get; set; }
        public string Name { get; set; }
        public string Level { get; set; }
        public string LogoURL { get; set; }
        public string WebsiteURL { get; set; }
    }

    public class LivePolling
    {
        [Key]
        public int PollID { get; set; }
        public string Question { get; set; }
        public string Answers { get; set; }
        public bool Active { get; set; }
    }

    public class Attendee
    {
        [Key]
        public int AttendeeID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// The field AttendeeService looks attendees up by.
        /// </summary>
        public string Email { get; set; }
        public string Company { get; set; }
    }
}
