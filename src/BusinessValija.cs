/*
 * Runs two stored procedures, TKF.GetSubproductoParaWS and TKF.FolioExpediente, through
 * CDataAccessLayer and returns the first table of each result. The constructor stores the provider
 * and connection string and also pushes the provider into CDataAccessLayer. Each method builds its
 * parameter list according to the provider, executes the procedure, and clears the list in
 * finally. Failures are logged to the LoggerBusinessWsImagenes logger with the original exception
 * and rethrown as a plain Exception. SQL Server errors carry only the generic BDMessage text,
 * while any other error carries its own message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Syvirix.DAL;
namespace Syvirix.WSImagenes
{
    public class BusinessValija
    {
        /// <summary>
        /// Shown to callers in place of the real text whenever the failure is a SqlException; the
        /// log still receives the full exception.
        /// </summary>
        private const string BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";
        log4net.ILog logger = log4net.LogManager.GetLogger("LoggerBusinessWsImagenes");
        
        public BusinessValija(string sDbProvider, string sConnectionString)
        {
            BDbProvider = sDbProvider;
            // The provider is also written to CDataAccessLayer itself rather than to this
            // instance, so the value is shared with all other code that relies on that setting.
            CDataAccessLayer.DbProvider = BDbProvider;
            BConnectionString = sConnectionString;
        }

        private string BDbProvider {get; set;}

        private string BConnectionString { get; set; }

        public DataTable ObtieneDTSubproducto(string xTipExp)
        {

            List<DbParameter> lstParams = new List<DbParameter>();

            try
            {
                // Oracle and SQL Server add the same single parameter; for any other provider name
                // the list stays empty and the procedure is called with no parameters.
                switch (BDbProvider)
                {
                    case "System.Data.OracleClient":
                        CDataAddParam.AddParametro(ref lstParams, xTipExp, "sTiposExp", ParameterDirection.Input, DbType.String);
                        break;
                    case "System.Data.SqlClient":
                        CDataAddParam.AddParametro(ref lstParams, xTipExp, "sTiposExp", ParameterDirection.Input, DbType.String);
                        break;
                }

                // Tables[0] requires the procedure to return at least one result set.
                return CDataAccessLayer.ExecuteDataSet("TKF.GetSubproductoParaWS", lstParams, BDbProvider, BConnectionString).Tables[0];

            }
            catch (Exception o)
            {
                // For example, a SqlException gives BDMessage alone. An ArgumentException with
                // text X gives an empty prefix plus X, so the thrown message is just X and the log
                // entry has an empty message.
                string message = o is SqlException ? BDMessage : string.Empty;                
                logger.Error(message, o);
                if (!(o is SqlException)) 
                message += o.Message;
                throw new Exception(message);
            }
            finally {
                // Runs after the table has been taken, so clearing the list does not touch the
                // returned result.
                lstParams.Clear();
            }

        }

        public DataTable FolioExpediente(string xUsrID, int xExpID, string xFecha, int xTipoExpID)
        {

            List<DbParameter> lstParams = new List<DbParameter>();

            try
            {
                switch (BDbProvider)
                {
                    case "System.Data.OracleClient":
                        // Parameters are added in the order UsrID, ExpID, Fecha, TipoExpID. Fecha
                        // travels as a string, so its date format is whatever the caller supplies.
                        CDataAddParam.AddParametro(ref lstParams, xUsrID, "UsrID", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref lstParams, xExpID, "ExpID", ParameterDirection.Input, DbType.Int32);
                        CDataAddParam.AddParametro(ref lstParams, xFecha, "Fecha", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref lstParams, xTipoExpID, "TipoExpID", ParameterDirection.Input, DbType.Int32);
                        break;
                    case "System.Data.SqlClient":
                        CDataAddParam.AddParametro(ref lstParams, xUsrID, "UsrID", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref lstParams, xExpID, "ExpID", ParameterDirection.Input, DbType.Int32);
                        CDataAddParam.AddParametro(ref lstParams, xFecha, "Fecha", ParameterDirection.Input, DbType.String);
                        CDataAddParam.AddParametro(ref lstParams, xTipoExpID, "TipoExpID", ParameterDirection.Input, DbType.Int32);
                        break;
                }

                return CDataAccessLayer.ExecuteDataSet("TKF.FolioExpediente", lstParams, BDbProvider, BConnectionString).Tables[0];

            }
            catch (Exception o)
            {
                string message = o is SqlException ? BDMessage : string.Empty;
                logger.Error(message, o);
                if (!(o is SqlException))
                    message += o.Message;
                throw new Exception(message);
            }
            finally {
                lstParams.Clear();
            }
        }

        
   }
}
