/*
 * Plain form fields for a session presenter submission; no attributes are applied, so model
 * binding runs no validation on them.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace API.GalraNo.com.Models
{
    public class SessionPresenterFormModel
    {
        public string Names { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public string Title { get; set; }
        public string Objectives { get; set; }
        public string Description { get; set; }
    }
}
