/*
 * Sends one document state change to the database through a stored procedure, then returns an
 * empty DataSet named "sds". It uses the same static provider setting, SqlClient-only parameters
 * and exception wrapping as the other business classes.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using Syvirix.DAL;
using System.Data.SqlClient;
using System.Data;
///Importar la página de recursos, que invoca el HSM.
using BusinessWsImagenes;
using log4net;

namespace Syvirix.WSImagenes
{
    public class BusinessLoader
    {
        #region **_Propiedades_**

        /// <summary>
        /// Log
        /// </summary>
        private ILog logger = LogManager.GetLogger("LoggerBusinessWsImagenes");

        /// <summary>
        /// Obtiene o establece el proveedor de la conexión.
        /// </summary>
        private string BDbProvider { get; set; }

        /// <summary>
        /// Obtiene o establece la cadena de conexión.
        /// </summary>
        private string BConnectionString { get; set; }

        /// <summary>
        /// Mensaje a mostrar.
        /// </summary>
        private const string BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";

        #endregion

        #region **_Constructor_**

        /// <summary>
        /// Metodo constructor.
        /// </summary>
        /// <param name="sDbProvider">Proveedor de la conexión.</param>
        /// <param name="sConnectionString">Cadena de conexión.</param>
        public BusinessLoader(string sDbProvider, string sConnectionString)
        {
            BDbProvider = sDbProvider;
            // Static on CDataAccessLayer, so this overwrites the provider for every object that
            // shares it.
            CDataAccessLayer.DbProvider = this.BDbProvider;
            BConnectionString = sConnectionString;
        }

        #endregion

        #region ** _Metodo para descompresion_**

        public DataSet Loader_TransitaEdoDocumento(long Docid, int EstadoDocto, int tipoCatalogoID, int usuarioId)
        {
            // Lista de parametros.
            List<DbParameter> lstParam = new List<DbParameter>();

            try
            {
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParam, Docid, "DocId", ParameterDirection.Input, DbType.Int64);
                    // EstadoDocto is sent to the procedure under the parameter name "valor".
                    CDataAddParam.AddParametro(ref lstParam, EstadoDocto, "valor", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParam, tipoCatalogoID, "TipoCatalogoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref lstParam, usuarioId, "usuarioId", ParameterDirection.Input, DbType.Int32);
                }

                // The boolean returned by ExecuteNonQuery is discarded, so a failure shows only as
                // an exception. On success the caller gets a DataSet with no tables.
                CDataAccessLayer.ExecuteNonQuery(ResourceProcedure.WEB_UPERROR, lstParam, this.BDbProvider, this.BConnectionString);
                return new DataSet("sds");
            }
            catch (Exception ex)
            {
                // A SqlException becomes BDMessage; any other exception keeps its own message.
                string msg = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msg, ex);
                if (!(ex is SqlException))
                {
                    msg += ex.Message;
                }

                throw new Exception(msg);
            }
            finally
            {
                lstParam.Clear();
            }
        }

        #endregion

    }
}
