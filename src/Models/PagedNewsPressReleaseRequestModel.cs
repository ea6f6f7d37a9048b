/*
 * Paging request shape: a year, an array of site ids, a page number and a page size, with no
 * validation.
 */
namespace API.GalraNo.com.Models
{
    public class PagedNewsPressReleaseRequestModel
    {
        public int Year { get; set; }
        public int[] Sites { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
    }
}
