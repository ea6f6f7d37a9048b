/*
 * A stored media item. Its URL is what press release lists show as MediaURL, and MediaId is the
 * generated key.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GalraNo.core.Domain.MediaManagement
{
    public class Media
    {
        [Key]
        public int MediaId { get; set; }
        public string Title { get; set; }
        public string FileName { get; set; }
        public string MimeType { get; set; }
        public string URL { get; set; }
        public string AltText { get; set; }
        public DateTime? UpdatedDate { get; set; }
    }
}
