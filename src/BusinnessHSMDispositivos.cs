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
    /// <summary>
    /// Comentarios generales
    /// </summary>
    public class BusinnessHSMDispositivos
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
        public BusinnessHSMDispositivos(string sDbProvider, string sConnectionString)
        {
            // CDataAccessLayer.DbProvider is static, so constructing any business class here
            // resets the provider for every other instance in the process; the last constructor
            // run wins.
            BDbProvider = sDbProvider;
            CDataAccessLayer.DbProvider = this.BDbProvider;
            BConnectionString = sConnectionString;
        }

        #endregion

        #region "Obtener el dispositivo del sistema de archivos"


        /// <summary>
        /// Obtiene dispostivos del sistema de archivos.
        /// </summary>
        /// <returns>Dataset.</returns>
        private DataSet HSM_GetDispositivosProd()
        {
            // Lista de parametros.
            List<DbParameter> lstParam = new List<DbParameter>();

            try
            {
                // Parameters are only built for the SqlClient provider; any other provider runs
                // the procedure with an empty parameter list.
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref lstParam, 0, "DevNoID", ParameterDirection.Input, DbType.Int32);
                }

                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.WEB_OBTENDVNOID, lstParam, this.BDbProvider, this.BConnectionString);
            }
            catch (Exception ex)
            {
                // SQL errors are replaced by the generic administrator message so database details
                // never reach the caller, while other errors keep their own text appended to an
                // empty prefix.
                string msg = ex is SqlException ? BDMessage : string.Empty;
                logger.Error(msg, ex);
                if (!(ex is SqlException))
                {
                    msg += ex.Message;
                }

                // The rethrown exception carries only the message; the original stack and inner
                // exception survive only in the log written just above.
                throw new Exception(msg);
            }
            finally
            {
                // The list is cleared in finally whether the call succeeded or threw.
                lstParam.Clear();
            }
        }


        #endregion


    }
}
