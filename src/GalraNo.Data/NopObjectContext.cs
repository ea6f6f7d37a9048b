/*
 * Runs SQL through Dapper on Npgsql connections. The constructor first looks up the argument as a
 * configured connection-string name; if no such entry exists, it uses the argument itself as the
 * connection string.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Dapper;
using GalraNo.core.Data;
using Npgsql;

namespace GalraNo.Data
{
    /// <summary>
    /// The PostgreSQL database named by a connection string; each call opens and closes its own
    /// connection.
    /// </summary>
    public class NopObjectContext : IDbContext
    {
        readonly string _connectionString;

        public NopObjectContext(string nameOrConnectionString)
        {
            var setting = ConfigurationManager.ConnectionStrings[nameOrConnectionString];
            _connectionString = setting == null ? nameOrConnectionString : setting.ConnectionString;
        }

        public IEnumerable<TElement> SqlQuery<TElement>(string sql, object parameters = null)
        {
            using (var connection = new NpgsqlConnection(_connectionString))
            {
                // ToList hands back a list that no longer needs the connection once the using
                // block disposes it.
                return connection.Query<TElement>(sql, parameters).ToList();
            }
        }

        public int ExecuteSqlCommand(string sql, object parameters = null)
        {
            using (var connection = new NpgsqlConnection(_connectionString))
            {
                return connection.Execute(sql, parameters);
            }
        }
    }
}
