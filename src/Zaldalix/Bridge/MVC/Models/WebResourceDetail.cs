/*
 * Detail shape for one web resource and its tags; the audit fields record the creator and updater
 * by numeric id and timestamp. Tags is an interface-typed list and stays null unless whoever fills
 * the object sets it.
 */
using System;
using System.Collections.Generic;
using GalraNo.core.Domain.ResourcesManagement;


namespace Zaldalix.Bridge.MVC.Models
{
   public class WebResourceDetail
    {
        public int ResourceID { get; set; }
        public string Title { get; set; }
        public string PartNumber { get; set; }
        public int MarketManagerId { get; set; }
        public string URL { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public int SortOrder { get; set; }
        public string Description { get; set; }
        public int CreatedID { get; set; }
        public DateTime CreatedDate { get; set; }
        public int UpdatedID { get; set; }
        public DateTime UpdatedDate { get; set; }

        public IList<ResourceTags> Tags { get; set; }
    }
}
