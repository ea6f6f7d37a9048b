/*
 * The contract for getting, inserting and updating one entity of reference type T.
 */
namespace GalraNo.core.Data
{
    public interface IRepository<T> where T : class
    {
        T GetById(object id);
        void Insert(T entity);
        void Update(T entity);
    }
}
