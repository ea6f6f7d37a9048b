/*
 * Loads a Media row by id and saves changes to one. Both calls go straight to the injected
 * repository, with no checks of their own.
 */
using GalraNo.core.Data;
using GalraNo.core.Domain.MediaManagement;

namespace GalraNo.Services.MediaManagement
{
    public interface IMediaService
    {
        Media GetMediaById(int mediaId);
        void UpdateMedia(Media media);
    }

    public class MediaService : IMediaService
    {
        private readonly IRepository<Media> _mediaRepository;

        public MediaService(IRepository<Media> mediaRepository)
        {
            _mediaRepository = mediaRepository;
        }

        public Media GetMediaById(int mediaId)
        {
            return _mediaRepository.GetById(mediaId);
        }

        public void UpdateMedia(Media media)
        {
            _mediaRepository.Update(media);
        }
    }
}
