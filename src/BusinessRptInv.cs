/*
 * Runs the stored procedure for the validated-records report and returns its result as a DataSet,
 * using the provider name and connection string given to the constructor. The constructor also
 * writes the provider into the static CDataAccessLayer.DbProvider, which is shared by every object
 * that sets it. Errors are logged and rethrown as a plain Exception.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Syvirix.DAL;

using BusinessWsImagenes;
using BusinessWsImagenes.DataObject;

namespace Syvirix.WSImagenes
{
    public class BusinessRptInv
    {
        private ILog logger = LogManager.GetLogger("LoggerBusinessWsImagenes");

        public BusinessRptInv(String sDbProvider, String sConnectionString)
        {
            BDbProvider = sDbProvider;
            // Static assignment: the provider of the most recently constructed object that sets it
            // applies to all callers of CDataAccessLayer.
            CDataAccessLayer.DbProvider = BDbProvider;
            BConnectionString = sConnectionString;
        }

        private string BDbProvider { get;  set; }
        private string BConnectionString { get; set; }
        private const string BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";

        #region Reporte Expedientes Validados// NOSONAR

        public DataSet ObtenExpValidadosMC(int ExpID, String strFecha) // NOSONAR
        {
            List<DbParameter> parametros = new List<DbParameter>();
            try
            {
                // Only the SqlClient provider is handled; any other provider string makes the
                // method return null.
                if (BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref parametros, ExpID, "ExpID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref parametros, strFecha, "Fecha", ParameterDirection.Input, DbType.String);
                }
                else
                {
                    return null;
                }
                return CDataAccessLayer.ExecuteDataSet("Web_RptExpValidadosMC_AF", parametros, BDbProvider, BConnectionString);
            }
            catch (Exception ex)
            {
                // A SqlException surfaces only as the generic BDMessage, while any other exception
                // carries its own message, e.g. an InvalidCastException yields just ex.Message.
                String errorMessage = ex is SqlException ? BDMessage : String.Empty;
                logger.Error(errorMessage, ex);
                if (!(ex is SqlException))
                    errorMessage += ex.Message;
                throw new Exception(errorMessage);
            }
            finally
            {
                // Clearing runs on success, on the null return and on failure alike.
                parametros.Clear();
            }
        }


        #endregion
    }
}
