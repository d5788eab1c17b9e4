/*
 * Reads lot data sets through two stored procedures, passing the stored provider and connection
 * string to ExecuteDataSet without opening a connection here. Failures are logged and replaced the
 * same way as in BussinesExtractor, except that the non-SQL prefix is empty.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using Syvirix.DAL;
using BusinessWsImagenes;
using log4net;
using System;
using System.Data;

namespace Syvirix.WSImagenes
{
    public class BussinesHSMAdmonCache
    {
        #region variables
        private const string BDMessage = "Error al realizar el proceso, Favor de comunicarse con el administrador.";
        private ILog logger = LogManager.GetLogger("LoggerBusinessWsImagenes");
        #endregion

        #region Propiedades
        private string BDbProvider { get; set; }
        private string BConnectionString { get; set; }
        #endregion

        #region Constructor 
        public BussinesHSMAdmonCache(string sDbProvider, string sConnectionString)
        {
            this.BDbProvider = sDbProvider;
            // Set on the CDataAccessLayer type, so it is shared with every other user of that
            // type.
            CDataAccessLayer.DbProvider = this.BDbProvider;
            this.BConnectionString = sConnectionString;
        }
        #endregion

        #region Metodos HSM
        public DataSet GetVigenciaLote(int ProyectoID, string LoteID)
        {
            List<DbParameter> pap = new List<DbParameter>();
            try
            {
                // With any other provider the procedure still runs, but with an empty parameter
                // list.
                if (this.BDbProvider == "System.Data.SqlClient")
                {
                    CDataAddParam.AddParametro(ref pap, ProyectoID, "ProyectoID", ParameterDirection.Input, DbType.Int32);
                    CDataAddParam.AddParametro(ref pap, LoteID, "LoteID", ParameterDirection.Input, DbType.String);
                }
                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.HSM_GETULTIMOACCESOLOTE, pap, BDbProvider, BConnectionString);
            }
            catch (Exception ex)
            {
                // Example: a non-SQL exception with message M reaches callers as just M, because
                // the prefix is empty.
                string msgErr = ex is SqlException ? BDMessage : "";
                logger.Error(msgErr, ex);
                if (!(ex is SqlException))
                {
                    msgErr += ex.Message;
                }
                throw new Exception(msgErr);
            }
            finally
            {
                pap.Clear();
            }
        }

        public DataSet GetCaducidadlotes()
        {
            List<DbParameter> pap = new List<DbParameter>();
            try
            {
                // The procedure takes no parameters here; the empty list is still passed.
                return CDataAccessLayer.ExecuteDataSet(ResourceProcedure.HSM_GETCADUCIDADLOTE, pap, BDbProvider, BConnectionString);
            }
            catch (Exception ex)
            {
                string msgErr = ex is SqlException ? BDMessage : "";
                logger.Error(msgErr, ex);
                if (!(ex is SqlException))
                {
                    msgErr += ex.Message;
                }
                throw new Exception(msgErr);
            }
            finally
            {
                pap.Clear();
            }
        }
        #endregion
    }
}
