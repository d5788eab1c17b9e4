/*
 * Runs stored procedures, and SQL text, through an ADO.NET provider and returns a filled DataSet,
 * true, or the first value of the result. Each operation comes in up to three forms. With a
 * provider name and connection string, Conecta opens a connection that is disposed when the call
 * ends. With the caller's connection, EnConexion opens it only for the call if it is closed. With
 * the caller's transaction, its connection is used as it is. Every form builds its command in
 * Comando and runs it in Llena, Ejecuta or Escalar, which dispose the command. Only AbreConexion
 * reads the static DbProvider; the other methods get the provider by argument or from the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Syvirix.DAL
{
    /// <summary>
    /// Data layer shared by every business class: runs stored procedures (and, where a caller
    /// builds it, plain SQL text) through the ADO.NET provider registered under DbProvider.
    /// The provider is static, so the last business class constructed sets it for the process.
    /// </summary>
    public static class CDataAccessLayer
    {
        /// <summary>
        /// Invariant name of the provider, as registered with DbProviderFactories; until a
        /// business class sets it, the DbProvider appSetting.
        /// </summary>
        public static String DbProvider { get; set; } = System.Configuration.ConfigurationManager.AppSettings["DbProvider"];

        /// <summary>
        /// Factory of the current provider.
        /// </summary>
        public static DbProviderFactory dpf
        {
            // Looked up on every read, so a new DbProvider value takes effect on the next call; a
            // name not registered with DbProviderFactories makes GetFactory throw.
            get { return DbProviderFactories.GetFactory(DbProvider); }
        }

        /// <summary>
        /// Opens a connection of the current provider.
        /// </summary>
        public static DbConnection AbreConexion(String sConnectionString)
        {
            // The connection comes back open and belongs to the caller, who must dispose it;
            // passed to the connection overloads below, it stays open after each call because it
            // was already open.
            DbConnection con = dpf.CreateConnection();
            con.ConnectionString = sConnectionString;
            con.Open();
            return con;
        }

        #region DataSet
        public static DataSet ExecuteDataSet(String sProcedure, String sDbProvider, String sConnectionString)
        {
            return ExecuteDataSet(sProcedure, new List<DbParameter>(), sDbProvider, sConnectionString);
        }

        public static DataSet ExecuteDataSet(String sProcedure, List<DbParameter> lParametros, String sDbProvider, String sConnectionString)
        {
            using (DbConnection con = Conecta(sDbProvider, sConnectionString))
            {
                // Fill reads every row into the DataSet before the using block closes the
                // connection, so the result stays usable afterwards.
                return Llena(Comando(con, null, CommandType.StoredProcedure, sProcedure, lParametros, null));
            }
        }

        public static DataSet ExecuteDataSet(String sProcedure, List<DbParameter> lParametros, DbConnection conexion, Int32 iTimeout)
        {
            return EnConexion(conexion, () => Llena(Comando(conexion, null, CommandType.StoredProcedure, sProcedure, lParametros, iTimeout)));
        }

        public static DataSet ExecuteDataSet(String sProcedure, List<DbParameter> lParametros, DbTransaction transaccion)
        {
            // The transaction's connection is neither opened nor closed here, so the transaction
            // must still be pending on an open connection.
            return Llena(Comando(transaccion.Connection, transaccion, CommandType.StoredProcedure, sProcedure, lParametros, null));
        }

        public static DataSet ExecuteSQLDataSet(String sSql, String sDbProvider, String sConnectionString)
        {
            using (DbConnection con = Conecta(sDbProvider, sConnectionString))
            {
                // Text is sent with no parameters, so every value has to be written into sSql
                // itself.
                return Llena(Comando(con, null, CommandType.Text, sSql, null, null));
            }
        }
        #endregion

        #region NonQuery
        public static Boolean ExecuteNonQuery(String sProcedure, List<DbParameter> lParametros, String sDbProvider, String sConnectionString)
        {
            using (DbConnection con = Conecta(sDbProvider, sConnectionString))
            {
                return Ejecuta(Comando(con, null, CommandType.StoredProcedure, sProcedure, lParametros, null));
            }
        }

        public static Boolean ExecuteNonQuery(String sProcedure, List<DbParameter> lParametros, DbConnection conexion, Int32 iTimeout)
        {
            return EnConexion(conexion, () => Ejecuta(Comando(conexion, null, CommandType.StoredProcedure, sProcedure, lParametros, iTimeout)));
        }

        public static Boolean ExecuteNonQuery(String sProcedure, List<DbParameter> lParametros, DbTransaction transaccion)
        {
            return Ejecuta(Comando(transaccion.Connection, transaccion, CommandType.StoredProcedure, sProcedure, lParametros, null));
        }

        public static Boolean ExecuteSQLNonQuery(String sSql, DbTransaction transaccion)
        {
            return Ejecuta(Comando(transaccion.Connection, transaccion, CommandType.Text, sSql, null, null));
        }
        #endregion

        #region Scalar
        public static Object ExecuteScalar(String sProcedure, List<DbParameter> lParametros, String sDbProvider, String sConnectionString)
        {
            using (DbConnection con = Conecta(sDbProvider, sConnectionString))
            {
                return Escalar(Comando(con, null, CommandType.StoredProcedure, sProcedure, lParametros, null));
            }
        }

        public static Object ExecuteScalar(String sProcedure, List<DbParameter> lParametros, DbConnection conexion, Int32 iTimeout)
        {
            return EnConexion(conexion, () => Escalar(Comando(conexion, null, CommandType.StoredProcedure, sProcedure, lParametros, iTimeout)));
        }

        public static Object ExecuteScalar(String sProcedure, List<DbParameter> lParametros, DbTransaction transaccion)
        {
            return Escalar(Comando(transaccion.Connection, transaccion, CommandType.StoredProcedure, sProcedure, lParametros, null));
        }
        #endregion

        #region Privados
        private static DbConnection Conecta(String sDbProvider, String sConnectionString)
        {
            // Same steps as AbreConexion, but the provider is the sDbProvider argument rather than
            // the static DbProvider.
            DbConnection con = DbProviderFactories.GetFactory(sDbProvider).CreateConnection();
            con.ConnectionString = sConnectionString;
            con.Open();
            return con;
        }

        /// <summary>
        /// Runs on the caller's connection, opening it for the call when it is closed.
        /// </summary>
        private static T EnConexion<T>(DbConnection conexion, Func<T> accion)
        {
            // Remembers whether it opened the connection so that it closes it only then, in the
            // finally even when the action throws; a Closed connection is opened, used and closed
            // again, while one already Open stays open.
            Boolean abrir = conexion.State != ConnectionState.Open;
            if (abrir) conexion.Open();
            try
            {
                return accion();
            }
            finally
            {
                if (abrir) conexion.Close();
            }
        }

        private static DbCommand Comando(DbConnection con, DbTransaction tran, CommandType tipo, String sTexto, List<DbParameter> lParametros, Int32? iTimeout)
        {
            DbCommand cmd = con.CreateCommand();
            cmd.CommandType = tipo;
            cmd.CommandText = sTexto;
            cmd.Transaction = tran;
            if (iTimeout.HasValue) cmd.CommandTimeout = iTimeout.Value;
            // The caller's own parameter objects are added, not copies, so output parameters
            // filled by the procedure can be read from the caller's list afterwards.
            if (lParametros != null) cmd.Parameters.AddRange(lParametros.ToArray());
            return cmd;
        }

        // Each helper below releases the parameters afterwards, so a caller's list can be sent again.
        private static DataSet Llena(DbCommand cmd)
        {
            using (cmd)
            {
                // The adapter's factory comes from the command's connection, so it matches that
                // connection's provider whatever DbProvider holds; Fill makes one table per result
                // set, named Table, Table1 and so on.
                DbDataAdapter da = DbProviderFactories.GetFactory(cmd.Connection).CreateDataAdapter();
                da.SelectCommand = cmd;
                DataSet ds = new DataSet();
                da.Fill(ds);
                cmd.Parameters.Clear();
                return ds;
            }
        }

        private static Boolean Ejecuta(DbCommand cmd)
        {
            using (cmd)
            {
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                // The affected-row count is dropped: the result is true whenever the command runs,
                // and a failure shows only as an exception.
                return true;
            }
        }

        private static Object Escalar(DbCommand cmd)
        {
            using (cmd)
            {
                // ExecuteScalar gives the first column of the first row, null when there are no
                // rows and DBNull.Value when that value is NULL.
                Object valor = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return valor;
            }
        }
        #endregion
    }
}
