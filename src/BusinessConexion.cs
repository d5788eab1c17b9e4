/*
 * Opens database connections by handing the connection string to the data access layer, and the
 * second overload sets the provider first.
 */
namespace Syvirix.WSImagenes
{
    using System.Data.Common;
    using Syvirix.DAL;

    public class BusinessConexion
    {
        public DbConnection AbreConexion(string pConnectionString)
        {
            var con = Syvirix.DAL.CDataAccessLayer.AbreConexion(pConnectionString);            
            return con;
        }

        public DbConnection AbreConexion(string pConnectionString, string DbProvider)
        {
            // DbProvider is static, so this value stays set for later calls, including calls
            // through the one-argument overload.
            Syvirix.DAL.CDataAccessLayer.DbProvider = DbProvider;
            var con = Syvirix.DAL.CDataAccessLayer.AbreConexion(pConnectionString);

            return con;
        }
    }
}
