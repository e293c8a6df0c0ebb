/*
 * Creates SQL Server connections from a connection string, either still closed or already opened.
 * The caller owns the returned connection and must dispose it.
 */
using System.Data.SqlClient;

namespace Prinerio.Storefront.Connector.Common
{
    public class SqlConnectionFactory : IConnectionFactory
    {
        public SqlConnection Create(string connectionString)
        {
            return new SqlConnection(connectionString);
        }

        public SqlConnection CreateAndOpen(string connectionString)
        {
            var connection = Create(connectionString);

            connection.Open();

            return connection;
        }
    }
}
