/*
 * Finds a storage device for files by calling stored procedures through CDataAccessLayer, either
 * on a caller-supplied connection or on one built from the provider and connection string. One
 * lookup returns the first device row whose used space plus the requested batch size fits within
 * its maximum capacity. The other returns the first device row recorded for a batch id. Both log
 * failures and rethrow them as new exceptions. For a SqlException, the new exception carries only
 * a generic message.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Syvirix.DAL;
using BusinessWsImagenes;

namespace Syvirix.WSImagenes
{
    public class BusinessDispositivo
    {
        log4net.ILog logger = log4net.LogManager.GetLogger("LoggerBusinessWsImagenes");
        private const string BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";

        /// <summary>
        /// When non-null, both lookups run on this connection with TimeoutComando; otherwise each
        /// opens its own connection from the connection string.
        /// </summary>
        private DbConnection conexion = null;

        /// <summary>
        /// Tiempo limite del comando DML de las operaciones sobre la conexion de la clase.
        /// </summary>
        public int TimeoutComando { get; set; }

        /// <summary>
        /// Propiedad publica para la conexion.
        /// </summary>
        public DbConnection Conexion
        {
            get { return conexion; }
            set { conexion = value; }
        }

        private string BDbProvider { get; set; }
        private string BConnectionString { get; set; }

        /// <summary>
        /// Also sets CDataAccessLayer.DbProvider, which is shared by every user of that type, not
        /// just this instance.
        /// </summary>
        public BusinessDispositivo(string sDbProvider, string sConnectionString, DbConnection conexion)
        {
            BDbProvider = sDbProvider;
            CDataAccessLayer.DbProvider = BDbProvider;

            BConnectionString = sConnectionString;
            this.conexion = conexion;
        }
        public BusinessDispositivo(string sDbProvider, string sConnectionString)
        {
            BDbProvider = sDbProvider;
            CDataAccessLayer.DbProvider = BDbProvider;

            BConnectionString = sConnectionString;
        }

        /// <summary>
        /// Metodo para obtener el dispositivo disponible
        /// </summary>
        /// <returns>DataRow</returns>
        public DataRow HSM_GetDispositivoDisponible(int DispositivoId, long sizeLoteSolicitado)
        {
            // Stays null until a row with enough free space is found, and the null check below
            // turns "none fits" into an exception.
            DataRow retorno = null;
            List<DbParameter> lstParametros = new List<DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    // The device id is sent as Int16, so the procedure receives it in that
                    // narrower type.
                    CDataAddParam.AddParametro(ref lstParametros, DispositivoId, "DevNoID", ParameterDirection.Input, DbType.Int16);
                }

                DataSet ds = null;
                if (Conexion == null)
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_OBTENDVNOID, lstParametros, BDbProvider, BConnectionString);
                }
                else
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_OBTENDVNOID, lstParametros, Conexion, TimeoutComando);
                }
                // An empty result set and a result where no device has room both give the same
                // message to the caller.
                if (ds.Tables[0].Rows.Count == 0)
                {
                    throw new Exception("No existen algun dispositivo disponible para el almacenamiento de archivos. Favor de comunicarse con el administrador.");
                }
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // This is a first-fit choice in the procedure's row order. For example, with
                    // EspacioUsado 900 and Capacidadmax 1000, a 100 batch fits exactly, while a
                    // 101 batch moves on to the next row.
                    if ((Convert.ToInt64(dr["EspacioUsado"]) + sizeLoteSolicitado) <= Convert.ToInt64(dr["Capacidadmax"]))
                    {
                        retorno = dr;
                        break;
                    }
                }
                if (retorno == null)
                {
                    throw new Exception("No existen algun dispositivo disponible para el almacenamiento de archivos. Favor de comunicarse con el administrador.");
                }
                return retorno;
            }
            catch (Exception ex)
            {
                // SqlExceptions reach the caller only as BDMessage; the not-found and other errors
                // keep their own message text.
                string Msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(Msj, ex);
                if (!(ex is SqlException))
                {
                    Msj = Msj + ex.Message;
                }
                throw new Exception(Msj);
            }
            finally
            {
                // Runs after the return value is chosen or the exception is built, and only
                // empties the local parameter list.
                lstParametros.Clear();
            }
        }
        /// <summary>
        /// Metodo para obtener el numero de dispositivo disponible por LoteId
        /// </summary>
        /// <returns>DataRow</returns>
        public DataRow HSM_GetNumDispporLote(string LoteId)
        {
            // Returns the device row recorded for a batch id through the WEB_OBTENDVNOIDPORLOTE
            // procedure, using Conexion when it is set.
            List<DbParameter> lstParametros = new List<DbParameter>();
            try
            {
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParametros, LoteId, "LoteId", ParameterDirection.Input, DbType.String);
                }

                DataSet ds = null;
                if (Conexion == null)
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_OBTENDVNOIDPORLOTE, lstParametros, BDbProvider, BConnectionString);
                }
                else
                {
                    ds = CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_OBTENDVNOIDPORLOTE, lstParametros, Conexion, TimeoutComando);
                }


                // With no table or no rows, this indexing throws, and the catch rethrows it as a
                // plain Exception with the indexer's message. No row is returned for an unknown
                // batch.
                return ds.Tables[0].Rows[0];
            }
            catch (Exception ex)
            {
                string Msj = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(Msj, ex);
                if (!(ex is SqlException))
                {
                    Msj = Msj + ex.Message;
                }
                throw new Exception(Msj);
            }
            finally
            {
                lstParametros.Clear();
            }
        }
    }
}
