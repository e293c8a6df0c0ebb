/*
 * Creates SQL Server connections, either as created or already opened.
 */
using System.Data.SqlClient;

namespace Prinerio.Storefront.Connector.Common
{
    public interface IConnectionFactory
    {
        SqlConnection Create(string connectionString);
        SqlConnection CreateAndOpen(string connectionString);
    }
}
