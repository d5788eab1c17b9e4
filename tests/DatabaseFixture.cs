using System;
using System.Configuration;
using System.Data.Common;
using MySqlConnector;
using Syvirix.Stubs;
using Xunit;

namespace BusinessWsImagenes.Tests
{
    /// <summary>
    /// Registers the SQL Server stand-in as System.Data.SqlClient, as a host registers its provider
    /// (and MySqlConnector under its own name, as a provider other than SqlClient),
    /// and gives the connection string of the local MariaDB (WSI_CONNECTION overrides App.config).
    /// </summary>
    public static class Db
    {
        public const String Provider = "System.Data.SqlClient";

        public static readonly String Connection = Environment.GetEnvironmentVariable("WSI_CONNECTION")
            ?? ConfigurationManager.ConnectionStrings["WsImagenes"].ConnectionString;

        static Db()
        {
            DbProviderFactories.RegisterFactory(Provider, SqlServerStandInFactory.Instance);
            DbProviderFactories.RegisterFactory("MySqlConnector", MySqlConnectorFactory.Instance);
        }

        /// <summary>
        /// Runs SQL straight on MariaDB, to set up and read back rows.
        /// </summary>
        public static Object Sql(String sql, params Object[] valores)
        {
            using (MySqlConnection con = new MySqlConnection(Connection))
            using (MySqlCommand cmd = new MySqlCommand(sql, con))
            {
                con.Open();
                for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                return cmd.ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// Every class that touches the database runs in this collection, one at a time, since the
    /// data layer keeps its provider in a static.
    /// </summary>
    [CollectionDefinition("db")]
    public class DbCollection { }
}
