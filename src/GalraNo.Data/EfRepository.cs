/*
 * Turns an entity type into SQL text and runs it through the injected IDbContext. Reflection reads
 * the type once per closed generic type. The table is the type's simple name and the key is the
 * single [Key] property. The column list leaves out the key, read-only properties and [NotMapped]
 * properties. Insert reads back the generated key and writes it into the entity; Update matches
 * the row on that key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using GalraNo.core.Data;

namespace GalraNo.Data
{
    /// <summary>
    /// Stores an entity in the table named after its type; the property marked [Key] is the
    /// generated primary key and [NotMapped] properties are not stored.
    /// </summary>
    public class EfRepository<T> : IRepository<T> where T : class
    {
        static readonly string TableName = typeof(T).Name;
        /// <summary>
        /// Single makes the first use of EfRepository&lt;T&gt; throw a TypeInitializationException
        /// if T has no [Key] property or more than one.
        /// </summary>
        static readonly PropertyInfo KeyProperty = typeof(T).GetProperties().Single(p => p.IsDefined(typeof(KeyAttribute)));
        static readonly string[] Columns = typeof(T).GetProperties()
            .Where(p => p.CanWrite && p != KeyProperty && !p.IsDefined(typeof(NotMappedAttribute)))
            .Select(p => p.Name).ToArray();

        readonly IDbContext _context;

        public EfRepository(IDbContext context)
        {
            _context = context;
        }

        public T GetById(object id)
        {
            // When no row has the id, FirstOrDefault gives null.
            return _context.SqlQuery<T>("select * from " + TableName + " where " + KeyProperty.Name + " = @id", new { id }).FirstOrDefault();
        }

        public void Insert(T entity)
        {
            var sql = "insert into " + TableName + " (" + string.Join(", ", Columns) + ") values ("
                + string.Join(", ", Columns.Select(c => "@" + c)) + ") returning " + KeyProperty.Name;
            // The returning clause gives one row holding the new key. It is read as int and set
            // into the entity, so the key property must be an int.
            KeyProperty.SetValue(entity, _context.SqlQuery<int>(sql, entity).Single());
        }

        public void Update(T entity)
        {
            var sql = "update " + TableName + " set " + string.Join(", ", Columns.Select(c => c + " = @" + c))
                + " where " + KeyProperty.Name + " = @" + KeyProperty.Name;
            _context.ExecuteSqlCommand(sql, entity);
        }
    }
}
