/*
 * The raw SQL contract the services use: a query that maps rows to a type, and a command that
 * returns an int.
 */
using System.Collections.Generic;

namespace GalraNo.core.Data
{
    public interface IDbContext
    {
        IEnumerable<TElement> SqlQuery<TElement>(string sql, object parameters = null);
        int ExecuteSqlCommand(string sql, object parameters = null);
    }
}
