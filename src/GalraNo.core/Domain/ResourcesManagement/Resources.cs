/*
 * Three resource shapes: the full Resources row with its generated key, the Resource projection
 * that ResourcesService fills from a joined query, and a tag with its generated key. Resource has
 * no [Key] and holds only the five columns that GetAllUpdated selects.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace GalraNo.core.Domain.ResourcesManagement
{
    public class Resources
    {
        [Key]
        public int ResourceID { get; set; }
        public string Title { get; set; }
        public string PartNumber { get; set; }
        public int MarketManagerId { get; set; }
        public string URL { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Orders a site's resource listing, ahead of ResourceID.
        /// </summary>
        public int SortOrder { get; set; }
        public string Description { get; set; }
        public int CreatedID { get; set; }
        public DateTime CreatedDate { get; set; }
        public int UpdatedID { get; set; }
        public DateTime UpdatedDate { get; set; }
    }

    /// <summary>
    /// A resource as one site lists it.
    /// </summary>
    public class Resource
    {
        public int ResourceID { get; set; }
        public string Title { get; set; }
        public string URL { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
    }

    public class ResourceTags
    {
        [Key]
        public int TagID { get; set; }
        public string TagName { get; set; }
    }
}
