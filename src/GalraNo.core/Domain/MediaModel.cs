/*
 * Holds only a media id. Events carries one as a property that is not stored.
 */
namespace GalraNo.core.Domain
{
    public class MediaModel
    {
        public int MediaId { get; set; }
    }
}
